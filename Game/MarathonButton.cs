/*
 * Drives one tab button's Animator from the shared marathon selection by comparing the selected
 * div with its own TargetMarathonDiv.
 */
using UnityEngine;

public class MarathonButton : MonoBehaviour
{
    public MarathonDiv TargetMarathonDiv;

    private Animator _animator;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }
    public void OnMarathonDivSelected(MarathonDiv targetDiv)
    {
        // Awake may not have run if the button started inactive, so the Animator is fetched lazily
        // here.
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
            if (_animator == null) return;
        }

        if (gameObject.activeInHierarchy == false)
            return;

        bool addState = targetDiv == TargetMarathonDiv;

        // Falling from 1 to 0 also fires "Normal", so a button that loses the selection leaves its
        // highlighted state.
        if (_animator.GetFloat("Active") == 1 && addState == false)
        {
            _animator.SetTrigger("Normal");
        }
        _animator.SetFloat("Active", addState ? 1 : 0);
    }
}
