/*
 * Slide-in pause menu panel with resume, exit, options and manual buttons. Awake records the
 * on-screen anchored position and an off-screen one 1000 units to the left, parks the panel
 * off-screen, and then lets PauseMenu subscribe it to pause events. OnPause slides the panel in,
 * makes it interactable, shows the background and input blocker and, when no mouse is in use,
 * focuses a starting button; OnUnpause reverses these steps. The options and manual buttons open
 * sub-panels and return keyboard focus to their own button when those panels close.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using CyreNor.Options;

namespace CyreNor
{
    public class PauseMenuButtons : PauseMenu
    {
        #region Parameters


        #endregion

        #region Settings


        #endregion

        #region Options


        #endregion

        #region References

        [Header("Reference on this object")]
        [SerializeField] private RectTransform _uiBaseObject;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private GameObject _blocker;

        [SerializeField] private UnityEngine.UI.Selectable _selectOnOpen;
        [SerializeField] private UnityEngine.UI.Selectable _optionsButton;
        [SerializeField] private UnityEngine.UI.Selectable _manualButton;

        [Header("Reference in scene")]
        [SerializeField] private PauseMenuManual _pauseMenuManual;
        [SerializeField] private PauseMenuOptions _pauseMenuOptions;

        #endregion

        #region State


        /// <summary>
        /// On-screen and off-screen anchored positions used by the two slide tweens; both are fixed
        /// in Awake.
        /// </summary>
        private Vector2 _inPosition;
        private Vector2 _outPosition;

        #endregion

        #region Unity Methods

        protected override void Awake()
        {
            _inPosition = _uiBaseObject.anchoredPosition;
            _outPosition = _inPosition;

           
            _outPosition.x -= 1000;

            _uiBaseObject.anchoredPosition = _outPosition;

            _canvasGroup.interactable = false;
            _blocker.SetActive(false);
            _backgroundCanvasGroup.alpha = 0f;
            // Called last because PauseMenu.Awake calls OnUnpause, which slides toward
            // _outPosition and needs the positions set above.
            base.Awake();
        }



        #endregion

        #region Methods

        public override void OnPause()
        {
            base.OnPause();

            // Kills any running slide so the in and out tweens never compete for the position. A
            // killed slide-out also skips its OnComplete, so pausing again quickly keeps the
            // background visible.
            DOTween.Kill(_uiBaseObject);
            _uiBaseObject.DOAnchorPos(_inPosition, 0.33f);

            _canvasGroup.interactable = true;
            // The background appears at once on pause but disappears only when the slide-out
            // finishes.
            _backgroundCanvasGroup.alpha = 1f;

            _blocker.SetActive(true);
            // Without a mouse, a button must be selected so keyboard or controller navigation has
            // a starting point.
            if (UIFocusManager.IsNotUsingMouse()){
                Debug.Log("PauseMenuButtons :: Select a button for keyboard navigation.");
                UIFocusManager.SetSelectedUIObject(_selectOnOpen.gameObject);
            }
        }
        public override void OnUnpause()
        {
            base.OnUnpause();

            DOTween.Kill(_uiBaseObject);
            _uiBaseObject.DOAnchorPos(_outPosition, 0.33f).OnComplete(() => {
                _backgroundCanvasGroup.alpha = 0f;
            });

            _canvasGroup.interactable = false;
            _blocker.SetActive(false);
        }
        public void HandleResumeGame()
        {
            ScrambleEngineManager.ExternalUnpauseGame();
            _blocker.SetActive(false);
        }
        public void HandleExitToMenu()
        {
            // Any exception from building the analytics report is caught, so exiting to the menu
            // always goes ahead. If the active manager is not a MatchManager, the cast yields null
            // and the call throws into this catch.
            try{

                // Use this to summarize stats
                MatchManager.MatchScoreSummary tally = (ScrambleEngineManager.ActiveGameplayManager as MatchManager).SummarizeStats();

                // The first flag is true when leaving before the match reached Postmatch; the
                // drone flag is true if any plane in the airspace flies as a drone.
                AnalyticsManager.Event_MatchEnd( !((ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Postmatch), tally.achievedPoints, SimulationMaster.CurrentTurnInfo.TurnIndex, tally.enemyAircraftDeaths, tally.enemyDamagedButSurvivedCount, tally.enemyEscapedCount, tally.enemyPilotDeaths, tally.enemyPilotsBailed,
                                                tally.playerAircraftDeaths, tally.playerDamagedButSurvivedCount, tally.playerEscapedCount, tally.playerPilotDeaths, tally.playerPilotsBailed, 
                                                Airspace.EnemyAircraft().Count, Airspace.FriendlyAircraft().Count + Airspace.PlayerAircraft().Count, tally.playerKills, 
                                                MatchDetailsPanel.StartCountFromSummary(tally), ( Airspace.AllPlanes().Where((Aircraft plane) => plane._botOverride_FlyAsDrone).Count() > 0), true, false);
            }
            catch {
            }
            // The game is unpaused before the airspace is exited and the setup screens load.
            ScrambleEngineManager.ExternalUnpauseGame();
            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(true);
            _blocker.SetActive(false);
        }

        public void HandleOptionsButton()
        {
            // Falls back to a scene search when the inspector reference is empty, and keeps the
            // found panel for later clicks.
            if (_pauseMenuOptions == null){
                _pauseMenuOptions = FindObjectOfType<PauseMenuOptions>();
            }

            if (_pauseMenuOptions != null){
                // The hide callback returns focus to the options button for navigation without a
                // mouse.
                _pauseMenuOptions.Show(onHideCallback: () => {

                    // Select something afterwards to allow for easier keyboard/controller navigation
                    if (UIFocusManager.IsNotUsingMouse()){
                        Debug.Log("PauseMenuButtons :: Select options button for keyboard navigation.");
                        UIFocusManager.SetSelectedUIObject(_optionsButton.gameObject);
                    }
                });
            }
        }

        public void HandleManualButton()
        {
            // Same lazy lookup and focus return as the options button, applied to the manual
            // panel.
            if (_pauseMenuManual == null){
                _pauseMenuManual = FindObjectOfType<PauseMenuManual>();
            }

            if (_pauseMenuManual != null){
                _pauseMenuManual.Show(onHideCallback: () => {

                    // Select something afterwards to allow for easier keyboard/controller navigation
                    if (UIFocusManager.IsNotUsingMouse()){
                        Debug.Log("PauseMenuButtons :: Select manual button for keyboard navigation.");
                        UIFocusManager.SetSelectedUIObject(_manualButton.gameObject);
                    }
                });
            }
        }
        #endregion
    }
}
