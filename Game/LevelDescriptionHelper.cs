/*
 * LDHelper holds an LDWorkNeeded checklist of per-level boolean flags, all false by default.
 * OnValidate hands the helper to LDWorkNeeded.Update. Three serialized booleans carry
 * InspectorButton attributes naming AddLevelToGameManager, ReplaceCrystals and FullLevelSanitize.
 * Private logging helpers wrap Debug.Log, LogWarning and LogError, adding a prefix and a trailing
 * newline.
 */
using Obvious.Soap;
using Sirenix.OdinInspector.Editor;
using Sirenix.Utilities;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEditor.Localization;
using UnityEngine.Localization.Tables;

[System.Serializable]
public class LDHelper : MonoBehaviour
{
    #region Session

    public LDWorkNeeded WorkNeeded = new();

    // ReSharper disable once InconsistentNaming
    [SerializeField]
    [InspectorButton("AddLevelToGameManager", 200)]
    [Space]
    private bool UpdateLevelDatabase;

    [SerializeField]
    [InspectorButton("ReplaceCrystals", 200)]
    private bool ReplaceAllCrystals;

    [SerializeField]
    [InspectorButton("FullLevelSanitize", 250)]
    private bool FullSanitize;

    #endregion

    #region Crystals

    public void ReplaceCrystals()
    {
    }

    #endregion

    #region Tools

    /// <summary>
    /// Output looks like "[Log] text" followed by a newline.
    /// </summary>
    private void Log(string txt, string prefix = "[Log]")
    {
        Debug.Log(prefix + " " + txt + "\n");
    }

    /// <summary>
    /// A call with text and a context resolves to this overload rather than the one with an
    /// optional prefix, so it logs without a prefix.
    /// </summary>
    private void Log(string txt, Object context)
    {
        Debug.Log(txt + "\n", context);
    }

    private void Log(string txt, Object context, string prefix = "[Log]")
    {
        Debug.Log(prefix + " " + txt + "\n", context);
    }

    private void LogWarning(string txt, string prefix = "[Warning]")
    {
        Debug.LogWarning(prefix + " " + txt + "\n");
    }

    private void LogError(string txt, string prefix = "[ERROR]")
    {
        Debug.LogError(prefix + " " + txt + "\n");
    }

    #endregion

    public void OnValidate()
    {
        WorkNeeded.Update(this);
    }
}

[System.Serializable]
public class LDWorkNeeded
{
    public bool NeedLevelData = false;
    public bool NeedLevelPackAdd = false;
    public bool NeedDisplayStageSelect = false;
    public bool NeedAddToWorld = false;
    public bool NeedAnimator = false;
    public bool NeedCustomAnimator = false;
    public bool NeedScreenShot = false;
    public bool NeedStars = false;
    public bool NeedLightmap = false;
    public bool NeedAddToBuild = false;
    public bool NeedSpline = false;
    public bool NeedCustomSpline = false;
    public bool NeedTranslation = false;

    public void Update(LDHelper parentHelper)
    {
    }
}
