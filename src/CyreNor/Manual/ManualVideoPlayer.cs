/*
 * Plays a looping clip from the VideoFiles folder under StreamingAssets whenever the object is
 * enabled; asking for the path already set rewinds and plays instead of preparing again, and
 * reaching the end rewinds to frame 0 and plays on.
 */
using UnityEngine;
using UnityEngine.Video;

namespace CyreNor.Manual
{
    public class ManualVideoPlayer : MonoBehaviour
    {
        [SerializeField]
        private string _filePath = "Manual/TestManualVideo.mp4";

        [SerializeField]
        private VideoPlayer _videoPlayer;

        private void Awake()
        {
            _videoPlayer.loopPointReached += HandleLoopPoint;
        }

        private void HandleLoopPoint(VideoPlayer source)
        {
            _videoPlayer.Stop();
            _videoPlayer.frame = 0;
            _videoPlayer.Play();
        }

        private void OnEnable()
        {
            LoadVideo(_filePath);
        }

        public void LoadVideo(string videoName)
        {
            // videoName is relative: a name "A/B.mp4" resolves to the StreamingAssets path plus
            // "/VideoFiles/A/B.mp4".
            var filePath = Application.streamingAssetsPath + "/VideoFiles/" + videoName;

            if (_videoPlayer.url == filePath)
            {
                _videoPlayer.Stop();
                _videoPlayer.frame = 0;
                _videoPlayer.Play();
                return;
            }
            
            _videoPlayer.url = filePath;
            _videoPlayer.Prepare();
            _videoPlayer.Play();
        }
    }
}
