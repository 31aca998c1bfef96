/*
 * At Start it records its world position, its parent's local position (so a parent is required)
 * and its own local scale. It exposes HologramSounds through ISoundList.
 */
using UnityEngine;

public class Hologram : MonoBehaviour, ISoundList
{
    [HideInInspector]
    public Vector3 ParentLocalStartPos;
    [HideInInspector]
    public Vector3 WorldStartPos;
    [HideInInspector]
    public Vector3 StartScale;
    public SoundList HologramSounds;
    public SoundList GetSoundList => HologramSounds;

    private void Start()
    {
        WorldStartPos = transform.position;
        ParentLocalStartPos = transform.parent.localPosition;
        StartScale = transform.localScale;
    }
}
