// Stand-in for the FMOD Studio API (namespace FMOD.Studio): event instances and the studio system hold
// their parameters and playback state; no sound is played.
using System.Collections.Generic;

namespace FMOD.Studio
{
    /// <summary>
    /// Each handle points to a State object that its copies share, so copies see each other's
    /// changes, and clearHandle nulls only the copy it is called on.
    /// </summary>
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public struct EventDescription
    {
        internal string path;

        /// <summary>
        /// The length is always 0 here, while FMOD gives the event's length in milliseconds.
        /// </summary>
        public RESULT getLength(out int length)
        {
            length = 0;
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct EventInstance
    {
        private sealed class State
        {
            public string path;
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public int timelineMs;
            public ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        private State _s;

        internal static EventInstance Create(string path)
        {
            return new EventInstance { _s = new State { path = path } };
        }

        public RESULT start()
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.playback = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>
        /// The state becomes STOPPED at once for either mode, whereas FMOD passes through STOPPING
        /// while a fade-out plays.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.playback = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            return _s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public void clearHandle()
        {
            _s = null;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = _s == null ? PLAYBACK_STATE.STOPPED : _s.playback;
            return _s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.timelineMs = position;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (_s == null || !_s.parameters.TryGetValue(name, out value))
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.attributes = attributes;
            return RESULT.OK;
        }
    }

    public struct System
    {
        private static readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        private static readonly Dictionary<int, ATTRIBUTES_3D> Listeners = new Dictionary<int, ATTRIBUTES_3D>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setListenerAttributes(int listener, ATTRIBUTES_3D attributes)
        {
            Listeners[listener] = attributes;
            return RESULT.OK;
        }
    }
}
