/*
 * Relabels the pause menu's quit button each time the game pauses.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class QuitButtonTextAssigner : PauseMenu
    {
        [SerializeField] private TextMeshProUGUI _buttonText;

        public override void OnPause()
        {
            base.OnPause();

            UpdateButtonText();
        }

        private void UpdateButtonText()
        {
            // The label reads "Concede" only in a multiplayer match that has not reached
            // Postmatch; every other case, including no active MatchManager, reads "Quit To Main
            // Menu".
            if (ScrambleEngineManager.ActiveGameplayManager != null && ScrambleEngineManager.ActiveGameplayManager is MatchManager)
            {
                MatchManager mn = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
                if (mn.MatchState != MatchState.Postmatch && mn.IsMultiplayer())
                {
                    _buttonText.text = "Concede";
                }
                else
                {
                    _buttonText.text = "Quit To Main Menu";
                }
            } else
            {
                _buttonText.text = "Quit To Main Menu";
            }
        }
    }
}
