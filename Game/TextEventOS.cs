/*
 * Abstract text event subtype that passes its constructor arguments to TextEvent unchanged.
 */
using UnityEngine;

public abstract class TextEventOS : TextEvent
{
    public TextEventOS(int min, int max, string[] parameters) : base(min, max, parameters)
    {
        
    }
}
