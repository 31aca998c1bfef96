// Stand-in for FMOD's Unity integration: events are created, started and stopped as state only; nothing sounds.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, VCA> _vcas = new Dictionary<string, VCA>();

        public static EventInstance CreateInstance(string path)
        {
            return new EventInstance(path);
        }

        /// <summary>
        /// The position is ignored here, unlike FMOD's RuntimeManager, which places the one-shot
        /// there.
        /// </summary>
        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(path);
            instance.start();
            instance.release();
        }

        /// <summary>
        /// The object is ignored here, unlike FMOD, which attaches the one-shot to the object so it
        /// follows it.
        /// </summary>
        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            PlayOneShot(path);
        }

        public static VCA GetVCA(string path)
        {
            if (!_vcas.TryGetValue(path, out VCA vca))
            {
                _vcas[path] = vca = new VCA();
            }
            return vca;
        }
    }

    public class StudioListener : MonoBehaviour
    {
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event;

        EventInstance _instance;

        public EventInstance EventInstance => _instance;

        public EventDescription EventDescription => default;

        // The instance is made for the event path when first needed, and made again if the path changed.
        EventInstance Instance => _instance.isValid() && _instance.data.path == Event ? _instance : _instance = RuntimeManager.CreateInstance(Event);

        public void Play()
        {
            Instance.start();
        }

        public void Stop()
        {
            _instance.stop();
        }

        public bool IsPlaying()
        {
            return _instance.isValid() && _instance.data.playing;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            Instance.setParameterByName(name, value, ignoreseekspeed);
        }
    }
}
