/*
 * A StageSelectPanel subclass with a static callback that takes a WorkshopLevelDiv.
 */
using System;
using TMPro;
using UnityEngine;

public class WorkshopPanel : StageSelectPanel
{
    public static Action<WorkshopLevelDiv> OnDivUpdate;
}
