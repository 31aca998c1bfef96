/*
 * An asset that groups, under one story tag, a set of special levels and a list of story
 * sequences.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "StorySequence_SO", menuName = "CyberHook" + "/StorySequence")]
public class StorySequences_SO : ScriptableObject
{
    public StoryKeys Tag = StoryKeys.Main;
    [Space]
    public List<SO_Level> SpecialLevels;
    public List<StorySequence> AllSequences;


}
