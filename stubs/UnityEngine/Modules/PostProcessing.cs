// Stand-in for UnityEngine.Rendering.PostProcessing: a profile keeps one setting per effect type, handed out on request; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class BoolParameter
    {
        public bool value;
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public BoolParameter fastMode = new BoolParameter();
    }

    public sealed class MotionBlur : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        readonly Dictionary<Type, PostProcessEffectSettings> m_Settings = new Dictionary<Type, PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            // A missing setting is created and kept here, unlike the package, which returns null
            // for an effect the profile lacks.
            if (!m_Settings.TryGetValue(typeof(T), out PostProcessEffectSettings s)) m_Settings[typeof(T)] = s = CreateInstance<T>();
            return (T)s;
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Antialiasing antialiasingMode;
    }
}
