/*
 * Draws a pilot status HUD for one aircraft. It shows G markers for live, planned (ghost) and
 * blackout-limit G along a line, a stamina strip, and a consciousness fill with a rotating
 * pointer. Arrows count how far the reference G is from each limit, overlays mark blackout and
 * death, and icons show kills. UpdateRenderers picks the selected aircraft or its target from its
 * side and the enemy option, and caches that choice with a rendering flag. Update drives every
 * graphic from that aircraft's visible states only while both are set.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

namespace CyreNor
{
    public class PilotStatesPanel : UIBaseObject
    {
        [Header("References")]
        [SerializeField] GameObject _ref_masterDisableParent;
        [SerializeField] TextMeshProUGUI _ref_GValueLabel;
        [SerializeField] GameObject _ref_blackoutOverlay;
        [SerializeField] Image _ref_deadOverlay;

        [SerializeField] RectTransform _ref_staminaArrowsContainer;
        [SerializeField] Transform _ref_consciousnessArrowsRotator;

        [SerializeField] List<GameObject> _ref_consciousnessUpArrowList;
        [SerializeField] List<GameObject> _ref_consciousnessDownArrowList;    

        [SerializeField] List<GameObject> _ref_staminaArrowsList;

        [Header("Options")]
        [SerializeField] bool _opt_renderEnemy;
        [SerializeField] bool _opt_moveGText;
        [SerializeField] Color _param_ghostGLineColor;
        [SerializeField] Color _param_ghostGLineFlashColor;
        [SerializeField] float _param_startBlackoutAngle;
        [SerializeField] float _param_finalBlackoutAngle;
        [SerializeField] float _param_startConsciousArrowsAngle;

        [Header("Sprite Graphics")]
        [SerializeField] Image _ref_consciousnessImage_Fill;
        /// <summary>
        /// Sets the fill amount at zero blood in head; SetConsciousnessPercentage lerps from this
        /// value to _param_blackoutFillPct_Full.
        /// </summary>
        [SerializeField, Range(0,1)] float _param_blackoutFillPct_Empty;

        [SerializeField] Image _ref_Gforce_Bar;
        [SerializeField] Image _ref_Gforce_GhostLine;
        [SerializeField] Image _ref_Gforce_LimitLine;

        [SerializeField] Image _ref_Stamina_Bar;
        [SerializeField] List<Image> _ref_Stamina_FillList;

        [Header("Kill icons")]
        [SerializeField] Image _ref_Kills_IconPrefab;
        [SerializeField] Transform _ref_Kills_IconContainer;

        // state variables
        private bool _state_rendering = false;
        /// <summary>
        /// Written by UpdateRenderers and read by Update. It is not cleared when rendering stops,
        /// so Update also checks _state_rendering.
        /// </summary>
        private Aircraft _state_aircraftOnDisplay = null;

        private float _state_blackoutColorRatio = 0;
        private Sequence _sequence_consciosnessColor;

        private bool _state_ghostGAboveLimit;
        private Tween _tween_ghostGColor;

        /// <summary>
        /// Holds the kill icons created so far; they are reused and toggled rather than destroyed,
        /// so the list only grows.
        /// </summary>
        private List<Image> _ref_Kills_IconList = new List<Image>();

        [Header("Parameters")]
        [SerializeField] float _param_GlineLength = 180f;
        [SerializeField] float _param_GlineArrowDepth = 10f;
        /// <summary>
        /// This G value maps to the end of the G line, and anything higher clamps there.
        /// </summary>
        [SerializeField] float _param_GlineMaxMag = 9f;
        [SerializeField] float _param_ghostLineWidthRatio = 0.01f;
        [SerializeField] float _param_gTextPosOffset = 3;

        [SerializeField] float _param_StaminaLineLength = 160f;
        [SerializeField] float _param_staminaTiltPixels = 10f;
        [SerializeField] float _param_staminaRadius = 10f;
        
        [SerializeField] Color _param_baseConsciousnessColor = Color.white;
        [SerializeField] Color _param_finalConsciousnessColor = Color.black;
        [SerializeField] float _param_finalConsciousArrowsAngle = -235;
        [SerializeField] float _param_blackoutArrowsBinSize = 1f;
        [SerializeField] float _param_staminaArrowBinSize = 1f;
        [SerializeField, Range(0,1)] float _param_blackoutFillPct_Full = 0.75f;
        /// <summary>
        /// Sets how far the stamina arrows container moves per stamina segment shown; a negative
        /// value moves it left.
        /// </summary>
        [SerializeField] float _param_staminaArrowsMovementScalar = -13f;

        private void Awake()
        {
            _sequence_consciosnessColor = DOTween.Sequence();
        }

        public override void UpdateRenderers()
        {
            bool renderBox = true;
            if (_state_Hiding)
                renderBox = false;
            else
            {                
                if (_selectedAircraft == null)
                    renderBox = false;
                else
                {
                    AirForceType playerAirforce = ScrambleEngineManager.Get_MainPlayerAirforce();
                    AirForceType selectedAircraftAirforce = _selectedAircraft.info.airForce;
                    Aircraft aircraftOnDisplay = null;
                    // With _opt_renderEnemy false, a selection on the player's air force shows
                    // itself and any other selection shows its target; with the option true this
                    // is reversed.
                    if (selectedAircraftAirforce == playerAirforce)
                    {
                        if (_opt_renderEnemy)
                            aircraftOnDisplay = _selectedAircraft.MyTarget;
                        else
                            aircraftOnDisplay = _selectedAircraft;
                    }
                    else
                    {
                        if (_opt_renderEnemy)
                            aircraftOnDisplay = _selectedAircraft;
                        else
                            aircraftOnDisplay = _selectedAircraft.MyTarget;
                    }

                    _state_aircraftOnDisplay = aircraftOnDisplay;
                    // A null target hides the whole panel.
                    renderBox = _state_aircraftOnDisplay != null;
                }
            }
            _ref_masterDisableParent.SetActive(renderBox);
            _state_rendering = renderBox;
        }

        void Update()
        {
            if(_state_rendering && _state_aircraftOnDisplay != null)
            {
                AirspaceMode mode = Airspace.GetMode();
                Aircraft aircraft = _state_aircraftOnDisplay;
                AircraftGameplayStates states = aircraft._visibleStates;
                AircraftPhysicsStates aircraftGhostPhysicsStates = aircraft.GhostObject.VisiblePhysicsStates;


                // Only the vertical (y) component of felt G is displayed.
                float liveG = states.PhysicsStates.StateDerivatives.feltGs.y;
                SetGforceGraphic(liveG, _ref_Gforce_Bar.transform);

                float ghostG = aircraftGhostPhysicsStates.StateDerivatives.feltGs.y;
                SetGforceGraphic(ghostG, _ref_Gforce_GhostLine.transform);

                float limitG = states.PilotStates.BlackoutGFloor;
                SetGforceGraphic(limitG, _ref_Gforce_LimitLine.transform);

                // Stamina and blood in head are clamped to 0..1, so out-of-range state values just
                // saturate the graphics.
                float stamina = Mathf.Clamp(states.PilotStates.Stamina, 0f, 1f);
                SetStaminaList(stamina);

                float staminaLimitG = states.PilotStates.StaminaGFloor;

                float consciousnessPercentage = Mathf.Clamp(states.PilotStates.BloodInHead, 0f, 1f);
                // For example, a start angle of 0 and a final angle of -235 with blood at 0.4 give
                // a pointer rotation of -94 degrees.
                float consciousArrowPivotAngle = Mathf.Lerp(_param_startConsciousArrowsAngle,
                                                   _param_finalConsciousArrowsAngle,
                                                   consciousnessPercentage);
                _ref_consciousnessArrowsRotator.localRotation = Quaternion.Euler(0, 0, consciousArrowPivotAngle);

                float gHudReferenceG = liveG;
                bool ghostGAboveLimit = false;
                // While planning, arrows measure against the ghost G and the ghost line flashes when it
                // exceeds the blackout floor; elsewhere the line is hidden.
                if (mode == AirspaceMode.Preview)
                {
                    gHudReferenceG = ghostG;
                    ghostGAboveLimit = ghostG > limitG;
                    if (ghostGAboveLimit)
                        _ref_Gforce_GhostLine.color = _param_ghostGLineFlashColor;
                    else
                        _ref_Gforce_GhostLine.color = _param_ghostGLineColor;
                    _ref_Gforce_GhostLine.enabled = true;
                }
                else
                {
                    _ref_Gforce_GhostLine.enabled = false;
                }
                _state_ghostGAboveLimit = ghostGAboveLimit;

                // A positive distance means the reference G is still below the limit. With a limit
                // of 6, a reference of 3.5 and a bin of 1, the distance is 2.5, so up arrows 0, 1
                // and 2 show (2.5 > i) and no down arrows do.
                float blackoutGDistance = limitG - gHudReferenceG;
                float staminaGDistance = staminaLimitG - gHudReferenceG;

                float blackoutArrowDistance = blackoutGDistance / _param_blackoutArrowsBinSize;
                float staminaArrowDistance = staminaGDistance / _param_staminaArrowBinSize;

                // Up and down arrows are mutually exclusive. A reference of 8 against a limit of 6
                // gives -2, so down arrows 0 and 1 show (-2 < -i). A distance of exactly 0 shows
                // neither set.
                for (int i = 0; i < _ref_consciousnessUpArrowList.Count; i++)
                {
                    bool renderArrow = blackoutArrowDistance > i;
                    _ref_consciousnessUpArrowList[i].SetActive(renderArrow);
                }

                for (int i = 0; i < _ref_consciousnessDownArrowList.Count; i++)
                {
                    bool renderArrow = blackoutArrowDistance < -i ;
                    _ref_consciousnessDownArrowList[i].SetActive(renderArrow);
                }

                // Stamina arrows only point one way: they appear once the reference G passes the
                // stamina G floor, with one more for each bin beyond it.
                for (int i = 0; i < _ref_staminaArrowsList.Count; i++)
                {
                    bool renderArrow = staminaArrowDistance < -i;
                    _ref_staminaArrowsList[i].SetActive(renderArrow);
                }

                SetConsciousnessPercentage(consciousnessPercentage);

                if (states.PilotStates.IsPassedOut)
                {
                    _ref_blackoutOverlay.SetActive(true);
                      
                }
                else
                {
                    _ref_blackoutOverlay.SetActive(false);
                }

                if (states.PilotStates.Alive)
                {
                    _ref_deadOverlay.enabled = false;
                }
                else
                {
                    _ref_deadOverlay.enabled = true;
                }

                // Kill icons are redrawn every frame from _selectedAircraft (see SetKillIcons).
                SetKillIcons();

            }
        }

        void SetGforceGraphic(float Gvalue, Transform graphicTransform)
        {
            // Maps G onto the line: with a max of 9 and a length of 180, 4.5 G puts the marker at
            // x 90, negative G clamps to 0 and anything over 9 to 180. Only x changes, so y and z
            // set in the scene are kept.
            float magClamped = Mathf.Clamp(Gvalue / _param_GlineMaxMag, 0f,1f);
            float xPos = magClamped * _param_GlineLength;

            var vec3 = graphicTransform.localPosition;
            vec3.x = xPos;
            graphicTransform.localPosition = vec3;
        }

        void SetStaminaGraphic(float staminaRatio, Transform graphicTransform)
        {
            float xPos = staminaRatio * _param_StaminaLineLength;
            var vec3 = graphicTransform.localPosition;
            Vector3 newPos = new Vector3(xPos, vec3.y, vec3.z);
            graphicTransform.localPosition = newPos;
        }
        void SetStaminaList(float staminaRatio)
        {
            // Using a float count makes i/maxListCount real division. With 4 segments and stamina
            // 0.6, segments 0, 1 and 2 show (0, 0.25, 0.5 < 0.6), and the container ends at 2 ×
            // -13 = -26. At stamina 0 no segment shows and the container keeps its last position.
            float maxListCount = _ref_Stamina_FillList.Count;
            for (int i = 0; i < _ref_Stamina_FillList.Count; i++)
            {
                bool showList = staminaRatio > i/maxListCount;
                _ref_Stamina_FillList[i].enabled = showList;
                if (showList)
                {
                    float newXPos = _param_staminaArrowsMovementScalar * i;
                    _ref_staminaArrowsContainer.anchoredPosition = newXPos * Vector3.right;
                }
            }
        }

        void SetKillIcons()
        {
            // Kills are counted from _selectedAircraft's visible states. The icon is the other air
            // force's for RoyalAirForce and Luftwaffe; for any other air force the sprite stays
            // null.
            int playerKillCount = _selectedAircraft._visibleStates.PilotStates.KillsThisMatch;
            // Holds the number of surplus icons beyond the kill count, and only a positive value
            // needs hiding. For example, 5 icons and 3 kills give 2, so indexes 4 and 3 are
            // deactivated.
            int existingIcons = _ref_Kills_IconList.Count - playerKillCount;
            // Setup the sprites
            Sprite iconFormat = null;
            AirForceType _aircraftAirforceType = _selectedAircraft.info.airForce;
            switch(_aircraftAirforceType)
            {
                case AirForceType.RoyalAirForce:
                    iconFormat = PrefabLibrary.GetAirforceIcon(AirForceType.Luftwaffe);
                    break;
                case AirForceType.Luftwaffe:
                    iconFormat = PrefabLibrary.GetAirforceIcon(AirForceType.RoyalAirForce);
                    break;
            }

            // Set state of existing icons
            for(int i = 0; i < playerKillCount; i++)
            {
                // Icons are created only when the kill count exceeds the list; otherwise existing
                // icons are reactivated, with the sprite reassigned every frame.
                if(i >= _ref_Kills_IconList.Count)
                {
                    Image killIcon = GameObject.Instantiate<Image>(_ref_Kills_IconPrefab, _ref_Kills_IconContainer);
                    killIcon.sprite = iconFormat;
                    _ref_Kills_IconList.Add(killIcon);
                }
                else
                {
                    Image killIcon = _ref_Kills_IconList[i];
                    killIcon.sprite = iconFormat;
                    killIcon.gameObject.SetActive(true);
                }
            }

            // Disable not active existing icons
            if (existingIcons > 0)
            {
                for (int i = _ref_Kills_IconList.Count - 1; i >= playerKillCount && i >= 0; i--)
                {
                    _ref_Kills_IconList[i].gameObject.SetActive(false);
                }
            }
        }

        void SetConsciousnessPercentage(float consciousnessPercentage)
        {
            // For example, an empty fill of 0.1, a full fill of 0.75 and consciousness 0.5 give a
            // fill of 0.425.
            float fillPct = Mathf.Lerp(_param_blackoutFillPct_Empty, _param_blackoutFillPct_Full, consciousnessPercentage);
            _ref_consciousnessImage_Fill.fillAmount = fillPct;
        }
    }
}
