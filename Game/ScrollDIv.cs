/*
 * Implements IScrollHandler so the event system sends scroll-wheel events here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollDiv : MonoBehaviour, IScrollHandler
{
    public Scrollbar.ScrollEvent TargetEvent;

    public void OnScroll(PointerEventData eventData)
    {
    }
}
