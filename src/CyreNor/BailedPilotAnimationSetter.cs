/*
 * Drives the parachute and pilot animators by scrubbing instead of playing. Their speeds are set
 * to 0, and each call plays a state at a normalized time worked out from the time it is given. The
 * first time it receives becomes the zero point. The chute stays hidden until
 * ChuteAnimationStartTime after that, then plays the opening clip, then loops idle while a pilot
 * blend value ramps from 0 to 1.
 */
using UnityEngine;

namespace CyreNor
{
    public class BailedPilotAnimationSetter : MonoBehaviour
    {
        [SerializeField] private CharacterAnimController _characterController;

        [SerializeField] private Animator _parachuteAnimator;
        [SerializeField] private Animator _pilotAnimator;

        [SerializeField] private AnimationClip _parachuteOpeningClip;
        [SerializeField] private AnimationClip _parachuteIdleClip;
        [SerializeField] private AnimationClip _pilotIdleClip;
        [SerializeField] private AnimationClip _pilotSeatedIdleClip;

        public float ChuteAnimationStartTime = 0;
        /// <summary>
        /// -1 means no zero point yet. It is set on the first RenderMasterAnimationTime call and is
        /// not reset anywhere in this class.
        /// </summary>
        private float _initialTime = -1;

        /// <summary>
        /// Time over which the pilot's LerpValue rises from 0 to 1 after the opening clip ends.
        /// </summary>
        private float _pilotTransitionDuration = 0.5f;

        void Start()
        {
            _characterController.enabled = false;

            // With speed 0 the animators never advance on their own, so the pose comes only from
            // the normalized time passed to Play.
            _parachuteAnimator.speed = 0;
            _pilotAnimator.speed = 0;

            _parachuteAnimator.writeDefaultValuesOnDisable = true;
            _pilotAnimator.writeDefaultValuesOnDisable = true;
        }

        public void RenderMasterAnimationTime(float masterAnimationTime)
        {
            if (_initialTime == -1)
            {
                _initialTime = masterAnimationTime;
            }

            // Time elapsed since the chute animation is due to start
            float pilotTimer = masterAnimationTime - (_initialTime + ChuteAnimationStartTime);

            if (pilotTimer <= 0)
            {
                // Chute animation has not started yet, so hide the parachute.
                if (_parachuteAnimator.gameObject.activeSelf)
                    _parachuteAnimator.gameObject.SetActive(false);

            }

            else
            {
                if (!_parachuteAnimator.gameObject.activeSelf)
                    _parachuteAnimator.gameObject.SetActive(true);

                // During opening, both animators play at the same fraction. For example, a 1.5 s
                // clip with a timer of 0.75 gives 0.5.
                if (pilotTimer < _parachuteOpeningClip.length)
                {
                    // Render animation at opening phase
                    float parachuteProgress = pilotTimer / _parachuteOpeningClip.length;
                    _parachuteAnimator.SetBool("IsIdle", false);
                    _parachuteAnimator.Play(_parachuteOpeningClip.name, 0, parachuteProgress);

                    _pilotAnimator.SetBool("IsOpen", false);
                    _pilotAnimator.Play("Anim", 0, parachuteProgress);
                }

                else
                {
                    // Render idle for both parachute and pilot

                    // Break the loop so the parachute idles on repeat
                    float parachuteIdleFrameTimer = pilotTimer % _parachuteIdleClip.length;
                    // The modulo wraps the overall timer into one clip length. For example, a 2 s
                    // idle clip with a timer of 5 gives 1 s, or 0.5.
                    float parachuteProgreess = (parachuteIdleFrameTimer / _parachuteIdleClip.length);

                    // Pilot loop
                    float pilotIdleFrameTimer = pilotTimer % _pilotSeatedIdleClip.length;
                    float pilotProgress = (pilotIdleFrameTimer / _pilotSeatedIdleClip.length);


                    _parachuteAnimator.SetBool("IsIdle", true);
                    _parachuteAnimator.Play(_parachuteIdleClip.name, 0, parachuteProgreess);

                    float pilotLerpStart = _parachuteOpeningClip.length;
                    float pilotLerpEnd = _parachuteOpeningClip.length + _pilotTransitionDuration;
                    // For example, with a 1.5 s opening and a 0.5 s transition, a timer of 1.75
                    // gives a blend of 0.5.
                    float lerpValueFrom0To1 = Mathf.InverseLerp(pilotLerpStart, pilotLerpEnd, pilotTimer);

                    lerpValueFrom0To1 = Mathf.Clamp(lerpValueFrom0To1, 0, 1);

                    _pilotAnimator.SetFloat("LerpValue", lerpValueFrom0To1);
                    _pilotAnimator.Play("Anim", 0, pilotProgress);
                }
            }
        }
    }
}
