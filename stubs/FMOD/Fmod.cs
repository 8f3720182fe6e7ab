// Stand-in for the FMOD core API (namespace FMOD): handles that hold their state; no sound is loaded or played.
namespace FMOD
{
    /// <summary>
    /// Handles only record their arguments. createSound returns OK for any name without loading a
    /// file, where FMOD reports a missing file. playSound ignores the sound and group, and
    /// setPosition ignores the time unit.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }

    public enum MODE : uint
    {
        DEFAULT = 0,
        LOOP_OFF = 1,
        LOOP_NORMAL = 2
    }

    public enum TIMEUNIT : uint
    {
        MS = 1
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    public struct Sound
    {
        internal string path;
        internal MODE mode;
    }

    public struct ChannelGroup
    {
        internal string name;
    }

    public struct Channel
    {
        private sealed class State
        {
            public bool paused;
            public uint positionMs;
        }

        private State _s;

        internal static Channel Create(bool paused)
        {
            return new Channel { _s = new State { paused = paused } };
        }

        public RESULT setPaused(bool paused)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.paused = paused;
            return RESULT.OK;
        }

        public RESULT isPlaying(out bool isplaying)
        {
            isplaying = _s != null && !_s.paused;
            return _s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            if (_s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            _s.positionMs = position;
            return RESULT.OK;
        }
    }

    public struct System
    {
        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = new Sound { path = name, mode = mode };
            return RESULT.OK;
        }

        public RESULT createChannelGroup(string name, out ChannelGroup channelgroup)
        {
            channelgroup = new ChannelGroup { name = name };
            return RESULT.OK;
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = Channel.Create(paused);
            return RESULT.OK;
        }
    }
}
