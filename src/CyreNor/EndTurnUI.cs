/*
 * Runs the end-turn confirmation screen. When the EndPhaseButtonTrigger event arrives, ShowUI
 * switches the airspace to Live, fades in the vignette, picks the rondel sprites, syncs one list
 * entry per enemy aircraft and staggers their slide-in. While the root is active, Update polls two
 * buttons: confirm hides the screen and asks the MatchManager to end the local player's phase, and
 * cancel hides it and returns the airspace to Preview. HideUI is shared by both paths and by match
 * unload. The entry dictionaries outlive each showing, so entries are reused and pruned rather
 * than rebuilt.
 */
using System.Collections.Generic;
using DG.Tweening;
using CyreNor.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class EndTurnUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject _uiRoot;

        [SerializeField]
        private CanvasGroup _vignetteGroup;

        [SerializeField]
        private CanvasGroup _topGroup;

        [SerializeField]
        private PlayerSectionDisplay _sectionDisplay;

        [SerializeField]
        private Sprite _rondelSpriteRAF;

        [SerializeField]
        private Sprite _rondelSpriteLuftwaffe;

        [SerializeField]
        private GameObject _friendlyListEntryPrefab;

        [SerializeField]
        private ScrollRect _friendlyScrollRect;

        [SerializeField]
        private GameObject _friendlyControllableDivider;

        [SerializeField]
        private Image _friendlyRondel;

        [SerializeField]
        private GameObject _enemyListEntryPrefab;

        [SerializeField]
        private ScrollRect _enemyScrollRect;

        [SerializeField]
        private Image _enemyRondel;

        [SerializeField]
        private TextMeshProUGUI _turnText;

        [SerializeField]
        private bool _createEnemyIcons;

        /// <summary>
        /// Scene-authored alphas, saved before Awake zeroes the groups so that ShowUI can fade back
        /// to them.
        /// </summary>
        private float _vignetteGroupAlpha;
        private float _topGroupAlpha;

        /// <summary>
        /// Keyed by aircraft so that repeated showings reuse entries; ShowUI prunes entries whose
        /// aircraft is gone.
        /// </summary>
        private Dictionary<Aircraft, EndTurnPlaneListEntry> _spawnedEnemyListEntries = new Dictionary<Aircraft, EndTurnPlaneListEntry>();
        private Dictionary<Aircraft, EndTurnPlaneListEntry> _spawnedFriendlyListEntries = new Dictionary<Aircraft, EndTurnPlaneListEntry>();

        /// <summary>
        /// The entry that is currently widened; HandleSelectedObjectChanged shrinks it before it
        /// widens another.
        /// </summary>
        private EndTurnPlaneListEntry _lastSelected;

        /// <summary>
        /// DELAY_PER is the total stagger, divided among all entries: with 4 entries each starts
        /// 0.01925 s after the previous one, from 0.077 s to about 0.135 s.
        /// </summary>
        private const float INITIAL_DELAY_TIME = 0.077f;
        private const float DELAY_PER = 0.077f;

        private const float GENERAL_TWEEN_TIME = 0.13f;

        private void Awake()
        {
            _topGroupAlpha = _topGroup.alpha;
            _topGroup.alpha = 0.0f;

            _vignetteGroupAlpha = _vignetteGroup.alpha;
            _vignetteGroup.alpha = 0.0f;
        }

        private void Start()
        {
            EventAggregator.Listen(this, EventDef.EndPhaseButtonTrigger, ShowUI);
            // Static event, so it is removed in OnDestroy to avoid calls into a destroyed
            // component.
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded += EnsureUIHiddenOnMatchExit;
        }

        private void OnDestroy()
        {
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded -= EnsureUIHiddenOnMatchExit;
        }

        private void EnsureUIHiddenOnMatchExit()
        {
            HideUI();
        }

        private void Update()
        {
            if (_uiRoot.activeInHierarchy)
            {
                // Cancel is tested first, so if both buttons fire in the same frame, cancel wins
                // and confirm is skipped.
                if (BrInput.Player.GetButtonUp(114))
                {
                    CancelEndTurn();
                }
                else
                {
                    if (BrInput.Player.GetButtonDown(113))
                    {
                        ConfirmEndTurn();
                    }
                }
            }
        }

        public void ShowUI()
        {
            // Stops repeated triggers from re-running the sync and the animations while the screen
            // is open.
            if (_uiRoot.activeInHierarchy) return;

            _uiRoot.gameObject.SetActive(true);
            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Live);

            _vignetteGroup.DOKill();
            // The vignette starts fading in after 2 × 0.13 = 0.26 s.
            _vignetteGroup.DOFade(_vignetteGroupAlpha, GENERAL_TWEEN_TIME).SetDelay(GENERAL_TWEEN_TIME * 2.0f);

            _topGroup.DOKill();
            _topGroup.alpha = 1.0f;

            var friendly = Airspace.PlayerAircraft();
            var enemy = Airspace.FriendlyAircraft();

            // The divider shows only when both aircraft lists are non-empty.
            _friendlyControllableDivider.SetActive(friendly.Count > 0 && enemy.Count > 0);
            AirForceType friendlyUIAirforce = PlayerModel.GetFriendlyAirforce();
            AirForceType enemyUIAirforce = PlayerModel.GetEnemyAirforce();

            // Any airforce other than Luftwaffe gets the RAF rondel.
            _friendlyRondel.sprite = friendlyUIAirforce == AirForceType.Luftwaffe ? _rondelSpriteLuftwaffe : _rondelSpriteRAF;
            _enemyRondel.sprite = enemyUIAirforce == AirForceType.Luftwaffe ? _rondelSpriteLuftwaffe : _rondelSpriteRAF;

            List<KeyValuePair<Aircraft, EndTurnPlaneListEntry>> toRemove = new List<KeyValuePair<Aircraft, EndTurnPlaneListEntry>>();

            {
                float currentDelay = INITIAL_DELAY_TIME;

                _sectionDisplay?.Show();

                // Spawn enemies
                if (_createEnemyIcons)
                {
                    var enemies = Airspace.EnemyAircraft();

                    toRemove = new List<KeyValuePair<Aircraft, EndTurnPlaneListEntry>>();

                    foreach (var kvp in _spawnedEnemyListEntries)
                    {
                        // Aircraft is a Unity object, so a destroyed aircraft compares equal to
                        // null here even though the key is still present.
                        if (kvp.Key == null)
                        {
                            // The key aircraft has been destroyed - destroy the associated UI element
                            if (kvp.Value != null)
                            {
                                toRemove.Add(kvp);
                            }
                        }
                        else if (!enemies.Contains(kvp.Key))
                        {
                            toRemove.Add(kvp);
                        }
                    }

                    // Removals are collected first because changing a Dictionary while enumerating
                    // it throws.
                    foreach (var kvp in toRemove)
                    {
                        if (kvp.Value != null && kvp.Value.gameObject != null)
                        {
                            Destroy(kvp.Value.gameObject);
                        }

                        _spawnedEnemyListEntries.Remove(kvp.Key);
                    }

                    foreach (var enemyAirc in enemies)
                    {
                        if (!_spawnedEnemyListEntries.ContainsKey(enemyAirc))
                        {
                            // The copy goes under the template's parent and is activated
                            // explicitly, so it shows even if the template object is inactive.
                            var obj = Instantiate(_enemyListEntryPrefab, _enemyListEntryPrefab.transform.parent);
                            obj.SetActive(true);

                            obj.GetComponentInChildren<AircraftInfoPanel_UGUI>().SetDisplayAircraft(enemyAirc);

                            // The stored value is whatever GetComponent returns on the copy's
                            // root.
                            _spawnedEnemyListEntries.Add(enemyAirc, obj.GetComponent<EndTurnPlaneListEntry>());
                        }
                    }
                }

                currentDelay = INITIAL_DELAY_TIME;

                // Every kept entry replays its slide-in, not only the new ones; if
                // _createEnemyIcons is false, this loops over whatever entries already exist.
                foreach (var entry in _spawnedEnemyListEntries.Values)
                {
                    entry.AnimateIn(GENERAL_TWEEN_TIME, currentDelay);
                    currentDelay += DELAY_PER / _spawnedEnemyListEntries.Count;
                }
            }

            // TurnIndex counts from zero, so index 0 shows "TURN 1".
            _turnText.text = "TURN " + (SimulationMaster.CurrentTurnInfo.TurnIndex + 1);

            // Trigger the 'hide' of any other UI
            EventAggregator.Emit(EventDef.TurnSubmissionEntered);
        }

        public void ConfirmEndTurn()
        {
            HideUI();

            // Tell match manager to end the local player's phase
            (ScrambleEngineManager.ActiveGameplayManager as MatchManager).EndLocalPlayerPhase();
        }

        public void CancelEndTurn()
        {
            HideUI();
            // Only cancel resets the mode; on confirm the airspace stays in the Live mode that
            // ShowUI set.
            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Preview);
        }

        private void HideUI()
        {
            // Emitted on every hide, including confirm and match exit.
            EventAggregator.Emit(EventDef.TurnSubmissionCancelled);

            _vignetteGroup.DOKill();
            _vignetteGroup.DOFade(0.0f, GENERAL_TWEEN_TIME);

            _topGroup.DOKill();
            _topGroup.alpha = 0.0f;

            // Deactivating the root also stops Update from polling the confirm and cancel buttons.
            _uiRoot.gameObject.SetActive(false);

            float currentDelay = 0;

            // currentDelay stays 0, so all entries slide out together.
            foreach (var entry in _spawnedFriendlyListEntries.Values)
            {
                entry.AnimateOut(GENERAL_TWEEN_TIME, currentDelay);
            }

            currentDelay = 0;

            foreach (var entry in _spawnedEnemyListEntries.Values)
            {
                entry.AnimateOut(GENERAL_TWEEN_TIME, currentDelay);
            }
        }

        /// <summary>
        /// The friendly dictionary is checked first. If the new object has no entry, _lastSelected
        /// still points to the old entry, now shrunk.
        /// </summary>
        private void HandleSelectedObjectChanged(MonoBehaviour obj)
        {
            if (_lastSelected != null)
            {
                _lastSelected.Deselect();
            }

            if (obj is Aircraft)
            {
                Aircraft aircraft = obj as Aircraft;

                if (_spawnedFriendlyListEntries.ContainsKey(aircraft))
                {
                    _lastSelected = _spawnedFriendlyListEntries[aircraft];
                    _lastSelected.Select();
                }
                else if (_spawnedEnemyListEntries.ContainsKey(aircraft))
                {
                    _lastSelected = _spawnedEnemyListEntries[aircraft];
                    _lastSelected.Select();
                }
            }
        }
    }
}
