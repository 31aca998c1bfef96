/*
 * Stores a text span's minimum and maximum event indices and its data string for subclasses to
 * use.
 */
using UnityEngine;

public class TextData
{
    protected int MinEventIndex = -1;
    protected int MaxEventIndex = -1;
    protected string Data = "";
    
    public TextData(int min, int max, string dat)
    {
        this.MinEventIndex = min;
        this.MaxEventIndex = max;
        this.Data = dat;
    }

}
