/*
 * An asset holding the amplitude and frequency curves that define one custom vibration pattern.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "NewCustomVibration", menuName = "CyberHook" + "/Vibration")]
public class VibrationCustom_SO : ScriptableObject
{
    public ParticleSystem.MinMaxCurve AmplitudeCurve;
    public ParticleSystem.MinMaxCurve FrequencyCurve;
}
