// Stand-in for the FMOD Studio API: event instances and VCAs keep what they are given; nothing is loaded or sounds.
using System;
using System.Collections.Generic;
using FMOD;

namespace FMOD.Studio
{
    public enum LOADING_STATE
    {
        UNLOADED,
        LOADED
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        TIMELINE_MARKER = 0x00000800
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    public struct EventDescription
    {
        // No bank is loaded, so an event's sample data never is.
        public RESULT getSampleLoadingState(out LOADING_STATE state)
        {
            state = LOADING_STATE.UNLOADED;
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal sealed class Data
        {
            public string path;
            public bool playing, released;
            public EVENT_CALLBACK callback;
            public EVENT_CALLBACK_TYPE callbackMask;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal Data data;

        internal EventInstance(string path)
        {
            data = new Data { path = path };
        }

        // A released instance lives on until it stops, as in FMOD.
        public bool isValid()
        {
            return data != null && !(data.released && !data.playing);
        }

        public RESULT start()
        {
            return Change(d => d.playing = true);
        }

        /// <summary>
        /// FMOD's stop takes a STOP_MODE and may fade out; this one takes none and stops at once.
        /// </summary>
        internal RESULT stop()
        {
            return Change(d => d.playing = false);
        }

        public RESULT release()
        {
            return Change(d => d.released = true);
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return Change(d => d.parameters[name] = value);
        }

        /// <summary>
        /// Kept but never called here; FMOD calls it for the masked types, as when playback passes
        /// a timeline marker.
        /// </summary>
        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask)
        {
            return Change(d => { d.callback = callback; d.callbackMask = callbackmask; });
        }

        RESULT Change(Action<Data> change)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            change(data);
            return RESULT.OK;
        }
    }

    public sealed class VCA
    {
        float _volume = 1f;

        public RESULT setVolume(float volume)
        {
            _volume = volume;
            return RESULT.OK;
        }
    }
}
