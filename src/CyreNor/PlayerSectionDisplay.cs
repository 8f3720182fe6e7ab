/*
 * Shows a summary card for each of the player's aircraft, with a label spanning each squadron's
 * cards, and brings the panel in and out as the match moves between phases. GameReadyToStart
 * rebuilds everything, and unloading the gameplay manager destroys it. Show and Hide animate only
 * when IsEnabled actually changes. UpdateRenderers sets the container's visibility from IsEnabled,
 * the base hiding state and the game over override. A turn submission flag keeps the panel up when
 * tactical view is left mid-submission.
 */
using CyreNor.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace CyreNor
{
    public class PlayerSectionDisplay : UIBaseObject
    {
        public bool IsEnabled { get => _isEnabled; set => _isEnabled = value; }
        private bool _isEnabled = true;

        [SerializeField] private Transform _masterContainer;
        private bool _isOnTurnSubmission;
        /// <summary>
        /// While true, the panel stays visible even when the base state asks it to hide.
        /// </summary>
        private bool _state_showingForGameOver;

        [SerializeField] private RectTransform _playerSectionEntriesContainer;
        [SerializeField] private MatchSummaryPlayerSectionEntry _playerSectionEntryPrefab;
        [SerializeField] private RectTransform _playerSectionNamesContainer;
        [SerializeField] private RectTransform _playerSectionNamePrefab;

        private List<MatchSummaryPlayerSectionEntry> _createdEntries = new List<MatchSummaryPlayerSectionEntry>();
        private List<RectTransform> _createdSectionNameEntries = new List<RectTransform>();
        /// <summary>
        /// Number of cards per squadron ID, used to size and decorate each label.
        /// </summary>
        private Dictionary<string, int> _entriesPerSection = new();

        /// <summary>
        /// Set once the pre-match panel is dismissed by the button press. Until then, the press can
        /// hide it, and PlanningPhaseStarted leaves it up.
        /// </summary>
        private bool _preMatchDisplayed;

        /// <summary>
        /// The panel is hidden when the base state hides and no game over display is active.
        /// Otherwise visibility follows IsEnabled, and every card refreshes its data even when
        /// IsEnabled is false.
        /// </summary>
        public override void UpdateRenderers()
        {
            if (_state_Hiding && !_state_showingForGameOver)
            {
                _masterContainer.gameObject.SetActive(false);
            }
            else
            {
                _masterContainer.gameObject.SetActive(IsEnabled);
                for (int i = 0; i < _createdEntries.Count; i++)
                {
                    _createdEntries[i].RefreshDisplayData();
                }
            }
        }

        public void Awake()
        {
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, () =>
            {
                if (_preMatchDisplayed)
                {
                    Hide();
                }
            });

            EventAggregator.Listen(this, EventDef.GameReadyToStart, Initialise);
            EventAggregator.Listen(this, EventDef.TacticalViewEntered, ShowOnTacViewEntered);
            EventAggregator.Listen(this, EventDef.TacticalViewExited, CheckHideAfterExitTacView);
            EventAggregator.Listen(this, EventDef.TurnSubmissionEntered, ShowOnTurnSubmission);
            EventAggregator.Listen(this, EventDef.TurnSubmissionCancelled, CheckHideAfterCancelTurnSubmission);

            // Paired with the removal in OnDestroy, so a destroyed panel is not called when the
            // manager unloads.
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded += ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }
        public void OnDestroy()
        {
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded -= ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }

        private void ScrambleEngineManager_OnActiveGameplayManagerUnloaded()
        {
            ClearMatchSummary();
        }

        /// <summary>
        /// Resets the dismissal flag so the button press can hide the new panel, then replaces all
        /// cards and labels.
        /// </summary>
        private void Initialise()
        {
            _preMatchDisplayed = false;
            ClearMatchSummary();
            CreateEntries();
        }
        private void ClearMatchSummary()
        {
            for(int i = 0; i < _createdEntries.Count; i++)
            {
                Destroy(_createdEntries[i].gameObject);
            }
            _createdEntries.Clear();

            for(int i = 0; i < _createdSectionNameEntries.Count; i++)
            {
                Destroy(_createdSectionNameEntries[i].gameObject);
            }
            _createdSectionNameEntries.Clear();

            _entriesPerSection.Clear();
        }
        /// <summary>
        /// Creates one card per player aircraft, in list order, while counting cards per squadron
        /// ID. The labels are built afterwards, then the panel is shown.
        /// </summary>
        private void CreateEntries()
        {
            List<Aircraft> playerAircraft = Airspace.PlayerAircraft();

            for (int i = 0; i < playerAircraft.Count; i++)
            {
                MatchSummaryPlayerSectionEntry newEntry = Instantiate(_playerSectionEntryPrefab, _playerSectionEntriesContainer);
                _createdEntries.Add(newEntry);

                var airframeData = playerAircraft[i];

                if(_entriesPerSection.ContainsKey(playerAircraft[i].info.section._SquadronID))
                {
                    _entriesPerSection[playerAircraft[i].info.section._SquadronID]++;
                }
                else
                {
                    _entriesPerSection.Add(playerAircraft[i].info.section._SquadronID, 1);
                }

                newEntry.Initialise(airframeData, false);
            }


            // Each label is 175 tall per card in its squadron, so a squadron with 3 cards gets a
            // label 525 tall.
            float spacing = 175;
            foreach (var kvp in _entriesPerSection)
            {
                RectTransform rect = Instantiate(_playerSectionNamePrefab, _playerSectionNamesContainer);
                _createdSectionNameEntries.Add(rect);

                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spacing * kvp.Value);
                rect.GetComponentInChildren<TextMeshProUGUI>().text = kvp.Key;

                // Set the squadron overlay
                Image line = null;
                // Two cards enable the label's child at index 1, and three cards enable the child
                // at index 2. More than three enables the label's own Image. A single-card
                // squadron gets no line and no colour.
                if (kvp.Value == 2)
                {
                    line = rect.GetChild(1).GetComponent<Image>();
                    line.gameObject.SetActive(true);
                }
                else if (kvp.Value == 3)
                {
                    line = rect.GetChild(2).GetComponent<Image>();
                    line.gameObject.SetActive(true);
                }
                else if (kvp.Value > 3)
                {
                    line = rect.GetComponent<Image>();
                    line.enabled = true;
                }

                if(line != null)
                {
                    Color color = GetColorFromSectionName(kvp.Key);
                    line.color = color;
                }
            }

            // Animate it in
            Show();
        }

        /// <summary>
        /// The squadron ID is tried as an HTML colour string such as "#FF8800" or "red". Any ID
        /// that does not parse gets the friendly palette's projection line colour.
        /// </summary>
        private Color GetColorFromSectionName(string key)
        {
            if (ColorUtility.TryParseHtmlString(key, out Color col))
            {
                return col;
            }

            // Fallback to Allied colours
            return PaletteManagerSO.Instance.PaletteFriendly._planningTrailColors.ProjectionLineColor;
        }

        private void Update()
        {
            // This applies only before dismissal. The first press of this input button hides the
            // panel and marks it dismissed, so later presses do nothing until Initialise runs
            // again.
            if(!_preMatchDisplayed && BrInput.Player.GetButtonDown(123))
            {
                _preMatchDisplayed = true;
                Hide();
            }
        }

        public void Show()
        {
            if (!IsEnabled)
            {
                IsEnabled = true;
                AnimateIn();
            }
        }

        public void Hide()
        {
            if (IsEnabled)
            {
                IsEnabled = false;
                AnimateOut();
            }
        }

        /// <summary>
        /// Cancelling a submission hides the panel unless the camera is still in tactical mode,
        /// where tactical view keeps it shown. The flag clears either way.
        /// </summary>
        public void CheckHideAfterCancelTurnSubmission()
        {
            if (ScrambleEngineManager.ScrambleCam_Game.ControlMode != ControlMode.Tactical)
            {
                Hide();
            }

            _isOnTurnSubmission = false;
        }

        /// <summary>
        /// While a turn submission is open, leaving tactical view keeps the panel up.
        /// </summary>
        private void CheckHideAfterExitTacView()
        {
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

        /// <summary>
        /// The override is set before Show, so UpdateRenderers keeps the container active even
        /// while the base state is hiding.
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
        /// Cards animate in with delays rising by 0.25, so three cards start at 0, 0.25 and 0.5,
        /// and the labels then fade in over 0.15 after a delay of 0.75. The loop stops at the
        /// smaller of the container's child count and the card count. Running tweens on the labels'
        /// CanvasGroup are killed first so they do not compete.
        /// </summary>
        public void AnimateIn()
        {
            float duration = 0.5f;
            float delay = 0;
            float delayIncrement = 0.25f;

            for (int i = 0; i < _playerSectionEntriesContainer.childCount && i < _createdEntries.Count; i++)
            {
                _createdEntries[i].AnimateIn(duration, delay);
                delay += delayIncrement;
            }

            CanvasGroup canvasGroup = _playerSectionNamesContainer.GetComponent<CanvasGroup>();
            DOTween.Kill(canvasGroup);
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, 0.15f).SetDelay(delay);
        }

        /// <summary>
        /// The labels drop to transparent at once, and the cards leave with delays rising by 0.15,
        /// so three cards start at 0, 0.15 and 0.3.
        /// </summary>
        public void AnimateOut()
        {
            float duration = 0.5f;
            float delay = 0;
            float delayIncrement = 0.15f;

            CanvasGroup canvasGroup = _playerSectionNamesContainer.GetComponent<CanvasGroup>();
            DOTween.Kill(canvasGroup);
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(0, 0.1f).SetDelay(delay);

            for (int i = 0; i < _playerSectionEntriesContainer.childCount && i < _createdEntries.Count; i++)
            {
                _createdEntries[i].AnimateOut(duration, delay);
                delay += delayIncrement;
            }
        }

        /// <summary>
        /// Marks change only when a player aircraft is selected: its card is marked and every other
        /// card unmarked. Selecting anything else leaves the marks as they were.
        /// </summary>
        public override void HandleSelectedObjectChanged()
        {
            base.HandleSelectedObjectChanged();

            // Show which plane is selected
            MonoBehaviour selectedObject = SelectionTargettingController.GetSelectedObject();
            if (selectedObject != null && selectedObject is Aircraft && Airspace.PlayerAircraft().Contains(selectedObject as Aircraft))
            {
                for(int i = 0; i < _createdEntries.Count; i++)
                {
                    if(_createdEntries[i].AircraftOnDisplay == selectedObject as Aircraft)
                    {
                        _createdEntries[i].Select();
                    }
                    else
                    {
                        _createdEntries[i].Deselect();
                    }
                }
            }
        }
    }
}
