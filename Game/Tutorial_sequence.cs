/*
 * Adds blocking zones and a next-level door for tutorial sections.
 */
using UnityEngine;

public class Tutorial_sequence : ScriptedSequence
{
    public BlockingZone SafetyBlockingZone;
    public BlockingZone DronBlockingZone;
    public Transform NextLevelDoor;
}
