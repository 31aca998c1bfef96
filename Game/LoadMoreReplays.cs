/*
 * Disables its button, asks the parent replay list for another page, then removes its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadMoreReplays : MonoBehaviour {
    public void LoadMore() {
        GetComponent<Selectable>().interactable = false;
        GetComponentInParent<ReplayDivNew>().CheckNeedPopulate();
        Destroy(gameObject);
    }
}
