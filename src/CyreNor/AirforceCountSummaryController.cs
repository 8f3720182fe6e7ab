using System.Collections.Generic;
using CyreNor.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// Shows one icon per aircraft, split by side and by fighter or bomber, marking whether each
    /// pilot is still in play. It stays visible while in the tactical view or during turn
    /// submission, and can be forced visible for game over.
    /// </summary>
    public class AirforceCountSummaryController : UIBaseObject
    {
        [SerializeField] private GameObject _masterContainer;
        Dictionary<int, MatchProgressEntry> _RAFSummaryEntries = new Dictionary<int, MatchProgressEntry>();
        Dictionary<int, MatchProgressEntry> _LWSummaryEntries = new Dictionary<int, MatchProgressEntry>();
        [SerializeField] private MatchProgressEntry _matchProgressFighterIcon;
        [SerializeField] private MatchProgressEntry _matchProgressBomberIcon;
        [SerializeField] private Transform _rafFightersContainer;
        [SerializeField] private Transform _rafBombersContainer;
        [SerializeField] private Transform _lwFightersContainer;
        [SerializeField] private Transform _lwBombersContainer;
        bool _isOnTurnSubmission = false;
        bool _isEnabled;
        Vector2 _initialPosition;
        bool _state_showingForGameOver;
        int createdIcons;

        protected override void Start()
        {
            base.Start();

            _initialPosition = _masterContainer.GetComponent<RectTransform>().anchoredPosition;

            // Bind events
            EventAggregator.Listen(this, EventDef.GameReadyToStart, () =>
            {
                // Icons must exist before Show, because Show refreshes the status of every tracked
                // icon.
                Initialise();
                Show();
            });
            EventAggregator.Listen(this, EventDef.TacticalViewEntered, ShowOnTacViewEntered);
            EventAggregator.Listen(this, EventDef.TacticalViewExited, CheckHideAfterExitTacView);
            EventAggregator.Listen(this, EventDef.TurnSubmissionEntered, ShowOnTurnSubmission);
            EventAggregator.Listen(this, EventDef.TurnSubmissionCancelled, CheckHideAfterCancelTurnSubmission);
            // This is a static event, so it is unsubscribed in OnDestroy to keep a destroyed
            // controller from being called.
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded += ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }

        public void OnDestroy()
        {
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded -= ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }

        private void ScrambleEngineManager_OnActiveGameplayManagerUnloaded()
        {
            // Resets everything when the match unloads so the next match starts with no stale
            // icons and no game-over override.
            ClearAircraftIcons();
            Hide();
            _state_showingForGameOver = false;
        }

        /// <summary>
        /// Leaving turn submission only hides the summary if the tactical view is not also keeping
        /// it up.
        /// </summary>
        public void CheckHideAfterCancelTurnSubmission()
        {
            // Hide if not in the tac view.
            if (ScrambleEngineManager.ScrambleCam_Game.ControlMode != ControlMode.Tactical)
            {
                Hide();
            }
            _isOnTurnSubmission = false;
        }

        /// <summary>
        /// Turn submission keeps the summary visible even after the tactical view is left.
        /// </summary>
        private void CheckHideAfterExitTacView()
        {
            // Only hide if not on turn submission
            if (!_isOnTurnSubmission)
            {
                Hide();
            }
        }

        public void ShowOnTurnSubmission()
        {
            _isOnTurnSubmission = true;
            Show();
        }

        private void ShowOnTacViewEntered()
        {
            if (!_isOnTurnSubmission)
            {
                Show();
            }
        }

        void Initialise()
        {
            ClearAircraftIcons();
            CreateAndUpdateAircraftIcons();
        }

        /// <summary>
        /// Icon statuses are refreshed only on the hidden-to-shown change, not while the summary
        /// stays visible.
        /// </summary>
        public void Show()
        {
            if (!_isEnabled)
            {
                _isEnabled = true;
                UpdateIcons();
            }
        }

        /// <summary>
        /// Only clears the flag; the container is switched off in UpdateRenderers.
        /// </summary>
        public void Hide()
        {
            if (_isEnabled)
            {
                _isEnabled = false;
            }
        }

        /// <summary>
        /// The game-over flag makes UpdateRenderers show the container even while the base object
        /// is hiding.
        /// </summary>
        public void ShowForGameOver()
        {
            _state_showingForGameOver = true;
            Show();
            UpdateRenderers();
        }

        public void HideForGameOver()
        {
            _state_showingForGameOver = false;
            Hide();
            UpdateRenderers();
        }

        /// <summary>
        /// Entries are destroyed before the dictionaries are cleared, so no icon survives without a
        /// reference to it.
        /// </summary>
        void ClearAircraftIcons()
        {
            // Remove all aircraft icons and give away the references to them
            foreach (var item in _RAFSummaryEntries)
            {
                Destroy(item.Value.gameObject);
            }
            foreach (var item in _LWSummaryEntries)
            {
                Destroy(item.Value.gameObject);
            }
            _RAFSummaryEntries.Clear();
            _LWSummaryEntries.Clear();
        }

        /// <summary>
        /// Builds one icon per aircraft. Calling it twice without ClearAircraftIcons throws on Add,
        /// because AirspaceID keys would be duplicated.
        /// </summary>
        public void CreateAndUpdateAircraftIcons()
        {
            // Sort the planes within each section
            foreach (var section in Airspace.AllSections())
            {
                // Sorting first fixes the order the aircraft come back in, which is the order the
                // icons are laid out.
                section.SortPlanes();
            }

            // Grab my airforce to initialise instantiate.
            AirForceType myAirforce = Airspace.PlayerAircraft()[0].info.airForce;

            // Go through all aircraft
            foreach (Aircraft aircraft in Airspace.AllPlanes())
            {
                // Grab the relevant aircraft icon prefab
                MatchProgressEntry iconPrefab = _matchProgressFighterIcon;

                Transform container;

                // Side is decided by the player airforce, so "RAF" containers hold the player's
                // side whichever airforce that is.
                if (aircraft.info.airForce == PlayerModel.GetPlayerAirforce()) // RAF
                {
                    if (aircraft.IsBomber)
                    {
                        iconPrefab = _matchProgressBomberIcon;
                        container = _rafBombersContainer;
                    }
                    else
                    {
                        container = _rafFightersContainer;
                    }
                }
                else // LW
                {
                    if (aircraft.IsBomber)
                    {
                        iconPrefab = _matchProgressBomberIcon;
                        container = _lwBombersContainer;
                    }
                    else
                    {
                        container = _lwFightersContainer;
                    }
                }

                // Instantiate it
                MatchProgressEntry item = Instantiate(iconPrefab, container);
                createdIcons++;

                // Color the icon based on the selection target's color
                Color color;

                // Aircraft with no palette fall back to the friendly or enemy projection-line
                // colour, judged against the first player aircraft's airforce.
                if (aircraft.MyPalette == null)
                {
                    if (aircraft.info.airForce == myAirforce)
                    {
                        color = PaletteManagerSO.Instance.PaletteFriendly._planningTrailColors.ProjectionLineColor;
                    }
                    else 
                    {
                        color = PaletteManagerSO.Instance.PaletteEnemy._planningTrailColors.ProjectionLineColor;
                    }
                }
                else
                {
                    color = aircraft.MyPalette._playerBarColor.BarColor;
                }

                // Set the sprite according to the aircraft type
                Sprite spriteToUse = PrefabLibrary.GetAircraftSprite(aircraft.info.airframeType);
                item.BaseImage.sprite = spriteToUse;
                item.BaseImage.color = color;

                item.MyAircraft = aircraft;

                // Add the reference just to keep track of them
                if (aircraft.info.airForce == PlayerModel.GetPlayerAirforce()) // RAF
                {
                    _RAFSummaryEntries.Add(aircraft.info.AirspaceID, item);
                }
                else if (aircraft.info.airForce == PlayerModel.GetEnemyAirforce()) // LW
                {
                    _LWSummaryEntries.Add(aircraft.info.AirspaceID, item);
                }

                // Update it, then leave contnet size fitter to touch it up
                UpdateSingleAircraftIcon(item, aircraft);
            }
        }

        public void UpdateSingleAircraftIcon(MatchProgressEntry entry, Aircraft aircraftData)
        {
            // Default state is no border show
            entry.Deselect();

            // Update the status of pilot and aircraft alive or not
            entry.SetVisualStatus(aircraftData._simStates.GetPilotInPlay);
        }

        /// <summary>
        /// Re-reads each tracked aircraft by ID so each icon shows whether its pilot is still in
        /// play.
        /// </summary>
        void UpdateIcons()
        {
            foreach (KeyValuePair<int, MatchProgressEntry> entry in _RAFSummaryEntries)
            {
                entry.Value.SetVisualStatus(Airspace.GetPlaneByID(entry.Key)._simStates.GetPilotInPlay);
            }
            foreach (KeyValuePair<int, MatchProgressEntry> entry in _LWSummaryEntries)
            {
                entry.Value.SetVisualStatus(Airspace.GetPlaneByID(entry.Key)._simStates.GetPilotInPlay);
            }

            // If there are no bombers on either side, move the fighter icons and container up
            AdjustHeight();
        }

        /// <summary>
        /// With no bombers on either side, the container is shifted down by the unused height so
        /// the fighter rows sit where the bomber rows would be.
        /// </summary>
        void AdjustHeight()
        {
            if (_rafBombersContainer.childCount == 0 && _lwBombersContainer.childCount == 0)
            {
                // First get fighter icon width divided by container width to find out how many column we needed
                float containerWidth = _rafFightersContainer.GetComponent<RectTransform>().rect.width;
                GridLayoutGroup layoutGroup = _rafFightersContainer.GetComponent<GridLayoutGroup>();
                // Calculate how many column do we need per row
                int fightersPerRow = Mathf.FloorToInt(containerWidth / (layoutGroup.cellSize.x + layoutGroup.spacing.x));

                // Get how many row do we need given the amount of fighters on either side
                int rowsNeeded = Mathf.CeilToInt((float)Mathf.Max(_rafFightersContainer.childCount, _lwFightersContainer.childCount) / fightersPerRow);

                // To get the total rect height, we need to get the icon height, vertical spacing between cells, and the loading text height
                float cellTotalHeight = rowsNeeded * (layoutGroup.cellSize.y + layoutGroup.spacing.y);
                float loadingTextHeight = 75f;
                float loadingTextVerticalSpacing = -50f;

                // Calculate how far to move it given how far we need it, then accumulate the moves from the initial moves
                float moveUpBy = _masterContainer.GetComponent<RectTransform>().rect.height - (cellTotalHeight + loadingTextHeight + loadingTextVerticalSpacing * (rowsNeeded - 1));
                Vector2 moveAmount = Vector2.down * moveUpBy;
                _masterContainer.GetComponent<RectTransform>().anchoredPosition = _initialPosition + moveAmount;
            }
            else
            {
                _masterContainer.GetComponent<RectTransform>().anchoredPosition = _initialPosition;
            }    
        }

        /// <summary>
        /// The game-over flag overrides hiding; otherwise the container follows _isEnabled.
        /// </summary>
        public override void UpdateRenderers()
        {
            if (_state_Hiding && !_state_showingForGameOver)
            {
                _masterContainer.gameObject.SetActive(false);
            }
            else
            {
                _masterContainer.gameObject.SetActive(_isEnabled);
            }
        }
    }
}
