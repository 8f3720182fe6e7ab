/*
 * Once at start, caps the frame rate at the serialized frameRate value.
 */
using UnityEngine;

namespace Settings
{
    public class FrameRateLimiter : MonoBehaviour
    {
        [SerializeField] private int frameRate;

        private void Start()
        {
            // Unity ignores targetFrameRate while vSync is on.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = frameRate;
        }
    }

}
