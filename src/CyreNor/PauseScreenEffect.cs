/*
 * Turns the game camera's scrub vignette on while the game is paused and off when it resumes,
 * looking for the vignette on the camera first and then anywhere in the scene.
 */
using UnityEngine;

namespace CyreNor
{
    public class PauseScreenEffect : PauseMenu
    {
        private ScrubVignette _scrubVignette;

        private void Start()
        {
            _scrubVignette = ScrambleEngineManager.ScrambleCam_Game.GetComponent<ScrubVignette>();
            // PauseMenu.Awake calls OnUnpause before Start has run, so the null checks also cover
            // that early call.
            if (_scrubVignette == null)
            {
                _scrubVignette = FindObjectOfType<ScrubVignette>();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_scrubVignette != null)
            {
                _scrubVignette.TriggerEffectOverride = true;
            }
        }
        public override void OnUnpause()
        {
            base.OnUnpause();
            if (_scrubVignette != null)
            {
                _scrubVignette.TriggerEffectOverride = false;
            }
        }
    }
}
