// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip): nothing is decoded. Preparing, seeking and starting
// complete on the player's next Update (a MonoBehaviour here, so the loop drives it); play time advances with Time and
// the end of the clip's length (zero for a url, which is not read) fires loopPointReached.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public ulong frameCount;
        public double frameRate;
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler started;
        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;

        private VideoClip m_Clip;
        private string m_Url;
        private double m_Time;
        private bool m_Playing, m_Preparing, m_Seeking, m_Starting;

        public float playbackSpeed = 1f;
        public bool isPrepared { get; private set; }

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                Stop();
            }
        }

        public string url
        {
            get => m_Url;
            set
            {
                m_Url = value;
                Stop();
            }
        }

        public ulong frameCount => m_Clip != null ? m_Clip.frameCount : 0;
        public float frameRate => m_Clip != null ? (float)m_Clip.frameRate : 0f;

        public long frame
        {
            get => (long)(m_Time * frameRate);
            set
            {
                m_Time = frameRate > 0f ? value / (double)frameRate : 0;
                m_Seeking = true;
            }
        }

        public void Prepare()
        {
            m_Preparing = !isPrepared;
        }

        public void Play()
        {
            Prepare();
            if (!m_Playing)
            {
                m_Playing = m_Starting = true;
            }
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = isPrepared = m_Preparing = false;
            m_Time = 0;
        }

        private void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (m_Seeking && isPrepared)
            {
                m_Seeking = false;
                seekCompleted?.Invoke(this);
            }
            if (!m_Playing || !isPrepared)
            {
                return;
            }
            if (m_Starting)
            {
                m_Starting = false;
                started?.Invoke(this);
            }
            m_Time += Time.deltaTime * playbackSpeed;
            double length = frameRate > 0f ? frameCount / (double)frameRate : 0;
            if (m_Time >= length)
            {
                m_Time = length;
                // Playback always stops at the end here; Unity restarts the clip when isLooping is
                // set, a member this stub lacks.
                m_Playing = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
