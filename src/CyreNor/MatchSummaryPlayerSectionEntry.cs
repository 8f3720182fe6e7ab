/*
 * Shows one pilot's slot on the match summary: portrait, name, ammo and stamina pips,
 * consciousness fill, kill icons, pilot state and trait icons. `Initialise` binds the aircraft and
 * builds fixed numbers of ammo, stamina and trait widgets, so it must run once before
 * `UpdateDisplay`, which only recolours and toggles those widgets (kill icons excepted, which it
 * rebuilds). `UpdateDisplay` reads everything from the aircraft's sim states, and `OnEnable`
 * repeats it. `AnimateIn` and `AnimateOut` slide the root container with DOTween relative to the
 * position stored during `Initialise`, and `Select`/`Deselect` toggle the selection marker.
 */
using DG.Tweening;
using Shapes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// This class is the playerslot script, it is a representation of a player on the screen
    /// </summary>
    public class MatchSummaryPlayerSectionEntry : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _rootContainer;

        [SerializeField]
        private AircraftInfoPanel _aircraftDiagram;

        [SerializeField]
        private Image _pilotImage;

        [SerializeField]
        private Color _pilotColorAlive = Color.white;

        [SerializeField]
        private Color _pilotColorDead = Color.grey;

        [SerializeField]
        private TMPro.TextMeshProUGUI _pilotName;

        [SerializeField]
        private TMPro.TextMeshProUGUI _pilotStatus;

        [SerializeField]
        private Image _pilotStateImage;

        [SerializeField]
        private Transform _pilotKillsIconsContainer;

        [SerializeField]
        private Transform _pilotKillsIconPrefab;

        [SerializeField]
        private Transform _ammoIconsContainer;

        [SerializeField]
        private Image _ammoIconPrefab;

        [SerializeField]
        private Transform _staminaIconsContainer;

        [SerializeField]
        private Image _staminaIconPrefab;

        [SerializeField]
        private Sprite _pilotDeadStateSprite;

        [SerializeField]
        private Sprite _pilotEscapedStateSprite;

        [SerializeField]
        private Sprite _pilotBailedStateSprite;

        [SerializeField]
        private Disc _consciousnessDisc;

        [SerializeField]
        private Image _consciousnessImage;

        [SerializeField]
        private GameObject _blackoutOverlay;

        /// <summary>
        /// Number of ammo pips made in `Initialise`. A pip is lit when its index is below the ammo
        /// fraction times this count.
        /// </summary>
        [SerializeField]
        private int _ammoImageAmount;

        /// <summary>
        /// Number of stamina pips, lit the same way using the stamina value.
        /// </summary>
        [SerializeField]
        private int _staminaImageAmount;

        /// <summary>
        /// Lower clamp bound applied to `BloodInHead` before it becomes the consciousness fill
        /// amount.
        /// </summary>
        [SerializeField]
        private float _param_emptyConsciousnessFill;

        /// <summary>
        /// Upper clamp bound, so a full-consciousness value shows at most this fill.
        /// </summary>
        [SerializeField]
        private float _param_fullConsciousnessFill = 0.75f;

        public Aircraft AircraftOnDisplay
        {
            get { return _aircraftOnDisplay; }
        }

        private Aircraft _aircraftOnDisplay;

        private List<Image> _ammoImages = new List<Image>();

        private List<Image> _staminaImages = new List<Image>();

        private List<Transform> _killIcons = new List<Transform>();


        /// <summary>
        /// Resting anchored position, read in `Initialise`. `AnimateIn` ends here, and `AnimateOut`
        /// leaves from here.
        /// </summary>
        private Vector2 _showingPosition;

        /// <summary>
        /// Used as the x component of the off-screen point that the slide animations start from or
        /// end at.
        /// </summary>
        [SerializeField]
        private int ANIMATION_OFFSET = -800;
        [SerializeField]
        private float ANIMATION_SELECTION_TIME = 0.15f;

        [SerializeField]
        private Vector2 _selectedOffset = Vector2.right * 150;

        [SerializeField]
        private GameObject _firingLineTop;
        [SerializeField]
        private GameObject _firingLineBottom;

        [SerializeField]
        private GameObject _controlsNotEnteredText;

        [SerializeField]
        private GameObject _selectedIconContainer;

        [SerializeField]
        private TraitTriggerDisplay _traitTriggerDisplayPrefab;

        [SerializeField]
        private Transform _traitTriggerDisplayContainer;

        /// <summary>
        /// One trait widget per trait definition in the library, keyed by definition.
        /// `Dictionary.Add` throws if two library traits share a definition.
        /// </summary>
        private Dictionary<PilotTraitDefinition,TraitTriggerDisplay> _aircraftTraitDisplays = new Dictionary<PilotTraitDefinition, TraitTriggerDisplay>();

        [SerializeField]
        private Color _param_activePositiveColor;
        [SerializeField]
        private Color _param_activeNegativeColor;
        [SerializeField]
        private Color _param_activeNeutralColor;
        [SerializeField]
        private Color _param_disabledColor;


        public void Initialise(Aircraft aircraft, bool update = true)
        {
            // The bound aircraft is what `UpdateDisplay` and the trait widgets read. Every later
            // method does nothing while it is null.
            _aircraftOnDisplay = aircraft;
            _aircraftDiagram.SetDisplayAircraft(aircraft);
            _aircraftDiagram.SetDisplaySimStates_Override(true);

            PilotData pd = _aircraftOnDisplay._pilot;

            // Display name
            _pilotName.text = pd.Name ?? "";

            // The portrait is chosen by the pilot's nationality and image ID. A missing portrait
            // is logged, but the null sprite is still assigned.
            Sprite portrait = PrefabLibrary.GetPilotPortrait(_aircraftOnDisplay._pilot.Nationality, _aircraftOnDisplay._pilot.ImageID);
            if (portrait == null)
            {
                Debug.LogError($"Pilot Portrait: {_aircraftOnDisplay._pilot.ImageID} returned NULL");
            }
            _pilotImage.sprite = portrait;

            // Dead/alive colour
            if (!aircraft.IsAlive_SimStates)
            {
                _pilotImage.color = _pilotColorDead;
            }
            else
            {
                _pilotImage.color = _pilotColorAlive;
            }

            UpdatePilotStatus();

            // Pips start lit (red ammo, yellow stamina). `UpdateDisplay` then switches them
            // between their lit and unlit colours.
            for (int i = 0; i < _ammoImageAmount; i++)
            {
                Image newAmmoImg = Instantiate(_ammoIconPrefab, _ammoIconsContainer);
                _ammoImages.Add(newAmmoImg);
                newAmmoImg.color = Color.red;
            }

            for (int i = 0; i < _staminaImageAmount; i++)
            {
                Image newStaminaImg = Instantiate(_staminaIconPrefab, _staminaIconsContainer);
                _staminaImages.Add(newStaminaImg);
                newStaminaImg.color = Color.yellow;
            }

            // With `update` false, the pips keep their starting colours until a later
            // `UpdateDisplay`, for example from `OnEnable`.
            if (update)
            {
                UpdateDisplay();
            }

            // Get starting position
            _showingPosition = _rootContainer.anchoredPosition;

            // The status label shows the raw `InPlayMode` name after "Status:".
            _pilotStatus.text = "Status:" + aircraft._simStates.GetPilotInPlay.ToString();


            // Trait widgets start hidden. `RenderSingleTraitDisplay` shows only the ones whose
            // trait the pilot actually has.
            foreach(PilotTrait currentPilotTrait in PilotTraitLibrary.GetAllPilotTraits())
            {
                TraitTriggerDisplay newDisplay = Instantiate(_traitTriggerDisplayPrefab, _traitTriggerDisplayContainer);
                _aircraftTraitDisplays.Add(currentPilotTrait.LoadedDefinition, newDisplay);
                newDisplay.Initialise(currentPilotTrait.LoadedDefinition);
                newDisplay.gameObject.SetActive(false);
            }
        }

        private void UpdatePilotStatus()
        {
            if(_aircraftOnDisplay != null)
            {
                InPlayMode inPlayMode = _aircraftOnDisplay._simStates.GetPilotInPlay;

                // A bailed pilot whose bailed-pilot simulation state is dead is shown with the
                // dead sprite instead of the bailed one.
                if (inPlayMode == InPlayMode.Bailed && BailedPilotMaster.GetPilotForAircraftID(_aircraftOnDisplay.info.AirspaceID).SimulationState.IsDead)
                { inPlayMode = InPlayMode.Destroyed; }


                switch (inPlayMode)
                {
                    // A pilot still in play shows no state icon. Any mode not listed leaves the
                    // icon as it was.
                    case InPlayMode.InPlay:
                        _pilotStateImage.gameObject.SetActive(false);
                        break;
                    case InPlayMode.Escaped:
                        _pilotStateImage.gameObject.SetActive(true);
                        _pilotStateImage.sprite = _pilotEscapedStateSprite;
                        break;
                    case InPlayMode.Destroyed:
                        _pilotStateImage.gameObject.SetActive(true);
                        _pilotStateImage.sprite = _pilotDeadStateSprite;
                        break;
                    case InPlayMode.Bailed:
                        _pilotStateImage.gameObject.SetActive(true);
                        _pilotStateImage.sprite = _pilotBailedStateSprite;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Regenerates the UI display
        /// </summary>
        public void UpdateDisplay()
        {
            if (_aircraftOnDisplay != null)
            {
                float stamina = _aircraftOnDisplay._simStates.PilotStates.Stamina;

                // Example: with bounds 0 and 0.75, a `BloodInHead` of 0.9 gives a fill of 0.75 and
                // a value of -0.2 gives 0.
                float consciousness = Mathf.Clamp(_aircraftOnDisplay._simStates.PilotStates.BloodInHead, _param_emptyConsciousnessFill, _param_fullConsciousnessFill);

                // Ammo is measured against the first weapon's clip size. The float casts keep the
                // division fractional. Example: 30 left of 60 gives 0.5, and with 10 pips indices
                // 0–4 are red and 5–9 black.
                float ammoFill = (float)_aircraftOnDisplay.AmmoRemaining() / (float)_aircraftOnDisplay.Weapons[0].Definition.ClipSize;
                for (int i = 0; i < _ammoImageAmount; i++)
                {
                    if (i < (ammoFill * _ammoImageAmount))
                    {
                        _ammoImages[i].color = Color.red;
                    }
                    else
                    {
                        _ammoImages[i].color = Color.black;
                    }
                }

                for (int i = 0; i < _staminaImageAmount; i++)
                {
                    // Stamina is compared as a fraction. Example: 0.35 with 10 pips gives 3.5, so
                    // indices 0–3 are white and the rest grey.
                    if (i < (stamina * _staminaImageAmount))
                    {
                        _staminaImages[i].color = Color.white;
                    }
                    else
                    {
                        _staminaImages[i].color = Color.grey;
                    }
                }

                _consciousnessImage.fillAmount = consciousness;

                AircraftGameplayStates simStates = _aircraftOnDisplay._simStates;
                if (simStates.PilotStates.IsPassedOut)
                {
                    _blackoutOverlay.SetActive(true);
                }
                else
                {
                    _blackoutOverlay.SetActive(false);
                }

                // The "controls not entered" text appears only when this turn's inputs equal the
                // previous turn's and the pilot is conscious.
                if (_aircraftOnDisplay.ControlInputsMatchPreviousTurn
                    && !simStates.PilotStates.IsPassedOut)
                {
                    _controlsNotEnteredText.SetActive(true);
                }
                else
                {
                    _controlsNotEnteredText.SetActive(false);
                }

                // Kill icons, pilot state and traits are refreshed last and do not depend on the
                // values above.
                DisplayKills();

                UpdatePilotStatus();

                UpdateTraitsDisplay();
            }
        }

        private void UpdateTraitsDisplay()
        {
            if(_aircraftOnDisplay != null)
            {
                foreach (KeyValuePair<PilotTraitDefinition, TraitTriggerDisplay> kvp in _aircraftTraitDisplays)
                {
                    RenderSingleTraitDisplay(kvp,_aircraftOnDisplay);
                }
            }
        }

        /// <summary>
        /// Scans the pilot's traits for one with the same `TraitID`. If several match, the last
        /// evaluation wins. A trait the pilot lacks hides both the widget and its image.
        /// </summary>
        private void RenderSingleTraitDisplay(KeyValuePair<PilotTraitDefinition, TraitTriggerDisplay> kvp,Aircraft planeToAssess)
        {
            if(planeToAssess != null)
            {
                PilotTraitDefinition assessmentTrait = kvp.Key;
                TraitTriggerDisplay assessmentDisplay = kvp.Value;
                Image assessmentImage = assessmentDisplay.MyImage;

                bool currentState = false;


                bool traitWasFound = false;
                foreach (PilotTrait trait in planeToAssess._pilot.Traits)
                {
                    if (trait.LoadedDefinition.TraitID == assessmentTrait.TraitID)
                    {
                        traitWasFound = true;
                        currentState = trait.EvaluateAgainstAircraft_SimStates(_aircraftOnDisplay);
                    }
                }

                assessmentDisplay.gameObject.SetActive(traitWasFound);
                assessmentImage.gameObject.SetActive(traitWasFound);

                if (traitWasFound)
                {
                    if (currentState)
                    {
                        // An active trait is coloured by its icon type: Circle positive, Diamond
                        // negative, Triangle neutral. Other types keep their previous colour. An
                        // inactive trait gets the disabled colour.
                        switch (assessmentTrait.SimpleIconType)
                        {
                            case PilotTrait_SimpleIconType.Circle:
                                assessmentImage.color = _param_activePositiveColor;
                                break;
                            case PilotTrait_SimpleIconType.Diamond:
                                assessmentImage.color = _param_activeNegativeColor;
                                break;
                            case PilotTrait_SimpleIconType.Triangle:
                                assessmentImage.color = _param_activeNeutralColor;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        assessmentImage.color = _param_disabledColor;

                    }
                }

            }
        }

        public void AnimateIn(float time, float delay)
        {
            // Stops any running tween on the container so a new slide does not compete with an
            // unfinished one.
            _rootContainer.DOKill();

            // The selection marker is shown only when the camera is in Aircraft mode, the selected
            // object is this slot's aircraft and the airspace is live.
            if (ScrambleEngineManager.ScrambleCam_Game.ControlMode == ControlMode.Aircraft &&
                SelectionTargettingController.GetSelectedObject() != null &&
                AircraftOnDisplay == (SelectionTargettingController.GetSelectedObject() as Aircraft)
                && Airspace.GetMode() == AirspaceMode.Live)
            {
                Select();
            }
            else
            {
                Deselect();
            }

            // The container jumps to the off-screen point at once, then tweens back to its resting
            // position after `delay`.
            _rootContainer.anchoredPosition = _showingPosition + new Vector2(ANIMATION_OFFSET,_showingPosition.y);

            _rootContainer.DOAnchorPos(_showingPosition, time).SetDelay(delay);
        }

        public void AnimateOut(float time, float delay)
        {
            _rootContainer.DOKill();

            // Slides from wherever the container currently is toward the off-screen point.
            _rootContainer.DOAnchorPos(_showingPosition + new Vector2(ANIMATION_OFFSET, _rootContainer.anchoredPosition.y), time).SetDelay(delay);
        }

        private void DisplayKills()
        {
            if (_aircraftOnDisplay != null)
            {
                //destroy all icons
                for (int i = 0; i < _killIcons.Count; i++)
                {
                    Transform k = _killIcons[i];
                    Destroy(k.gameObject);
                }

                _killIcons.Clear();

                // Icons are rebuilt from `KillsThisMatch` on every refresh, so the count never
                // drifts.
                int killCount=0;
                killCount = _aircraftOnDisplay._simStates.PilotStates.KillsThisMatch;

                for (int i = 0; i < killCount; i++)
                {
                    Transform newElement = GameObject.Instantiate(_pilotKillsIconPrefab, _pilotKillsIconsContainer);
                    // Each icon shows the opposing force: an RAF aircraft gets the Luftwaffe icon,
                    // and any other aircraft gets the RAF icon.
                    newElement.GetComponent<Image>().sprite = AircraftOnDisplay.info.airForce == AirForceType.RoyalAirForce ? PrefabLibrary.Instance().LibraryData.LuftwaffeIcon : PrefabLibrary.Instance().LibraryData.RAFIcon;
                    _killIcons.Add(newElement);
                }
            }
        }

        public void RefreshDisplayData()
        {
            if (_aircraftOnDisplay != null)
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Refreshes every time the slot is enabled. Before `Initialise` the aircraft is null, so
        /// nothing happens.
        /// </summary>
        void OnEnable()
        {
            RefreshDisplayData();
        }

        public void Select()
        {
            _selectedIconContainer.SetActive(true);
        }

        public void Deselect()
        {
            _selectedIconContainer.SetActive(false);
        }
    }
}
