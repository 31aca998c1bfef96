/*
 * A subclass of UILevelDiv that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorkshopLevelDiv : UILevelDiv
{
}
