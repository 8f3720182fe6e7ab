/*
 * Shows the controls map's master container when the game pauses and hides it on unpause, by
 * overriding the PauseMenu hooks to toggle its active state.
 */
using DG.Tweening;
using UnityEngine;

namespace CyreNor
{
    public class ControlsMapManager : PauseMenu
    {
        public GameObject MasterGraphicsContainer;
        public GameObject Map_GamepadAssisted;
        public GameObject Map_TacticalView;

        public override void OnPause()
        {
           ShowWindow();
        }

        public override void OnUnpause()
        {
            HideWindow();
        }


        private void HideWindow()
        {
            MasterGraphicsContainer.SetActive(false);
        }

        private void ShowWindow()
        {
            MasterGraphicsContainer.SetActive(true);
        }
    }
}
