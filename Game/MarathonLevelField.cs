/*
 * Holds the image and localised name that Populate sets on each instantiated level row.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarathonLevelField : MonoBehaviour
{
    public Image LevelImage;
    public StringParser LevelText;
}
