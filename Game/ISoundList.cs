/*
 * Lets a component expose its SoundList through a read-only property.
 */
using UnityEngine;

public interface ISoundList
{
    SoundList GetSoundList { get; }
}
