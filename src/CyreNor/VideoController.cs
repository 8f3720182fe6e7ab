/*
 * Plays a tutorial video with a separate audio file through FMOD and keeps the two in step by
 * moving both whenever the frame is set. Awake starts preparing the video at playback speed 0 and
 * pre-loads the sound on a paused looping channel; once preparation completes, playback starts and
 * Update raises the speed to 1 while moving the slider with the current frame. Dragging the slider
 * seeks both streams, Show and Hide toggle the container with playback, and Cancel hides it.
 * _isDone marks a finished video so the next Play starts from frame 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CyreNor
{
    public class VideoController : MonoBehaviour
    {
        [SerializeField] 
        private string _audioName = "ScrambleTutorial.mp3";

        [SerializeField] 
        private string _videoName = "ScrambleTutorial.mp4";

        [SerializeField] 
        private GameObject _masterContainer;
        [SerializeField] 
        private VideoPlayer _videoPlayer;
        [SerializeField]
        private Slider slider;
        
        private int _displayedFrame;
        private ulong _totalFrames;
        private bool _playing;
        private bool _isDone = true;
        
        private void Initialise()
        {
            // The frame count is only known after preparation, so the slider mapping depends on
            // this having run.
            _totalFrames = _videoPlayer.frameCount;

            Play();
        }

        private string AudioVideoDirectory => Application.streamingAssetsPath;

        private void Awake()
        {
            _videoPlayer.playbackSpeed = 0;

            LoadVideo(_videoName);
            string filePath = AudioVideoDirectory + "/VideoFiles/AudioFiles/" + _audioName;
            
            // The sound lives under VideoFiles/AudioFiles in StreamingAssets; it loops but starts
            // paused, and Play and Pause toggle this same channel.
            system = FMODUnity.RuntimeManager.CoreSystem;
            system.createSound(filePath,  FMOD.MODE.LOOP_NORMAL, out sound);
            system.createChannelGroup(null, out channelGroup);
            system.playSound(sound, channelGroup, false, out channel);
            channel.setPaused(true); // Pause the channel to pre-load it
        }

        
        /// <summary>
        /// Event handlers, the slider listener among them, are paired with OnDisable.
        /// </summary>
        public void OnEnable()
        {
            _videoPlayer.started += VideoPlayerStarted;
            _videoPlayer.prepareCompleted += VideoReadyCallback;
            _videoPlayer.seekCompleted += SeekCompletedCallback;
            _videoPlayer.loopPointReached += EndOfVideoCallback;
            
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        private void VideoPlayerStarted(VideoPlayer source)
        {
        }

        public void OnDisable()
        {
            _videoPlayer.started -= VideoPlayerStarted;
            _videoPlayer.prepareCompleted -= VideoReadyCallback;
            _videoPlayer.seekCompleted -= SeekCompletedCallback;
            _videoPlayer.loopPointReached -= EndOfVideoCallback;
            
            slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        private void SeekCompletedCallback(VideoPlayer source)
        {
            _isDone = false;
        }
        
        /// <summary>
        /// On a first load Initialise runs Play while _isDone is still true, so playback begins at
        /// frame 0; the flag is cleared afterwards.
        /// </summary>
        private void VideoReadyCallback(VideoPlayer source)
        {
            Initialise();
            _isDone = false;
        }

        /// <summary>
        /// Marking the video done makes the next Play rewind both streams.
        /// </summary>
        private void EndOfVideoCallback(VideoPlayer source)
        {
            _isDone = true;
            Pause();
        }

        public void Show()
        {
            _masterContainer.SetActive(true);
            
            SetAudioFrame(0);
            Play();
        }

        public void Hide()
        {
            Pause();
            _masterContainer.SetActive(false);
        }

        public void LoadVideo(string videoName)
        {
            var fileName = AudioVideoDirectory+"/VideoFiles/"+ videoName;
            
            if (_videoPlayer.url == fileName)
            {
                return;
            }
            
            _videoPlayer.url = fileName;
            _videoPlayer.Prepare();
        }

        public void Play()
        {
            // Until preparation finishes, Play, Pause, RestartVideo and SetFrame return without
            // effect.
            if (!_videoPlayer.isPrepared)
            {
                return;
            }

            if (_isDone)
            {
                SetFrame(0);
            }

            _videoPlayer.Play();
            _playing = true;
            channel.setPaused(false);
            // If the query does not return OK, the sound is started again on a new channel and
            // moved to the video's current frame so both resume together.
            result = channel.isPlaying(out bool _);

            //Have to do this workaround if camera seek finished before play
            if (result != FMOD.RESULT.OK)
            {
                system.playSound(sound, channelGroup, false, out channel);
                
                SetFrame((int)_videoPlayer.frame);
            }
        }

        public void Pause()
        {
            if (!_videoPlayer.isPrepared)
            {
                return;
            }

            if (_playing)
            {
                _playing = false;
                _videoPlayer.Pause();
                channel.setPaused(true);
            }
        }

        public void RestartVideo()
        {
            if (!_videoPlayer.isPrepared)
            {
                return;
            }
            // Leaves both streams paused at frame 0; a later Play starts from there.
            Pause();
            SetFrame(0);
        }

        private void OnSliderValueChanged(float value)
        {
            // value is a fraction from 0 to 1; 0.5 with 1200 frames seeks to frame 600.
            int frame = (int) (value * _totalFrames);

            SetFrame(frame);
        }

        public void SetFrame(int frame)
        {
            if (!_videoPlayer.isPrepared)
            {
                return;
            }

            _displayedFrame = frame;

            SetAudioFrame(frame);
            
            _videoPlayer.frame = _displayedFrame;
        }
        
        /// <summary>
        /// FMOD handles shared by Awake, Play, Pause and SetAudioFrame; channel is replaced when
        /// Play restarts the sound.
        /// </summary>
        private FMOD.RESULT result;
        private FMOD.ChannelGroup channelGroup;
        private FMOD.Channel channel;
        private FMOD.System system;
        private FMOD.Sound sound;

        private void SetAudioFrame(int frame)
        {
            // frameRate is floating point, so fractions survive the division: frame 90 at 30
            // frames per second becomes 3000 ms.
            uint milliseconds = (uint)(frame / _videoPlayer.frameRate * 1000);

            channel.setPosition(milliseconds, FMOD.TIMEUNIT.MS);
        }

        public void Update()
        {
            if (_playing && _videoPlayer.isPrepared)
            {
                // Speed stays 0 from Awake until playback first reaches here;
                // SetValueWithoutNotify moves the slider without firing OnSliderValueChanged,
                // which would otherwise seek every frame.
                _videoPlayer.playbackSpeed = 1;
                slider.SetValueWithoutNotify((float)_videoPlayer.frame / _totalFrames);
            }

            if (BrInput.Player.GetButtonDown("Cancel"))
            {
                Hide();
            }
        }
    }
}
