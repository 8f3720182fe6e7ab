/*
 * Drives radial fill images and rotating ghost markers for altitude and speed from one aircraft's
 * physics states each frame. Update picks _selectedAircraft or, with the option set, that
 * aircraft's target. It divides the energies by the kinetic energy at a reference speed, then maps
 * the results to fill amounts, rotation angles, bank images, direction arrows and labels in metric
 * or imperial units.
 */
using System.Collections.Generic;
using CyreNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class EnergyBars_CircularSprites : UIBaseObject
    {
        [Header("Altitude Parameters")]
        [SerializeField] private Image _ref_AltitudeFill;
        /// <summary>
        /// Image fill amounts at an empty band and a full band; Lerp maps the band fraction between
        /// them.
        /// </summary>
        [SerializeField] private float _param_AltFill_EmptyAngle;
        [SerializeField] private float _param_AltFill_FullAngle;
        [SerializeField] private Transform _ref_AltitudeBar_GhostRotator_Visible;
        [SerializeField] private Transform _ref_AltitudeBar_GhostRotator_Final;
        /// <summary>
        /// Z rotations in degrees for an empty band and a full band, applied to the visible and
        /// final ghost rotators.
        /// </summary>
        [SerializeField] private float _param_GhostAltitude_EmptyAngle;
        [SerializeField] private float _param_GhostAltitude_FullAngle;
        [SerializeField] private Transform _ref_AltitudeTextRotator;
        [SerializeField] private TextMeshProUGUI _ref_AltitudeTextBox;
        [SerializeField] private Image _ref_AltitudeUpArrow;
        [SerializeField] private Image _ref_AltitudeDownArrow;
        /// <summary>
        /// One image per completed band of potential energy; the first altBankNumber images are
        /// shown.
        /// </summary>
        [SerializeField] private List<Image> _ref_AltitudeBankFill_List;
        
        [Header("Speed Parameters")]
        [SerializeField] private Image _ref_SpeedFill;
        /// <summary>
        /// Fill amounts for zero kinetic energy and for the energy at the reference speed.
        /// </summary>
        [SerializeField] private float _param_SpeedFill_EmptyAngle = 0.113f;
        [SerializeField] private float _param_SpeedFill_FullAngle = 0.622f;
        [SerializeField] private Transform _ref_SpeedBar_GhostRotator_Visible;
        [SerializeField] private Transform _ref_SpeedBar_GhostRotator_Final;
        [SerializeField] private float _param_GhostSpeed_EmptyAngle;
        [SerializeField] private float _param_GhostSpeed_FullAngle;
        [Header("Scale Parameters")]
        [SerializeField] private float _param_referenceSpeedDisplayed_mph = 350;
        [SerializeField] private Transform _ref_SpeedTextRotator;
        [SerializeField] private TextMeshProUGUI _ref_SpeedTextBox;
        [SerializeField] private Image _ref_SpeedUpArrow;
        [SerializeField] private Image _ref_SpeedDownArrow;

        [Header("Options")] 
        [SerializeField] bool _opt_renderTargetAircraft;

        void Update()
        {
            Aircraft aircraft = _selectedAircraft;

            if (_opt_renderTargetAircraft && _selectedAircraft != null)
            {
                aircraft = _selectedAircraft.MyTarget;
            }
            
            if (aircraft != null)
            {
                AircraftPhysicsStates currentStates = aircraft._visibleStates.PhysicsStates;

                Ghost ghost = aircraft.GhostObject;
                AircraftPhysicsStates endStates = ghost.FinalFrameStates;
                AircraftPhysicsStates ghostVisibleState = ghost.VisiblePhysicsStates;

                // Energy scale as kinetic energy at the reference speed: mph to m/s, indicated to
                // physics airspeed, then 0.5·v².
                float speedMps =
                    FlightModel.IndicatedToPhysicsAirspeed(this._param_referenceSpeedDisplayed_mph /
                                                           Constants.MpsToMph);
                float energyScale = 0.5f * speedMps * speedMps;
                
                float kineticEnergy = currentStates.Energy_Kinetic;
                
                float normalizedKineticEnergy = kineticEnergy / energyScale;
                
                float potentialEnergy = currentStates.Energy_Potential;
                // Example with scale 5000 and potential 12000: bank 2 and band fraction 0.4, so
                // two bank images show and the fill sits 40% of the way from empty to full.
                int altBankNumber = Mathf.FloorToInt(potentialEnergy / energyScale);
                float normalizedPotentialEnergy = (potentialEnergy % energyScale) / energyScale;

                // Ghost and end potential energies wrap into a band the same way, but their band
                // number is not displayed.
                float normalizedGhostPotentialEnergy = (ghostVisibleState.Energy_Potential % energyScale) / energyScale;
                
                float endPotentialEnergy = endStates.Energy_Potential;
                float normalizedEndPotentialEnergy = (endPotentialEnergy % energyScale) / energyScale;
                
                float normalizedGhostKineticEnergy = ghostVisibleState.Energy_Kinetic / energyScale;
                // Holds the final-frame kinetic energy, which drives the final speed rotator and
                // the speed arrow.
                float ghostKineticEnergy = endStates.Energy_Kinetic;
                float normalizedEndKineticEnergy = ghostKineticEnergy / energyScale;
                
                //Altitude Fill
                this._ref_AltitudeFill.fillAmount = Mathf.Lerp(_param_AltFill_EmptyAngle, _param_AltFill_FullAngle, normalizedPotentialEnergy);
                
                //Altitude Bank Fill
                for (int bank = 0; bank < _ref_AltitudeBankFill_List.Count; bank++)
                {
                    // Bank indices start at zero, so bank 0 shows once at least one full scale of
                    // potential energy is reached.
                    bool activeState = altBankNumber > bank;

                    this._ref_AltitudeBankFill_List[bank].enabled = activeState;
                }
            
                //Ghost Rotations
                float angle = Mathf.Lerp(_param_GhostAltitude_EmptyAngle, _param_GhostAltitude_FullAngle, normalizedGhostPotentialEnergy);
                Vector3 ghostAltitudeAngle = Vector3.forward * angle;
                this._ref_AltitudeBar_GhostRotator_Visible.localRotation = Quaternion.Euler(ghostAltitudeAngle);
                
                angle = Mathf.Lerp(_param_GhostAltitude_EmptyAngle, _param_GhostAltitude_FullAngle, normalizedEndPotentialEnergy);
                ghostAltitudeAngle = Vector3.forward * angle;
                this._ref_AltitudeBar_GhostRotator_Final.localRotation = Quaternion.Euler(ghostAltitudeAngle);

                // Equal current and final potential energy shows the down arrow; the speed arrow
                // below follows the same rule.
                bool upArrow = endPotentialEnergy > potentialEnergy;
                
                this._ref_AltitudeUpArrow.enabled = upArrow;
                this._ref_AltitudeDownArrow.enabled = !upArrow;
                
                
                //Speed Fill
                this._ref_SpeedFill.fillAmount = Mathf.Lerp(this._param_SpeedFill_EmptyAngle, this._param_SpeedFill_FullAngle, normalizedKineticEnergy);
                
                //Speed Ghost Rotations

                angle = Mathf.Lerp(_param_GhostSpeed_EmptyAngle, _param_GhostSpeed_FullAngle, normalizedGhostKineticEnergy);
                ghostAltitudeAngle = Vector3.forward * angle;
                this._ref_SpeedBar_GhostRotator_Visible.localRotation = Quaternion.Euler(ghostAltitudeAngle);
                
                angle = Mathf.Lerp(_param_GhostSpeed_EmptyAngle, _param_GhostSpeed_FullAngle, normalizedEndKineticEnergy);
                ghostAltitudeAngle = Vector3.forward * angle;
                this._ref_SpeedBar_GhostRotator_Final.localRotation = Quaternion.Euler(ghostAltitudeAngle);
                
                upArrow = ghostKineticEnergy > kineticEnergy;
                
                this._ref_SpeedUpArrow.enabled = upArrow;
                this._ref_SpeedDownArrow.enabled = !upArrow;

                float speedDisplayed = FlightModel.IndicatedAirspeed(currentStates.Airspeed) * Constants.MpsToMph;
                float altitudeDisplayed = currentStates.Altitude * Constants.MetersToFeet;
                
                // With UseMetric, the mph figure is multiplied by 1.60934 for KPH and the feet
                // figure by 0.3048 for metres.
                this._ref_SpeedTextBox.text = Options.OptionsModel.UseMetric ? (1.60934f*speedDisplayed).ToString("0") + "KPH" : speedDisplayed.ToString("0") + "MPH";
                this._ref_AltitudeTextBox.text = Options.OptionsModel.UseMetric
                    ? (0.3048f * altitudeDisplayed).ToString("0") + "M"
                    : altitudeDisplayed.ToString("0") + "FT";
            }
        }
        
        /// <summary>
        /// This are not used and are here to avoid configuration errors due to inheriting from RenderedObject and UIBaseObject.
        /// </summary>
        public override void UpdateRenderers()
        {
        }
    }
}
