/*
 * Drives the end-of-match screen: a stats overlay, a match exit screen, aircraft icons per air
 * force and role, and an animated match-complete graphic. Either EnableScreen overload turns it
 * on, sets the result text and, once per match, fills the icon and player-section displays; the
 * game-ready event clears those and disables the screen for the next match. While enabled, Update
 * reads input actions to toggle the overlay, open the exit screen and leave the match. A
 * held-button debounce stops one press from both opening and confirming the exit screen. Showing
 * or hiding the overlay also switches the game camera's control mode and can change
 * post-processing saturation.
 */
using CyreNor;
using CyreNor.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;
using TMPro;
using DG.Tweening;

namespace CyreNor
{
public class GameOverScreen : UIBaseObject
{
    #region Class Variables

    [SerializeField] private GameObject _ref_masterRenderParent;        //Whole thing on or off
    [SerializeField] private GameObject _ref_overlayContainer;          //Toggle between packages

    public GameObject statsGob;
    public GameObject buttonsParentGob;

    [SerializeField] private Button _ref_saveReplayButtonComponent;

    /* GameOver Overlay */
    [SerializeField] private MatchProgressController _matchProgressController;
    
    [SerializeField] private GameObject _ref_matchExitContainter;
    
    [SerializeField] private Transform _playerObjectivesContainer;
    [SerializeField] private Transform _playerObjectivesDisplayPrefab;

    /// <summary>
    /// _state_Enabled gates both rendering and input in Update; _state_ShowOverlay records whether
    /// the stats overlay is up.
    /// </summary>
    private bool _state_ShowOverlay;
    private bool _state_Enabled;

    private bool _state_matchExitScreenEnabled;
    
    /// <summary>
    /// When set, showing the overlay drops main-camera saturation to 0.25 and hiding it restores 1.
    /// </summary>
    public bool usePPFade = false;

    #endregion
    /* Match Summary Overlay */

    [SerializeField] private TextMeshProUGUI winnerText;

    [SerializeField] private MatchProgressEntry _matchProgressFighterIcon;

    [SerializeField] private MatchProgressEntry _matchProgressBomberIcon;

    [SerializeField] private Transform _rafFightersContainer;

    [SerializeField] private Transform _rafBombersContainer;

    [SerializeField] private Transform _luftFightersContainer;

    [SerializeField] private Transform _luftBombersContainer;

    [SerializeField] private Transform _playerSectionContainer;

    [SerializeField] private PlayerSectionDisplay _playerSectionDisplay;

    [SerializeField] private AirforceCountSummaryController _aircraftCountSummary;

    [SerializeField] private MatchDetailsPanel _detailsPanel;

    [SerializeField] private MatchSummaryPlayerSectionEntry _playerSectionEntryPrefab;
    
    [SerializeField] private string rafWinText;
    [SerializeField] private string lwWinText;
    [SerializeField] private string drawText;

    /// <summary>
    /// Icons are tracked here as well as living under their containers, and ClearMatchSummary
    /// destroys them through both routes.
    /// </summary>
    private List<MatchProgressEntry> createdIcons = new List<MatchProgressEntry>();

    private List<MatchSummaryPlayerSectionEntry> createdEntries = new List<MatchSummaryPlayerSectionEntry>();

    /// <summary>
    /// Set by either EnableScreen so icons and player sections are built once per match;
    /// ClearMatchSummary resets it.
    /// </summary>
    private bool _createdIcons;

    /// <summary>
    /// Starts true so the exit screen ignores input until a frame passes with neither exit nor back
    /// held.
    /// </summary>
    private bool _state_waitingForButtonDebounce = true;

    /// <summary>
    /// Action IDs queried through BrInput.Player in Update; back is read twice, once to hide the
    /// overlay and once to leave the exit screen.
    /// </summary>
    private const int ActionId_Back = 108;
    private const int ActionId_OpenOverlay = 111;
    private const int ActionId_Exit = 113;

    #region Match Complete Icon

    [Header("Match Complete Graphic")]
    [SerializeField] private GameObject _matchCompleteParent;

    [SerializeField] private Image _rightImage;
    [SerializeField] private Image _leftImage;

    [SerializeField] private TextMeshProUGUI _matchCompleteText;

    #endregion
    

    /// <summary>
    /// Screens are hidden before listening so the object starts with the overlay and exit screen
    /// off, and UpdateRenderers then applies the initial disabled state.
    /// </summary>
    public void Awake()
    {
        InitializeScreens();
        Events.EventAggregator.Listen(this, EventDef.GameReadyToStart, Initialise);
        ScrambleMenu.OnMenuLoad += ResetOnMenuLoad;
        UpdateRenderers();
    }

    public void InitializeScreens()
    {
        HideOverlay();
        HideMatchExitScreen();
    }
    
    public override void UpdateRenderers()
    {
        // _state_Hiding is checked first, so a hiding screen stays off regardless of
        // _state_Enabled; the overlay show and hide methods return early in the same case.
        if (_state_Hiding)
        {
            _ref_masterRenderParent.SetActive(false);
            return;
        }

        _ref_masterRenderParent.SetActive(_state_Enabled);
        
        
        // The save-replay button is shown only outside a replay.
        if(ReplayManager.IsInReplay)
        {
            _ref_saveReplayButtonComponent.gameObject.SetActive(false);
        }
        else
        {
            _ref_saveReplayButtonComponent.gameObject.SetActive(true);
        }
        
    }

    #region Interface
    /// <summary>
    /// Disables things and clears relevant states
    /// </summary>
    public void DisableScreen()
    {
        // Clears both flags without hiding overlay panels or restoring the camera mode;
        // UpdateRenderers only switches the master parent off.
        _state_Enabled = false;
        _state_ShowOverlay = false;
        UpdateRenderers();
    }

    public void EnableScreen(bool luftWon, bool rafWon, float luftDamage, float rafDamage, int luftDestroyed, int rafDestroyed)
    {
        _state_Enabled = true;
        buttonsParentGob.SetActive(true);

        // Exactly one flag being true picks that side's text, while both true or both false fall
        // through to the draw text.
        if (luftWon && !rafWon)
        {
            winnerText.text = lwWinText;
        }
        else if (rafWon && !luftWon)
        {
            winnerText.text = rafWinText;
        }
        else
        {
            winnerText.text = drawText;
        }

        if(!_createdIcons)
        {
            _createdIcons = true;
            DisplayFactionPlanes();
            DisplayPlayerSectionAircraft();
        }

        ShowOverlay();
        
        UpdateRenderers();
    }
    #endregion

    public void ToggleStatsOverlay()
    {
        if(_state_ShowOverlay)
        {
            HideOverlay();
        }
        else
        {
            ShowOverlay();
        }
    }

    private void HideOverlay()
    {
        if(_state_Hiding)
        {
            return;
        }

        _state_ShowOverlay = false;
        // Null-conditional calls skip panels that are not assigned.
        _ref_overlayContainer?.SetActive(false);
        _playerSectionDisplay?.HideForGameOver();
        _aircraftCountSummary?.HideForGameOver();
        _detailsPanel?.HideForGameOver();
        
        var scramCam = ScrambleEngineManager.ScrambleCam_Game;
        // Hiding the overlay returns the camera to aircraft control, while ShowOverlay switches it
        // to the menu mode for the active airspace.
        scramCam.SetControlMode(ControlMode.Aircraft);
        
        if (usePPFade)
        {
            ChangePostProcessingValuesAtRuntime(1f);
        }
    }
    
    
    public bool IsShowingOverlay
    {
        get
        {
            return !_state_Hiding && _state_ShowOverlay;
        }
    }

    private void ShowOverlay()
    {
        if(_state_Hiding)
        {
            return;
        }
        
        // Showing the overlay always closes the match exit screen first, which also re-enables the
        // buttons parent.
        HideMatchExitScreen();

        _state_ShowOverlay = true;
        _ref_overlayContainer?.SetActive(true);
        _playerSectionDisplay?.ShowForGameOver();
        _aircraftCountSummary?.ShowForGameOver();
        _detailsPanel?.ShowForGameOver();

        var scramCam = ScrambleEngineManager.ScrambleCam_Game;
        scramCam.SetControlMode(ControlMode.Menu_ActiveAirspace);

        
        
        if (usePPFade)
        {
            ChangePostProcessingValuesAtRuntime(0.25f);
        }
    }

    void ChangePostProcessingValuesAtRuntime(float val){
        // Only saturation changes: the colour-grading settings of the main camera's
        // post-processing profile are edited on a local and assigned back.
        PostProcessingBehaviour b =  ScrambleEngineManager.MainCamera.GetComponent<PostProcessingBehaviour>();
        var cg = b.profile.colorGrading.settings;
        cg.basic.saturation = val; 
        b.profile.colorGrading.settings = cg;
    }

    #region New game over display
    public void EnableScreen(MatchManager.MatchScoreSummary summary)
    {
        _state_Enabled = true;

        ShowOverlay();
        UpdateRenderers();
        // Unlike the other overload, icons come from the match progress controller rather than
        // from DisplayFactionPlanes.
        if (!_createdIcons)
        {
            _createdIcons = true;
            _matchProgressController.CreateAndUpdateAircraftIcons(_rafFightersContainer, _rafBombersContainer,
                _luftFightersContainer, _luftBombersContainer);
            DisplayPlayerSectionAircraft();
        }

        // The achieved share of the maximum picks one of four bands with inclusive upper bounds,
        // so exactly 0.5 reads poor and 0.51 reads good. A share above 1 matches no branch and
        // leaves the text unchanged.
        float mPoints = summary.achievedPoints / summary.maxPoints;

        if(mPoints <= 0.25f)
        {
            winnerText.text = "Result:\nvery poor";
        }
        else if(mPoints <= 0.5f && mPoints > 0.25f)
        {
            winnerText.text = "Result:\npoor";
        }
        else if(mPoints <= 0.75f && mPoints > 0.5f)
        {
            winnerText.text = "Result:\ngood";
        }
        else if(mPoints <= 1f && mPoints > 0.75f)
        {
            winnerText.text = "Result:\nvery good";
        }
    }

    private void DisplayObjectives()
    {
        List<AirforceObjectives> objectives = ScrambleEngineManager.CurrentScenario.FactionsObjectives;
        
        // Find which airforce object to display
        AirForceType playerAirforce = Airspace.AllSections() != null ?  Airspace.AllSections().FirstOrDefault(section => section._ControllingPlayer is CyreNor.LocalPlayerManager)?._AirForce ?? AirForceType.Luftwaffe : AirForceType.Luftwaffe; 
        
        foreach (AirforceObjectives item in objectives)
        {
            if(item.Airforce == playerAirforce)
            {
                // Each objective gets a row whose first child shows the objective type and whose
                // second child shows its assessed outcome.
                foreach (Objective objective in item.Objectives)
                {
                    Transform objectiveDisplay = Instantiate(_playerObjectivesDisplayPrefab, _playerObjectivesContainer);

                    objectiveDisplay.GetChild(0).GetComponent<TextMeshProUGUI>().text = objective.Type.ToString();
                    
                    string objectiveOutcome = string.Empty;

                    objectiveOutcome = objective.AssessObjectiveAsString();
                    
                    objectiveDisplay.GetChild(1).GetComponent<TextMeshProUGUI>().text = objectiveOutcome;
                }

                // Only the first objectives entry for the player's air force is displayed.
                return;
            }
        }
    }

    private void DisplayFactionPlanes()
    {
        var allPlanes = Airspace.AllPlanes();

        foreach (var plane in allPlanes)	//It checks the globally stored information and assigns aircraft to each of their held teams
        {
            // Any air force other than RAF lands in the Luftwaffe containers, split by the bomber
            // flag.
            if (plane.info.airForce == AirForceType.RoyalAirForce)
            {
                if (plane.IsBomber)
                {
                    MatchProgressEntry createdBomberIcon = Instantiate(_matchProgressBomberIcon, _rafBombersContainer);
                    createdIcons.Add(createdBomberIcon);
                    InitialiseEntry(plane, createdBomberIcon);
                }
                else
                {
                    MatchProgressEntry createdFighterIcon = Instantiate(_matchProgressFighterIcon, _rafFightersContainer);
                    createdIcons.Add(createdFighterIcon);
                    InitialiseEntry(plane, createdFighterIcon);
                }
            }
            else
            {
                if (!plane.IsBomber)
                {
                    MatchProgressEntry createdFighterIcon = Instantiate(_matchProgressFighterIcon, _luftFightersContainer);
                    createdIcons.Add(createdFighterIcon);
                    InitialiseEntry(plane, createdFighterIcon);
                }
                else
                {
                    MatchProgressEntry createdBomberIcon = Instantiate(_matchProgressBomberIcon, _luftBombersContainer);
                    createdIcons.Add(createdBomberIcon);
                    InitialiseEntry(plane, createdBomberIcon);
                }
            }
        }

    }

    /// <summary>
    /// The icon's visual status comes only from the aircraft's pilot-in-play state.
    /// </summary>
    private static void InitialiseEntry(Aircraft aircraft, MatchProgressEntry createdFighterIcon)
    {
        createdFighterIcon.SetVisualStatus(aircraft._simStates.GetPilotInPlay);
    }

    private void DisplayPlayerSectionAircraft()
    {
        _playerSectionDisplay?.Show();
    }
    #endregion


    #region Misc Functions

    private void Initialise()			//Called at the start of every match
    {
        ClearMatchSummary();
        DisableScreen();
    }

    private void ClearMatchSummary()
    {
        // Resetting the flag lets the next EnableScreen rebuild icons and player sections.
        _createdIcons = false;

        for (int i = 0; i < createdEntries.Count; i++)
        {
            Destroy(createdEntries[i].gameObject);
        }

        createdEntries.Clear();

        // Container children are destroyed as well as the tracked lists, covering objects placed
        // in the containers that the lists do not hold.
        DestroyChildrenOfContainer(_rafFightersContainer);
        DestroyChildrenOfContainer(_rafBombersContainer);
        DestroyChildrenOfContainer(_luftFightersContainer);
        DestroyChildrenOfContainer(_luftBombersContainer);

        for (int i = 0; i < createdIcons.Count; i++)
        {
            Destroy(createdIcons[i].gameObject);
        }

        createdIcons.Clear();
    }

    private void DestroyChildrenOfContainer(Transform container)
    {
        // Unity defers Destroy to the end of the frame, so childCount does not shrink during the
        // loop and every child is reached.
        for (int i = 0; i < container.childCount; i++)
        {
            Destroy(container.GetChild(i).gameObject);
        }
    }

    private void OnDestroy()
    {
        // The menu-load event is static, so the handler is removed here to stop it from reaching a
        // destroyed screen.
        ScrambleMenu.OnMenuLoad -= ResetOnMenuLoad;
    }

    private void ResetOnMenuLoad(ScrambleMenuType menuToLoad)
    {
        // Loading any menu disables the screen, whatever menu type is passed.
        DisableScreen();
    }

    private void Update()
    {
        // No input is handled while the screen is off or a text box is open, and the debounce flag
        // is not updated either.
        if(!_state_Enabled || ScrambleEngineManager.GetInputBlockers().TextBoxOpen)
        {
            return;
        }
        
        // GetButtonDown is true only on the frame a button goes down, so each press drives at most
        // one branch below.
        bool toggleOverlayPressed = BrInput.Player.GetButtonDown(ActionId_Back);
        bool openOverlayPressed = BrInput.Player.GetButtonDown(ActionId_OpenOverlay);
        bool exitButton = BrInput.Player.GetButtonDown(ActionId_Exit);
        bool exitOnBack = BrInput.Player.GetButtonDown(ActionId_Back);
        

        if (IsShowingOverlay)
        {
            if (_state_matchExitScreenEnabled && !_state_waitingForButtonDebounce)    //Checks to see if menu is in match exit screen and the debounce has passed
            {
                if (exitButton)
                {
                    ExitMatch();
                }
                else if (exitOnBack)
                {
                    HideMatchExitScreen();
                }
            }
            else if (exitButton)
            {
                ShowMatchExitScreen();
            }
            else if (toggleOverlayPressed)
            {

                HideOverlay();
            }
        }
        else
        {
            // With the overlay hidden, only the open action does anything, and ToggleStatsOverlay
            // then shows the overlay.
            if (openOverlayPressed)
            {
                ToggleStatsOverlay();
            }
        }

        // Updated after handling, so it applies from the next frame: the exit press that opened
        // the exit screen keeps it true until released, and only a later press can exit or back
        // out.
        bool check1 = BrInput.Player.GetButton(ActionId_Exit);
        bool check2 = BrInput.Player.GetButton(ActionId_Back);
        _state_waitingForButtonDebounce = check1 || check2;

    }

    void ExitMatch()
    {

        // Any exception while reporting is swallowed, so the airspace is still exited afterward.
        try
        {
            MatchManager m = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
            var summary = m.SummarizeStats();

            // The analytics call uses the match manager's summary plus live airspace counts. The
            // friendly count adds player aircraft, and the drone flag is true if any plane flies
            // as a drone.
            AnalyticsManager.Event_MatchEnd(
                    false,
                    summary.achievedPoints,
                    SimulationMaster.CurrentTurnInfo.TurnIndex,

                    summary.enemyAircraftDeaths,
                    summary.enemyDamagedButSurvivedCount,
                    summary.enemyEscapedCount,
                    summary.enemyPilotDeaths,
                    summary.enemyPilotsBailed,

                    summary.playerAircraftDeaths,
                    summary.playerDamagedButSurvivedCount,
                    summary.playerEscapedCount,
                    summary.playerPilotDeaths,
                    summary.playerPilotsBailed,

                    Airspace.EnemyAircraft().Count,

                    Airspace.FriendlyAircraft().Count + Airspace.PlayerAircraft().Count,
                    summary.playerKills,
                    MatchDetailsPanel.StartCountFromSummary(summary),

                    Airspace.AllPlanes().Where(plane => plane._botOverride_FlyAsDrone).Count() > 0,
                    false,
                    true
                    );
        }
        catch
        {

        }                                                                                                              //Triggers the UI menu to display the setup packages
        ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(true);
    }

    #endregion

    // Handles button presses
    #region Buttons

    public void HandleReviewButtonClick()
    {
        HideOverlay();
    }

    public void HandleAdvanceButtonClick()
    {
        ShowMatchExitScreen();
    }

    public void HandleExitMatchButton()
    {
        ExitMatch();
    }

    public void HandleReturnToStatsButton()
    {
        HideMatchExitScreen();
        ShowOverlay();
    }

    #endregion

    /// <summary>
    /// The exit screen and the buttons parent swap visibility, so only one of them is shown at a
    /// time.
    /// </summary>
    public void ShowMatchExitScreen()
    {
        _state_matchExitScreenEnabled = true;
        _ref_matchExitContainter.SetActive(true);
        buttonsParentGob.SetActive(false);
    }

    public void HideMatchExitScreen()
    {
        _state_matchExitScreenEnabled = false;
        _ref_matchExitContainter.SetActive(false);
        buttonsParentGob.SetActive(true);
    }

    public void ToggleMatchExitScreen()
    {
        if(_state_matchExitScreenEnabled)
        {
            HideMatchExitScreen();
        }
        else
        {
            ShowMatchExitScreen();
        }
    }

    #region Match Complete Icon

    public void RunMatchCompleteText(float animTime)
    {
        // The text slides from x -300 to 300 while fading to transparent, and the two images slide
        // out to x -1920 and 1920. Each tween's completion restores its starting value so the
        // graphic can run again.
        _matchCompleteParent.SetActive(true);

        // Captured before the text is moved so the completion can put it back.
        Vector2 startPosition = _matchCompleteText.rectTransform.anchoredPosition;

        _matchCompleteText.rectTransform.anchoredPosition = new Vector2(-300, startPosition.y);
        // The slide ends 0.01 seconds before the other tweens, so the parent is already inactive
        // when their completions reset the colour and positions.
        DOTweenModuleUI.DOAnchorPos(_matchCompleteText.rectTransform, new Vector2(300, startPosition.y), animTime-0.01f, false).OnComplete(() =>
        {
            _matchCompleteParent.SetActive(false);

            _matchCompleteText.rectTransform.anchoredPosition = startPosition;
        });
        _matchCompleteText.DOColor(new Color(0, 0, 0, 0), animTime).OnComplete(() =>
        {
            _matchCompleteText.color = Color.white;
        });

        Vector2 leftStartPoint = _leftImage.rectTransform.anchoredPosition;
        DOTweenModuleUI.DOAnchorPos(_leftImage.rectTransform, new Vector2(-1920, leftStartPoint.y), animTime, false).OnComplete(() =>
        {
            _leftImage.rectTransform.anchoredPosition = leftStartPoint;
        });

        Vector2 rightStartPoint = _rightImage.rectTransform.anchoredPosition;
        DOTweenModuleUI.DOAnchorPos(_rightImage.rectTransform, new Vector2(1920, rightStartPoint.y), animTime, false).OnComplete(() =>
        {
            _rightImage.rectTransform.anchoredPosition = rightStartPoint;
        });
    }

    private void FinishTweens()
    {
        

    }


    #endregion

}
}
