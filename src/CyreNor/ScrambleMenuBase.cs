/*
 * The base class for set-up screens. Each screen registers itself with the set-up screens manager
 * on Start and puts its Canvas on the UI effects camera. The Call_ methods switch screens by
 * asking that manager to load a screen of a given menu type. Subclasses override Activate,
 * Deactivate, HandleBackButton and the selection getters; the base versions finish at once or
 * return null.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    public class ScrambleMenuBase : MonoBehaviour
    {
        [SerializeField]
        private ScrambleMenuType _menuType;
        public ScrambleMenuType MenuType => _menuType;

        protected virtual void Start()
        {
            ScrambleEngineManager.SetUpScreensManager.RegisterSetUpScreen(this);
            // Requires a Canvas on the same GameObject.
            GetComponent<Canvas>().worldCamera = ScrambleEngineManager.UIFXCamera;
        }

        /// <summary>
        /// Every registered screen runs Update, so the Cancel check below acts only on the screen
        /// the manager reports as active.
        /// </summary>
        protected bool IsActiveMenu => ScrambleEngineManager.SetUpScreensManager.ActiveMenu == this;

        protected virtual void Update()
        {
            if (BrInput.Player.GetButtonDown(InputConsts.Actions.Cancel))
            {
                if (IsActiveMenu)
                {
                    HandleBackButton();
                }
            }
        }

        /// <summary>
        /// Empty by default; it is reached only when Cancel is pressed while this screen is active.
        /// </summary>
        protected virtual void HandleBackButton()
        {
        }

        public virtual void Deactivate(Action OnComplete = null)
        {
            // The base versions run OnComplete immediately, so callers waiting on it continue at
            // once.
            OnComplete?.Invoke();
        }

        public virtual void Activate(Action OnComplete = null)
        {
            OnComplete?.Invoke();
        }

        public virtual GameObject GetCurrentSelectedUIGameObject()
        {
            return null;
        }

        public virtual GameObject GetFirstSelectableUIGameObject()
        {
            return null;
        }

        public void Call_MainMenu()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
            // Besides loading the main menu, this also leaves the current server room.
            ScrambleServerManager.Instance.LeaveRoom();
        }

        public void Call_ScrambleSquadrons()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.ScrambleSquadrons);
        }

        /// <summary>
        /// Loads the same screen type as Call_ScrambleSquadrons.
        /// </summary>
        private void LoadMatchConfiguration()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.ScrambleSquadrons);
        }

        private void LoadMultiplayerBrowser()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MultiplayerServerBrowser);
        }

        public void Call_CustomizeAircraft()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.CustomizeAircraft);
        }

        public void Call_Multiplayer()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MultiplayerServerBrowser);
        }

        public void Call_SquadronManagement()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.SquadronManagement);
        }

        public void Call_CampaignMenu()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.CampaignMenu);
        }

        public void Call_SinglePlayerMatchSetUp()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.SinglePlayerMatchSetUp);
        }

        public void Call_Options()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.Options);
        }

        public void Call_ReplayMenu()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.ReplayMenu);
        }

        public void Call_InstantActionMenu()
        {
            // The instant action entry loads the RandomMatchMenu type.
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.RandomMatchMenu);
        }

        public void CallCampaignFileMenu()
        {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.CampaignFileMenu);
        }
    }
}
