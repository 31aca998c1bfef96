/*
 * Base class for dialog text events. Each event fires once, when the dialog's displayed character
 * count passes MinEventIndex. Subclasses override Activate and Consume. EventTagsDico is a
 * registry from tag to type, shared by all events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class TextEvent : TextData
{
    protected static string[] ValidTags = new string[0];
    protected virtual string[] GetValidTags => ValidTags;
    protected bool _isUsed = false;

    protected string[] _parameters = new string[0];

    public static Dictionary<string, Type> EventTagsDico = new Dictionary<string, Type>();
    
    /// <summary>
    /// Parameters are joined with "-" into Data, so {"a","b"} gives "a-b" and null gives an empty
    /// string.
    /// </summary>
    public TextEvent(int min, int max, string[] parameters) : base(min, max, String.Join("-", parameters ?? new string[0]))
    {
        this._parameters = parameters;
    }

    public virtual void TryToActivate(DialogInstance parentInstance)
    {
        if (_isUsed)
        {
            return;
        }

        // The comparison is strict: with MinEventIndex 5, the event fires once CharacterCount
        // reaches 6.
        if (parentInstance.CharacterCount > MinEventIndex)
        {
            _isUsed = true;
            Activate(parentInstance);
        }
    }

    protected virtual void Activate(DialogInstance parentInstance) {}

    public virtual void Consume() {}
}
