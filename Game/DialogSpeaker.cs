/*
 * Stores one dialog speaker's settings as a Unity asset: a name key, a scene transform, typing
 * timing, speed multipliers per language, and pairs of typing sound and font. It also holds dialog
 * flags that are not serialized and a facial expression that notifies listeners whenever it is
 * set. TypingSpeed is not entered by hand; OnValidate derives it in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Dialog Speaker", menuName = "CyberHook/Dialog/Speaker", order = 0)]
public class DialogSpeaker : ScriptableObject
{
    [System.Serializable]
    public struct TypingData
    {
        [FMODUnity.EventRef]
        public string TypingSound;
        public TMPro.TMP_FontAsset TypingFont;
    }
    
    [Header("Character")]
    public string NameKey;
    public Transform SpeakerRef;
    
    [Header("Typing")]
    public float CharactersDisplayDelay = 0.05f;
    public float CharactersPerDelay = 1f;
    [ReadOnly]
    public float TypingSpeed;
    /// <summary>
    /// Multipliers are keyed by two-letter codes. "zh" starts at 0.2 and every other entry starts
    /// at 1.
    /// </summary>
    public SerializableDictionaryStringFloat LanguageSpeedMultiplier = new SerializableDictionaryStringFloat(new List<StringFloatStruct>()
    {
        new StringFloatStruct() {Key = "en", Value = 1f},
        new StringFloatStruct() {Key = "fr", Value = 1f},
        new StringFloatStruct() {Key = "de", Value = 1f},
        new StringFloatStruct() {Key = "es", Value = 1f},
        new StringFloatStruct() {Key = "ru", Value = 1f},
        new StringFloatStruct() {Key = "pt", Value = 1f},
        new StringFloatStruct() {Key = "zh", Value = 0.2f},
    });
    
    [Header("Sounds")]
    public float DefaultSoundDelay = .15f;
    public TypingData[] TypingSoundEvents;

    [NonSerialized]
    public bool IsInDialog = false;
    [NonSerialized]
    public bool IsSpeaking = false;
    
    [NonSerialized]
    private FacialExpression _activeFacialExpression = FacialExpression.Neutral;
    /// <summary>
    /// Setting this property always raises OnFacialExpressionChange, even when the new value equals
    /// the current one.
    /// </summary>
    public FacialExpression ActiveFacialExpression
    {
        get { return _activeFacialExpression; }
        set
        {
            _activeFacialExpression = value;
            OnFacialExpressionChange?.Invoke(_activeFacialExpression);
        }
    }
    public Action<FacialExpression> OnFacialExpressionChange;

    private void OnValidate()
    {
        // This gives characters per second. With the defaults it is 1 / 0.05 = 20. The delay is
        // clamped to at least 0.016, so a delay of 0 gives 1 / 0.016 = 62.5 instead of dividing by
        // zero.
        TypingSpeed = CharactersPerDelay / Mathf.Clamp(CharactersDisplayDelay, 0.016f, 100f);
        // Subscribers are cleared every time the asset is validated in the editor, so listeners
        // must subscribe again after that.
        OnFacialExpressionChange = null;
    }
}
