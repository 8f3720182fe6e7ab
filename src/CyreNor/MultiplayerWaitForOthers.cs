/*
 * Shows a waiting overlay only during a multiplayer match once the main player is ready to leave
 * planning; the check runs every frame while the object is not hidden.
 */
using UnityEngine; 

namespace CyreNor
{
    public class MultiplayerWaitForOthers : UIBaseObject
    {

        [SerializeField]
        private GameObject _uiParent;

        private void Update()
        {
            if(!_state_Hiding)
            {
                UpdateRenderers();
            }
        }

        public override void UpdateRenderers()
        {
            bool show_uiParent = !_state_Hiding;
            // The checks are chained with &&, so evaluation stops at the first false one. This
            // keeps the cast and the MainPlayer calls from running on a null manager or player.
            if(show_uiParent)
            {
                show_uiParent = show_uiParent && ScrambleEngineManager.PlayerModel.MainPlayer() != null;
                show_uiParent = show_uiParent && ScrambleEngineManager.ActiveGameplayManager != null;
                show_uiParent = show_uiParent && ScrambleEngineManager.ActiveGameplayManager is MatchManager;
                show_uiParent = show_uiParent && (ScrambleEngineManager.ActiveGameplayManager as MatchManager).IsMultiplayer();
                show_uiParent = show_uiParent && ScrambleEngineManager.PlayerModel.MainPlayer().ReadyToLeavePlanning();
            }
            _uiParent.SetActive(show_uiParent);
        }
    }
}
