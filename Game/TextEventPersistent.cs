/*
 * Text event that, once activated, runs ActivationCoroutine on the dialog instance until Consume
 * stops it. Subclasses override the coroutine.
 */
using System.Collections;
using UnityEngine;

public abstract class TextEventPersistent : TextEvent
{
    private DialogInstance _parentDialog;
    private Coroutine _activationCoroutine;
    public TextEventPersistent(int min, int max, string[] parameters) : base(min, max, parameters)
    {
    }
    

    protected override void Activate(DialogInstance parentInstance)
    {
        this._parentDialog = parentInstance;
        _activationCoroutine = parentInstance.StartCoroutine(ActivationCoroutine());
    }

    protected virtual IEnumerator ActivationCoroutine()
    {
        yield break;
    }

    /// <summary>
    /// Assumes Activate has already run, because it uses the stored dialog and coroutine.
    /// </summary>
    public override void Consume()
    {
        base.Consume();
        _parentDialog.StopCoroutine(_activationCoroutine);
    }
}
