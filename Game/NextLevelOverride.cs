/*
 * Stores one SO_Level reference on a GameObject for other code to read.
 */
using UnityEngine;
public class NextLevelOverride : MonoBehaviour
{
    public SO_Level TutorialNextLevelOverride;
}
