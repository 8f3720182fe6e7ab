/*
 * Shows one aircraft on a HUD panel: a badge with squadron and section or the pilot's name, a row
 * of kill icons, a silhouette built from per-airframe polygon shapes, component shapes that flash
 * by damage status, and pilot stamina and blood gauges. SetDisplayAircraft is the entry point: it
 * stops every running flash and clears the cached statuses, rebuilds the kill icons and silhouette
 * for the airframe type, then pushes the current state. After that, each LateUpdate resizes the
 * badge underline and polls damage and pilot state. A new flash tween starts only when a
 * component's status differs from its cached value.
 */
using DG.Tweening;
using Shapes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// Unity component that owns the panel's visual state for whichever aircraft was last passed to
    /// SetDisplayAircraft; it reads that aircraft's info, damage states and pilot states but never
    /// writes to them.
    /// </summary>
    public class AircraftInfoPanel : MonoBehaviour
    {
        /// <summary>
        /// When _opt_pilotNameOnBadge is set, the badge shows the pilot's short name instead of the
        /// squadron-section pair; when _opt_renderBadge is clear, LateUpdate hides both the badge
        /// label and its underline.
        /// </summary>
        [Header("Options")]
        [SerializeField] private bool _opt_pilotNameOnBadge;
        [SerializeField] private bool _opt_renderBadge;

        [Header("Parameters")]
        [SerializeField] private float _param_damageThreshold = 0.66f;
        [SerializeField] private float _param_deathThreshold = 0.33f;
        [SerializeField] private Color _param_healthyColor;
        [SerializeField] private Color _param_deathColor;
        [SerializeField] private Color _param_damageColor;

        [Header("ID Graphics")]
        [SerializeField] private Line _badgeLine;
        [SerializeField] private float _lineCapLength = 10;
        [SerializeField] private TMP_Text _ref_badgeLabel;
        [SerializeField] private TMP_Text _ref_serialNumberLabel;
        [SerializeField] private GameObject _ref_killIconPrefab;
        [SerializeField] private Transform _ref_killListTransform;

        /// <summary>
        /// Kill icons created for the current aircraft, oldest first; UpdateKillIcons trims from
        /// the front and appends at the back so the count matches the aircraft's kill total.
        /// </summary>
        private List<GameObject> _state_killIconList = new List<GameObject>();

        /// <summary>
        /// Set only by SetDisplayAircraft with a non-null target; a null target leaves the previous
        /// aircraft in place.
        /// </summary>
        private Aircraft _aircraftDisplayed;
        public Aircraft AircraftDisplayed => _aircraftDisplayed;

        [Header("Aircraft Damage Graphics")]
        [ColorUsage(true, true)] public Color ComponentHurtCol;
        [ColorUsage(true, true)] public Color ComponentDestroyedCol;
        [ColorUsage(true, true)] public Color ComponentBaseColor;

        /// <summary>
        /// Duration in seconds of one half-cycle of the flash (base color to target), so a larger
        /// value gives a slower flash; with the defaults a hurt part swings over 1 second and a
        /// destroyed part over 0.5 seconds.
        /// </summary>
        public float hurtFlashSpeed = 1;
        public float destroyedFlashSpeed = .5f;

        /// <summary>
        /// Scene polygons that make up the silhouette; UpdateAircraftImages swaps their point lists
        /// per airframe type, and UpdateComponentDamageColors and ResetAll recolor them.
        /// </summary>
        public Polygon HealthFillImage;
        public Polygon HealthImage;
        public Polyline BorderImage;
        public Polygon LeftAileronImage;
        public Polygon RightAileronImage;
        public Polygon CenterEngineImage;
        public Polygon LeftEngineImage;
        public Polygon RightEngineImage;
        public Polygon LeftWingImage;
        public Polygon RightWingImage;
        public Polygon TailImage;
        public Polygon LeftElevatorImage;
        public Polygon RightElevatorImage;
        public Polygon CenterRudderImage;
        public Polygon LeftRudderImage;
        public Polygon RightRudderImage;
        public Polygon WaterRad_Left_Image;
        public Polygon WaterRad_Right_Image;
        public Polygon OilRad_Left_Image;
        public Polygon OilRad_Right_Image;
        public Polygon FuelTank1Image;
        public Polygon FuelTank2Image;

        /// <summary>
        /// Private copies of the public polygon references, filled by InitializeObjects;
        /// UpdateAircraftImages works through these, while the damage and reset code uses the
        /// public fields.
        /// </summary>
        private Polyline _borderImage;
        private Polygon _healthFillImage;
        private Polygon _healthImage;
        private Polygon _leftAileronImage;
        private Polygon _rightAileronImage;
        private Polygon _centerEngineImage;
        private Polygon _leftEngineImage;
        private Polygon _rightEngineImage;
        private Polygon _leftElevatorImage;
        private Polygon _rightElevatorImage;
        private Polygon _centerRudderImage;
        private Polygon _leftRudderImage;
        private Polygon _rightRudderImage;
        private Polygon _leftWingImage;
        private Polygon _rightWingImage;
        private Polygon _waterRad_Left_Image;
        private Polygon _waterRad_Right_Image;
        private Polygon _oilRad_Left_Image;
        private Polygon _oilRad_Right_Image;
        private Polygon _fuelTank1Image;
        private Polygon _fuelTank2Image;

        private Polygon _tailImage;


        /// <summary>
        /// Local scale of the health polygon captured at initialization, before any airframe
        /// correction, so repeated airframe changes scale from the same base instead of
        /// compounding.
        /// </summary>
        private Vector3 _origSilhouetteScale;

        /// <summary>
        /// Shape libraries indexed by the integer value of AirframeType, so entry order must match
        /// the enum order. The health, aileron, elevator and wing lists need a live entry at every
        /// index; the others may hold null entries for parts an airframe lacks.
        /// </summary>
        public List<Polygon> HealthAndHealthFillImageSets;
        public List<Polygon> LeftAileronImageSets;
        public List<Polygon> RightAileronImageSets;
        public List<Polygon> CenterEngineImageSets;
        public List<Polygon> LeftEngineImageSets;
        public List<Polygon> RightEngineImageSets;
        public List<Polygon> Elevator_Left_ImageSets;
        public List<Polygon> Elevator_Right_ImageSets;
        public List<Polygon> Rudder_Center_ImageSets;
        public List<Polygon> Rudder_Left_EngineImageSets;
        public List<Polygon> Rudder_Right_ImageSets;
        public List<Polygon> WaterRadiator_ImageSets;
        public List<Polygon> WaterRadiator_Right_ImageSets;
        public List<Polygon> OilRadiator_ImageSets;
        public List<Polygon> OilRadiator_Right_ImageSets;
        public List<Polygon> Wing_Left_ImageSets;
        public List<Polygon> Wing_Right_ImageSets;
        public List<Polygon> FuelTank_1_ImageSets;
        public List<Polygon> FuelTank_2_ImageSets;


        /// <summary>
        /// Running lowest and highest y found by CalculateFillScale; both start at 0 and are not
        /// reset between calls, so they hold the extremes over every health shape measured so far.
        /// </summary>
        private float min = 0; 
        private float max = 0;

        [Header("Pilot State Graphics")]
        [SerializeField] private SingleAxisMap _ref_staminaMap;
        [SerializeField] private SingleAxisMap _ref_bloodMap;

        /// <summary>
        /// Last damage status applied to each part's flash. Comparing against these lets
        /// UpdateComponentDamageColors run every frame without restarting a flash whose status has
        /// not changed.
        /// </summary>
        private DamageStatus _lastCenterEngineStatus;
        private DamageStatus _lastLeftEngineStatus;
        private DamageStatus _lastRightEngineStatus;
        private DamageStatus _lastLeftAileronStatus;
        private DamageStatus _lastRightAileronStatus;
        private DamageStatus _lastElevator_Left_Status;
        private DamageStatus _lastElevator_Right_Status;
        private DamageStatus _lastRudder_Center_Status;
        private DamageStatus _lastRudder_Left_Status;
        private DamageStatus _lastRudder_Right_Status;
        private DamageStatus _lastWaterRad_Left_Status;
        private DamageStatus _lastWaterRad_Right_Status;
        private DamageStatus _lastOilRad_Left_Status;
        private DamageStatus _lastOilRad_Right_Status;
        private DamageStatus _lastWing_Left_Status;
        private DamageStatus _lastWing_Right_Status;
        private DamageStatus _lastFuelTank_1_Status;
        private DamageStatus _lastFuelTank_2_Status;

        /// <summary>
        /// Looping flash tween per part, kept so it can be killed before a new one replaces it or
        /// when the panel switches aircraft.
        /// </summary>
        private Tween CenterEngineFlashTween;
        private Tween LeftEngineFlashTween;
        private Tween RightEngineFlashTween;
        private Tween LeftAileronFlashTween;
        private Tween RightAileronFlashTween;
        private Tween Elevator_Left_FlashTween;
        private Tween Elevator_Right_FlashTween;
        private Tween Rudder_Center_FlashTween;
        private Tween Rudder_Left_FlashTween;
        private Tween Rudder_Right_FlashTween;
        private Tween WaterRad_Left_FlashTween;
        private Tween WaterRad_Right_FlashTween;
        private Tween OilRad_Left_FlashTween;
        private Tween OilRad_Right_FlashTween;
        private Tween Wing_Left_FlashTween;
        private Tween Wing_Right_FlashTween;
        private Tween FuelTank_1_FlashTween;
        private Tween FuelTank_2_FlashTween;

        /// <summary>
        /// When set, damage colors come from the aircraft's simulation states instead of its
        /// visible states; pilot gauges always use visible states.
        /// </summary>
        [SerializeField] private bool _displaySimStates_Override;
        public void SetDisplaySimStates_Override(bool setValue)
        {
            _displaySimStates_Override = setValue;
        }

        /// <summary>
        /// Guards UpdateAircraftImages so the private references are filled even if
        /// SetDisplayAircraft arrives before Awake has run, as happens when the object starts
        /// inactive.
        /// </summary>
        private bool _state_refObjectsInitialized;

        private void Awake()
        {
            // Loads the first airframe's health outline before InitializeObjects captures the
            // health polygon's scale; the list must therefore hold at least one entry when the
            // component wakes.
            HealthImage.SetPoints(HealthAndHealthFillImageSets[0].points);
            InitializeObjects();
        }

        /// <summary>
        /// Copies each public polygon into its private field and records the silhouette's base
        /// scale, then marks the panel initialized so UpdateAircraftImages does not repeat this.
        /// </summary>
        private void InitializeObjects()
        {
            _borderImage = BorderImage;
            _healthFillImage = HealthFillImage;
            _healthImage = HealthImage;

            _leftAileronImage = LeftAileronImage;
            _rightAileronImage = RightAileronImage;

            _centerEngineImage = CenterEngineImage;
            _leftEngineImage = LeftEngineImage;
            _rightEngineImage = RightEngineImage;

            _leftElevatorImage = LeftElevatorImage;
            _rightElevatorImage = RightElevatorImage;

            _centerRudderImage = CenterRudderImage;
            _leftRudderImage = LeftRudderImage;
            _rightRudderImage = RightRudderImage;

            _leftWingImage = LeftWingImage;
            _rightWingImage = RightWingImage;

            _tailImage = TailImage;

            _leftWingImage = LeftWingImage;
            _rightWingImage = RightWingImage;

            _waterRad_Left_Image = WaterRad_Left_Image;
            _waterRad_Right_Image = WaterRad_Right_Image;

            _oilRad_Left_Image = OilRad_Left_Image;
            _oilRad_Right_Image = OilRad_Right_Image;

            _fuelTank1Image = FuelTank1Image;
            _fuelTank2Image = FuelTank2Image;

            _origSilhouetteScale = _healthImage.transform.localScale;

            _state_refObjectsInitialized = true;
        }

        /// <summary>
        /// Re-sends the current aircraft on enable. Because SetDisplayAircraft ignores a target
        /// equal to the one shown, this only has an effect when no aircraft has been set, in which
        /// case it goes to ClearAircraft.
        /// </summary>
        private void OnEnable()
        {
            SetDisplayAircraft(_aircraftDisplayed);
        }

        /// <summary>
        /// Switches the panel to a new aircraft. Null goes to ClearAircraft, and the same aircraft
        /// is ignored so its running flashes and kill icons are left alone. The steps run in a
        /// fixed order: ResetAll clears tweens and cached statuses so the new aircraft's statuses
        /// register as changes; kill icons and shapes are rebuilt; then the state graphics run, so
        /// flashes start on polygons that already hold the new airframe's points.
        /// </summary>
        public void SetDisplayAircraft(Aircraft target)
        {
            //Don't clear if you're targetting the same aircraft
            bool setAircraft = true;
            if(target == null)
            {
                setAircraft = false;
                ClearAircraft();
            }
            else if (target == _aircraftDisplayed)
            {
                setAircraft = false;
            }

            if (setAircraft)
            {
                _aircraftDisplayed = target;

                ResetAll();
                UpdateKillIcons();
                UpdateAircraftImages(_aircraftDisplayed.info.airframeType);
                UpdateStateGraphics();

                // Default badge is squadron and section joined by a hyphen, for example squadron
                // 3, section 2 gives "3-2".
                string badgeText = $"{_aircraftDisplayed.info.squadronID}-{_aircraftDisplayed.info.sectionID}";
                if(_opt_pilotNameOnBadge)
                {
                    badgeText = _aircraftDisplayed._pilot.ShortName;
                }
                _ref_badgeLabel.text = badgeText;
            }
        }

        public void ClearAircraft()
        {

        }

        /// <summary>
        /// Rebuilds every silhouette polygon for one airframe type. It picks entry (int)planeType
        /// from each shape list and applies one shared scale to all parts, so they stay aligned
        /// with each other.
        /// </summary>
        private void UpdateAircraftImages(AirframeType planeType)
        {
            if (!_state_refObjectsInitialized)
            {
                InitializeObjects();
            }

            int polygonSetIndex = (int)planeType;
            // Component-wise product of the base scale and the library's per-type correction; for
            // example a base of (1,1,1) and a correction of (0.8,0.8,1) gives (0.8,0.8,1).
            Vector3 icon_SilhouetteCorrectionScale = Vector3.Scale(_origSilhouetteScale, PrefabLibrary.Instance().GetSilhouetteScale(planeType));

            List<Vector2> emptyVectorList = new List<Vector2>();

            // The border, health outline and health fill all share the same point set, so they
            // outline the same airframe.
            _borderImage.SetPoints(HealthAndHealthFillImageSets[polygonSetIndex].points);
            _borderImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _healthImage.SetPoints(HealthAndHealthFillImageSets[polygonSetIndex].points);
            _healthImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _healthFillImage.SetPoints(HealthAndHealthFillImageSets[polygonSetIndex].points);
            _healthFillImage.transform.localScale = icon_SilhouetteCorrectionScale;

            // min and max calculation
            CalculateFillScale(_healthImage.points);

            // Ailerons, elevators and wings are indexed without a null check, so every airframe
            // needs shapes for them.
            _leftAileronImage.SetPoints(LeftAileronImageSets[polygonSetIndex].points);
            _leftAileronImage.transform.localScale = icon_SilhouetteCorrectionScale;
            _rightAileronImage.SetPoints(RightAileronImageSets[polygonSetIndex].points);
            _rightAileronImage.transform.localScale = icon_SilhouetteCorrectionScale;

            // Optional parts reset tempList to the shared empty list before each lookup. A null
            // entry then leaves that polygon with no points instead of inheriting the previous
            // part's shape. The conditional uses Unity's object truth test, so a destroyed entry
            // also counts as missing.
            List<Vector2> tempList = emptyVectorList;
            tempList = LeftEngineImageSets[polygonSetIndex] ? LeftEngineImageSets[polygonSetIndex].points : tempList;
            _leftEngineImage.SetPoints(tempList);
            _leftEngineImage.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = RightEngineImageSets[polygonSetIndex] ? RightEngineImageSets[polygonSetIndex].points : tempList;
            _rightEngineImage.SetPoints(tempList);
            _rightEngineImage.transform.localScale = icon_SilhouetteCorrectionScale;
            tempList = emptyVectorList;

            tempList = CenterEngineImageSets[polygonSetIndex] ? CenterEngineImageSets[polygonSetIndex].points : tempList;
            _centerEngineImage.SetPoints(tempList);
            _centerEngineImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _leftElevatorImage.SetPoints(Elevator_Left_ImageSets[polygonSetIndex].points);
            _leftElevatorImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _rightElevatorImage.SetPoints(Elevator_Right_ImageSets[polygonSetIndex].points);
            _rightElevatorImage.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = Rudder_Center_ImageSets[polygonSetIndex] ? Rudder_Center_ImageSets[polygonSetIndex].points : tempList;
            _centerRudderImage.SetPoints(tempList);
            _centerRudderImage.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = Rudder_Left_EngineImageSets[polygonSetIndex] ? Rudder_Left_EngineImageSets[polygonSetIndex].points : tempList;
            _leftRudderImage.SetPoints(tempList);
            _leftRudderImage.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = Rudder_Right_ImageSets[polygonSetIndex] ? Rudder_Right_ImageSets[polygonSetIndex].points : tempList;
            _rightRudderImage.SetPoints(tempList);
            _rightRudderImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _leftWingImage.SetPoints(Wing_Left_ImageSets[polygonSetIndex].points);
            _leftWingImage.transform.localScale = icon_SilhouetteCorrectionScale;

            _rightWingImage.SetPoints(Wing_Right_ImageSets[polygonSetIndex].points);
            _rightWingImage.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = WaterRadiator_ImageSets[polygonSetIndex] ? WaterRadiator_ImageSets[polygonSetIndex].points : tempList;
            _waterRad_Left_Image.SetPoints(tempList);
            _waterRad_Left_Image.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = WaterRadiator_Right_ImageSets[polygonSetIndex] ? WaterRadiator_Right_ImageSets[polygonSetIndex].points : tempList;
            _waterRad_Right_Image.SetPoints(tempList);
            _waterRad_Right_Image.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = OilRadiator_ImageSets[polygonSetIndex] ? OilRadiator_ImageSets[polygonSetIndex].points : tempList;
            _oilRad_Left_Image.SetPoints(tempList);
            _oilRad_Left_Image.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = OilRadiator_Right_ImageSets[polygonSetIndex] ? OilRadiator_Right_ImageSets[polygonSetIndex].points : tempList;
            _oilRad_Right_Image.SetPoints(tempList);
            _oilRad_Right_Image.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = FuelTank_1_ImageSets[polygonSetIndex] ? FuelTank_1_ImageSets[polygonSetIndex].points : tempList;
            _fuelTank1Image.SetPoints(tempList);
            _fuelTank1Image.transform.localScale = icon_SilhouetteCorrectionScale;

            tempList = emptyVectorList;
            tempList = FuelTank_2_ImageSets[polygonSetIndex] ? FuelTank_2_ImageSets[polygonSetIndex].points : tempList;
            _fuelTank2Image.SetPoints(tempList);
            _fuelTank2Image.transform.localScale = icon_SilhouetteCorrectionScale;
        }

        /// <summary>
        /// Walks the outline's points from index 1 onward and pushes min down or max up when a y
        /// value lies outside them. For example, with min and max at 0 and points at y = 4, -3, 7
        /// past the first, the result is min -3 and max 7.
        /// </summary>
        private void CalculateFillScale(List<Vector2> points)
        {
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].y < min)
                {
                    min = points[i].y;
                }

                if (points[i].y > max)
                {
                    max = points[i].y;
                }
            }
        }

        /// <summary>
        /// Brings the icon count in line with info.kills. With 5 icons and 3 kills, the first two
        /// icons are destroyed; with 1 icon and 4 kills, three are instantiated under the kill list
        /// transform. A kill total of zero or less removes them all.
        /// </summary>
        private void UpdateKillIcons()
        {
            // Destroys from the front of the list, so the icons removed are the oldest ones
            // created.
            while (_state_killIconList.Count > _aircraftDisplayed.info.kills)
            {
                Destroy(_state_killIconList[0]);
                _state_killIconList.RemoveAt(0);
            }

            for (int i = _state_killIconList.Count; i < _aircraftDisplayed.info.kills; i++)
            {
                _state_killIconList.Add(Instantiate(_ref_killIconPrefab, _ref_killListTransform));
            }
        }

        /// <summary>
        /// Pairs the aircraft's damageable components with its damage-state array by index and
        /// flashes the polygon for each component's part type. The loop stops at the shorter of the
        /// two, so 10 components with 8 states update only the first 8. Nothing happens with no
        /// aircraft or a null state array.
        /// </summary>
        public void UpdateComponentDamageColors()
        {
            if (_aircraftDisplayed != null)
            {
                DamageComponentState[] componentsToUpdateFrom = _aircraftDisplayed._visibleStates.DamageStates.ComponentStates;
                if (_displaySimStates_Override)
                {
                    componentsToUpdateFrom = _aircraftDisplayed._simStates.DamageStates.ComponentStates;
                }

                if (componentsToUpdateFrom == null) { return; }
                for (int i = 0; i < _aircraftDisplayed._damageableComponents.Count && componentsToUpdateFrom.Length > i; i++)
                {
                    // Component i and state i are assumed to describe the same part; the component
                    // supplies the part type and the state supplies the status.
                    DamageComponent comp = _aircraftDisplayed._damageableComponents[i];
                    DamageStatus compStatus = componentsToUpdateFrom[i].Status;
                    switch (comp.Type())
                    {
                        case DamagePartType.Engine_Center:
                            // Engine polygons are checked for null because an airframe may leave
                            // them unassigned; the other parts' images are used directly.
                            if (CenterEngineImage != null && _lastCenterEngineStatus != compStatus)
                            {
                                // Kills the running flash before starting one for the new status,
                                // so two tweens never write the same polygon's color at once.
                                CenterEngineFlashTween?.Kill();
                                CenterEngineFlashTween = FlashPolyColor(CenterEngineImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastCenterEngineStatus = compStatus;
                            }
                            break;
                        case DamagePartType.Engine_Left:
                            if (LeftEngineImage != null && _lastLeftEngineStatus != compStatus)
                            {
                                LeftEngineFlashTween?.Kill();
                                LeftEngineFlashTween = FlashPolyColor(LeftEngineImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastLeftEngineStatus = compStatus;
                            }
                            break;
                        case DamagePartType.Engine_Right:
                            if (RightEngineImage != null && _lastRightEngineStatus != compStatus)
                            {
                                RightEngineFlashTween?.Kill();
                                RightEngineFlashTween = FlashPolyColor(RightEngineImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastRightEngineStatus = compStatus;
                            }
                            break;
                        case DamagePartType.Aileron_Left:
                            if (_lastLeftAileronStatus != compStatus)
                            {
                                LeftAileronFlashTween?.Kill();
                                LeftAileronFlashTween = FlashPolyColor(LeftAileronImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastLeftAileronStatus = compStatus;
                            }
                            break;
                        case DamagePartType.Aileron_Right:
                            if (_lastRightAileronStatus != compStatus)
                            {
                                RightAileronFlashTween?.Kill();
                                RightAileronFlashTween = FlashPolyColor(RightAileronImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastRightAileronStatus = compStatus;
                            }
                            break;
                        case DamagePartType.Elevator_Left:
                            if (_lastElevator_Left_Status != compStatus)
                            {
                                Elevator_Left_FlashTween?.Kill();
                                Elevator_Left_FlashTween = FlashPolyColor(LeftElevatorImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastElevator_Left_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Elevator_Right:
                            if (_lastElevator_Right_Status != compStatus)
                            {
                                Elevator_Right_FlashTween?.Kill();
                                Elevator_Right_FlashTween = FlashPolyColor(RightElevatorImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastElevator_Right_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Rudder_Center:
                            if (_lastRudder_Center_Status != compStatus)
                            {
                                Rudder_Center_FlashTween?.Kill();
                                Rudder_Center_FlashTween = FlashPolyColor(CenterRudderImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastRudder_Center_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Rudder_Left:
                            if (_lastRudder_Left_Status != compStatus)
                            {
                                Rudder_Left_FlashTween?.Kill();
                                Rudder_Left_FlashTween = FlashPolyColor(LeftRudderImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastRudder_Left_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Rudder_Right:
                            if (_lastRudder_Right_Status != compStatus)
                            {
                                Rudder_Right_FlashTween?.Kill();
                                Rudder_Right_FlashTween = FlashPolyColor(RightRudderImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastRudder_Right_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Wing_Left:
                            if (_lastWing_Left_Status != compStatus)
                            {
                                Wing_Left_FlashTween?.Kill();
                                Wing_Left_FlashTween = FlashPolyColor(LeftWingImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastWing_Left_Status = compStatus;
                            }
                            break;
                        case DamagePartType.Wing_Right:
                            if (_lastWing_Right_Status != compStatus)
                            {
                                Wing_Right_FlashTween?.Kill();
                                Wing_Right_FlashTween = FlashPolyColor(RightWingImage, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastWing_Right_Status = compStatus;
                            }
                            break;
                        case DamagePartType.CoolantRadiator_1:
                            if (_lastWaterRad_Left_Status != compStatus)
                            {
                                WaterRad_Left_FlashTween?.Kill();
                                WaterRad_Left_FlashTween = FlashPolyColor(WaterRad_Left_Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastWaterRad_Left_Status = compStatus;
                            }
                            break;
                        case DamagePartType.CoolantRadiator_2:
                            if (_lastWaterRad_Right_Status != compStatus)
                            {
                                WaterRad_Right_FlashTween?.Kill();
                                WaterRad_Right_FlashTween = FlashPolyColor(WaterRad_Right_Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastWaterRad_Right_Status = compStatus;
                            }
                            break;
                        case DamagePartType.OilRadiator_1:
                            if (_lastOilRad_Left_Status != compStatus)
                            {
                                OilRad_Left_FlashTween?.Kill();
                                OilRad_Left_FlashTween = FlashPolyColor(OilRad_Left_Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastOilRad_Left_Status = compStatus;
                            }
                            break;
                        case DamagePartType.OilRadiator_2:
                            if (_lastOilRad_Right_Status != compStatus)
                            {
                                OilRad_Right_FlashTween?.Kill();
                                OilRad_Right_FlashTween = FlashPolyColor(OilRad_Right_Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastOilRad_Right_Status = compStatus;
                            }
                            break;
                        case DamagePartType.FuelTank_1:
                            if (_lastFuelTank_1_Status != compStatus)
                            {
                                FuelTank_1_FlashTween?.Kill();
                                FuelTank_1_FlashTween = FlashPolyColor(FuelTank1Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastFuelTank_1_Status = compStatus;
                            }
                            break;
                        case DamagePartType.FuelTank_2:
                            if (_lastFuelTank_2_Status != compStatus)
                            {
                                FuelTank_2_FlashTween?.Kill();
                                FuelTank_2_FlashTween = FlashPolyColor(FuelTank2Image, GetColorViaDamageStatus(compStatus), compStatus);
                                _lastFuelTank_2_Status = compStatus;
                            }
                            break;

                        // Part types without a polygon on this panel are ignored.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a status to its display color: Healthy gives the base color, Hurt the hurt color,
        /// Destroyed the destroyed color, and any other value falls back to the base color.
        /// </summary>
        private Color GetColorViaDamageStatus(DamageStatus statusToRender)
        {
            Color colorToReturn = ComponentBaseColor;
            switch (statusToRender)
            {
                case DamageStatus.Healthy:
                    colorToReturn = ComponentBaseColor;	
                    break;
                case DamageStatus.Hurt:
                    colorToReturn = ComponentHurtCol;
                    break;
                case DamageStatus.Destroyed:
                    colorToReturn = ComponentDestroyedCol;
                    break;
                default:
                    break;
            }
            return colorToReturn;
        }

        /// <summary>
        /// Starts an endless back-and-forth color tween on one polygon and returns it so the caller
        /// can store and later kill it. The polygon is first snapped to the base color, so each
        /// flash swings between base and the status color. The half-cycle time depends on the
        /// status: Healthy uses zero, Hurt uses hurtFlashSpeed and Destroyed uses
        /// destroyedFlashSpeed.
        /// </summary>
        private Tween FlashPolyColor(Polygon polyToFlash, Color colorToFlashTo, DamageStatus damageStatus)
        {
            polyToFlash.Color = ComponentBaseColor;

            float flashSpeed = 0f;

            switch (damageStatus)
            {
                case DamageStatus.Healthy:
                    flashSpeed = 0f;
                    break;
                case DamageStatus.Hurt:
                    flashSpeed = hurtFlashSpeed;
                    break;
                case DamageStatus.Destroyed:
                    flashSpeed = destroyedFlashSpeed;
                    break;
                default:
                    break;
            }

            // DOTween's generic To drives the Polygon.Color property through a getter and setter,
            // and SetLoops with -1 and Yoyo repeats the move forward and back until the tween is
            // killed.
            return DOTween.To(() => polyToFlash.Color, x => polyToFlash.Color = x, colorToFlashTo, flashSpeed).SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Copies the visible pilot stamina and blood-in-head values into their gauges each frame;
        /// it does nothing while no aircraft is set.
        /// </summary>
        private void UpdatePilotStateGraphics()
        {
            if (_aircraftDisplayed != null)
            {
                AircraftPilotStates pilotStates = _aircraftDisplayed._visibleStates.PilotStates;
                if (_ref_staminaMap != null) { _ref_staminaMap.SetAxisValue(pilotStates.Stamina); }
                if (_ref_bloodMap != null) { _ref_bloodMap.SetAxisValue(pilotStates.BloodInHead); }
            }
        }

        /// <summary>
        /// Returns all part visuals to a neutral state before a new aircraft is shown: it kills
        /// every flash tween, resets each cached status and paints every part and the health shapes
        /// with the base color.
        /// </summary>
        private void ResetAll()
        {
            CenterEngineFlashTween?.Kill();
            LeftEngineFlashTween?.Kill();
            RightEngineFlashTween?.Kill();
            LeftAileronFlashTween?.Kill();
            RightAileronFlashTween?.Kill();
            Elevator_Left_FlashTween?.Kill();
            Elevator_Right_FlashTween?.Kill();
            Rudder_Center_FlashTween?.Kill();
            Rudder_Left_FlashTween?.Kill();
            Rudder_Right_FlashTween?.Kill();
            Wing_Left_FlashTween?.Kill();
            Wing_Right_FlashTween?.Kill();
            WaterRad_Left_FlashTween?.Kill();
            WaterRad_Right_FlashTween?.Kill();
            OilRad_Left_FlashTween?.Kill();
            OilRad_Right_FlashTween?.Kill();
            FuelTank_1_FlashTween?.Kill();
            FuelTank_2_FlashTween?.Kill();

            // Resetting to default puts each cache at the enum's zero value. A component whose
            // first reported status equals that value therefore starts no tween and keeps the base
            // color set below.
            _lastCenterEngineStatus = default;
            _lastLeftEngineStatus = default;
            _lastRightEngineStatus = default;
            _lastLeftAileronStatus = default;
            _lastRightAileronStatus = default;
            _lastElevator_Left_Status = default;
            _lastElevator_Right_Status = default;
            _lastRudder_Center_Status = default;
            _lastRudder_Left_Status = default;
            _lastRudder_Right_Status = default;
            _lastWaterRad_Left_Status = default;
            _lastWaterRad_Right_Status = default;
            _lastOilRad_Left_Status = default;
            _lastOilRad_Right_Status = default;
            _lastWing_Left_Status = default;
            _lastWing_Right_Status = default;
            _lastFuelTank_1_Status = default;
            _lastFuelTank_2_Status = default;

            CenterEngineImage.Color = ComponentBaseColor;
            LeftEngineImage.Color = ComponentBaseColor;
            RightEngineImage.Color = ComponentBaseColor;
            LeftAileronImage.Color = ComponentBaseColor;
            RightAileronImage.Color = ComponentBaseColor;
            LeftElevatorImage.Color = ComponentBaseColor;
            RightElevatorImage.Color = ComponentBaseColor;
            CenterRudderImage.Color = ComponentBaseColor;
            LeftRudderImage.Color = ComponentBaseColor;
            RightRudderImage.Color = ComponentBaseColor;
            LeftWingImage.Color = ComponentBaseColor;
            RightWingImage.Color = ComponentBaseColor;
            WaterRad_Left_Image.Color = ComponentBaseColor;
            WaterRad_Right_Image.Color = ComponentBaseColor;
            OilRad_Left_Image.Color = ComponentBaseColor;
            OilRad_Right_Image.Color = ComponentBaseColor;
            FuelTank1Image.Color = ComponentBaseColor;
            FuelTank2Image.Color = ComponentBaseColor;
            HealthImage.Color = ComponentBaseColor;
            HealthFillImage.Color = ComponentBaseColor;
        }

        /// <summary>
        /// Damage colors run before pilot gauges; both are polled, so callers only need to invoke
        /// this after the aircraft changes or once per frame.
        /// </summary>
        private void UpdateStateGraphics()
        {
            UpdateComponentDamageColors();
            UpdatePilotStateGraphics();
        }


        /// <summary>
        /// Runs in LateUpdate so the badge label's rendered width reflects text changes made
        /// earlier in the frame before the underline is sized.
        /// </summary>
        private void LateUpdate()
        {
            if(_opt_renderBadge)
            {
                // Underline length is the label's rendered width plus the cap, for example 42 + 10
                // = 52 units along local x from the line's origin.
                float lineLength = _ref_badgeLabel.renderedWidth + _lineCapLength;
                if (_badgeLine != null)
                {
                    _badgeLine.Start = Vector3.zero;
                    _badgeLine.End = Vector3.right * lineLength;
                }
            }
            else
            {
                // With the badge option off, the underline and label are disabled again every
                // frame; the line is checked for null, but the label must be assigned.
                if (_badgeLine != null)
                {
                    _badgeLine.enabled = false;
                }
                _ref_badgeLabel.enabled = false;
            }

            // Polls damage and pilot states every frame; the cached statuses keep this from
            // restarting flashes unless a status actually changed.
            UpdateStateGraphics();
        }
    }
}
