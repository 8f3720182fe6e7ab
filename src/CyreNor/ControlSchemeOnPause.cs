/*
 * Shows its container while the game is paused and hides it again on unpause, after the base pause
 * handling runs.
 */
namespace CyreNor
{
    using UnityEngine;

    public class ControlSchemeOnPause : PauseMenu
    {
        [SerializeField] private GameObject _masterContainer;

        public override void OnPause()
        {
            base.OnPause();

            _masterContainer.SetActive(true);
        }

        public override void OnUnpause()
        {
            base.OnUnpause();

            _masterContainer.SetActive(false);
        }
    }
}
