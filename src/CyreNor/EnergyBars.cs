/*
 * Draws an energy readout for one aircraft with Shapes lines and TextMeshPro labels, rebuilt every
 * frame in Update. Static selection events from SelectionTargettingController feed
 * HandleSelectedObject and HandleTargetObject, which store the selected aircraft and its target.
 * Update reads one of the two, chosen by the enemy option. It divides kinetic, potential and total
 * energy by a single energy scale and turns them into line lengths clamped to a maximum height,
 * with potential energy split across up to three stacked bands. While the airspace is in planning,
 * it also places end and ghost markers and change arrows, and lights total-energy arrows through
 * SetDeltaEnergyArrows.
 */
using System;
using TMPro;
using UnityEngine;
using Shapes;

namespace CyreNor
{
    /// <summary>
    /// Keeps no energy values between frames: every line length, marker and label is rewritten from
    /// the chosen aircraft's states on each Update.
    /// </summary>
    public class EnergyBars : MonoBehaviour
    {
        [Header("Parameters")]
        [SerializeField] private float _param_maxTotalEnergy = 10000;
        /// <summary>
        /// Energy that fills a line to _param_maxLineHeight when _opt_scaleToReferenceSpeed is off;
        /// when it is on, Update replaces it with the kinetic energy at the reference speed.
        /// </summary>
        [SerializeField] private float _param_maxKineticEnergy = 10000;
        [SerializeField] private float _param_maxPotentialEnergy = 10000;
        /// <summary>
        /// Change in total energy per arrow step: with 100, a planned gain of 250 gives a ratio of
        /// 2.5 and lights two up arrows.
        /// </summary>
        [SerializeField] private float _param_deltaEPerArrow = 100.0f;
        /// <summary>
        /// Stacks the speed segment on top of the altitude segment in one column instead of setting
        /// separate total, kinetic and potential lines.
        /// </summary>
        [SerializeField] private bool _opt_singleLine = false;
        /// <summary>
        /// Only read in single-line mode, where it moves the total, kinetic and potential labels to
        /// the heights of the segment ends.
        /// </summary>
        [SerializeField] private bool _opt_moveTextWithBars = true;
        /// <summary>
        /// Local length that one full energy scale maps to; every bar and marker height is clamped
        /// to 0 through this value.
        /// </summary>
        [SerializeField] private float _param_maxLineHeight = 200.0f;
        /// <summary>
        /// Shows the target aircraft instead of the selected one; when there is no target, Update
        /// changes nothing that frame.
        /// </summary>
        [SerializeField] private bool _opt_renderEnemy = false;
        /// <summary>
        /// When on, the energy scale is 0.5·v² at the reference speed below, so the kinetic line
        /// reaches full height at that indicated speed.
        /// </summary>
        [SerializeField] private bool _opt_scaleToReferenceSpeed = true;
        /// <summary>
        /// Indicated speed in mph that defines the scale; Update also writes it to the max speed
        /// label.
        /// </summary>
        [SerializeField] private float _param_referenceSpeedDisplayed_mph = 350;
        /// <summary>
        /// Draws potential energy as three stacked bands of one scale each; when off, a single line
        /// shows only the fractional part of a scale.
        /// </summary>
        [SerializeField] private bool _opt_use3AltitudeLines = true;
        /// <summary>
        /// Marker thickness as a fraction of _param_maxLineHeight; half of it is placed on each
        /// side of a marker's centre.
        /// </summary>
        [SerializeField] private float _param_barWidthRatio = 0.1f;
        /// <summary>
        /// Colour for a rising change arrow, used by both the speed arrow and the altitude arrow.
        /// </summary>
        [SerializeField] private Color _param_SpeedArrow_PositiveColor;
        /// <summary>
        /// Colour for a falling or unchanged change arrow, used by both the speed arrow and the
        /// altitude arrow.
        /// </summary>
        [SerializeField] private Color _param_SpeedArrow_NegativeColor;
        
        [Header("References")]
        [SerializeField] private Line _ref_kineticEnergyLine;
        [SerializeField] private Line _ref_potentialEnergyLine;
        /// <summary>
        /// Second and third potential bands; each starts filling once potential energy passes one
        /// or two energy scales.
        /// </summary>
        [SerializeField] private Line _ref_potentialEnergyLine_2;
        [SerializeField] private Line _ref_potentialEnergyLine_3;
        [SerializeField] private Line _ref_totalEnergyLine;
        /// <summary>
        /// Single-line mode segments: altitude runs from the origin and speed continues from its
        /// top.
        /// </summary>
        [SerializeField] private Line _ref_altLine_2;
        [SerializeField] private Line _ref_speedLine_2;
        /// <summary>
        /// Planning markers: _End marks the plan's final state and _Ghost the ghost's current
        /// state, each drawn as a short line across its bar.
        /// </summary>
        [SerializeField] private Line _ref_altBar_End;
        [SerializeField] private Line _ref_altBar_Ghost;
        /// <summary>
        /// The positioner is moved and mirrored to point the arrow; the polygon under it only has
        /// its colour set.
        /// </summary>
        [SerializeField] private GameObject _ref_AltDeltaArrow_Positioner;
        [SerializeField] private Polygon _ref_AltDeltaArrow_Shapes;
        [SerializeField] private Line _ref_speedBar_End;
        [SerializeField] private Line _ref_speedBar_Ghost;
        [SerializeField] private GameObject _ref_SpeedDeltaArrow_Positioner;
        [SerializeField] private Polygon _ref_SpeedDeltaArrow_Shapes;
        [SerializeField] private TextMeshProUGUI _ref_totalEnergyText;
        [SerializeField] private TextMeshProUGUI _ref_potentialEnergyText;
        [SerializeField] private TextMeshProUGUI _ref_kineticEnergyText;
        [SerializeField] private TextMeshProUGUI _ref_altMaxText;
        [SerializeField] private TextMeshProUGUI _ref_altMinText;
        [SerializeField] private TextMeshProUGUI _ref_spdMaxText;
        [SerializeField] private TextMeshProUGUI _ref_spdMinText;
        /// <summary>
        /// Total-energy arrows that SetDeltaEnergyArrows lights cumulatively, one more for each
        /// whole step of change.
        /// </summary>
        [SerializeField] private GameObject _ref_totalE_UpArrow1;
        [SerializeField] private GameObject _ref_totalE_UpArrow2;
        [SerializeField] private GameObject _ref_totalE_UpArrow3;
        [SerializeField] private GameObject _ref_totalE_DownArrow1;
        [SerializeField] private GameObject _ref_totalE_DownArrow2;
        [SerializeField] private GameObject _ref_totalE_DownArrow3;

        /// <summary>
        /// Set by the selection handlers and cleared together by ClearSelectedAircraft; Update
        /// reads one of them each frame.
        /// </summary>
        private Aircraft _ref_selectedAircraft;
        private Aircraft _ref_targetAircraft;

        /// <summary>
        /// Subscribes in Start and unsubscribes in OnDestroy.
        /// </summary>
        private void Start()
        {
            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObject;
            SelectionTargettingController.OnTargettedObjectChanged += HandleTargetObject;
        }

        private void OnDestroy()
        {
            // Removing the same handlers stops the static events from calling this component after
            // it is destroyed.
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObject;
            SelectionTargettingController.OnTargettedObjectChanged -= HandleTargetObject;
        }

        /// <summary>
        /// A null or non-Aircraft selection clears both references, so Update stops refreshing and
        /// the bars keep whatever they last showed.
        /// </summary>
        public void HandleSelectedObject(MonoBehaviour objectSelected)
        {
            if (objectSelected != null)
            {
                if (objectSelected is Aircraft)
                {
                    this._ref_selectedAircraft = objectSelected as Aircraft;
                    // The target is copied from the aircraft at selection time; later target
                    // changes arrive through HandleTargetObject.
                    _ref_targetAircraft = _ref_selectedAircraft.MyTarget;
                }
                else
                {
                    ClearSelectedAircraft();
                }    
            }
            else
            {
                ClearSelectedAircraft();
            }
        }

        /// <summary>
        /// Ignores target changes for any aircraft other than the one selected here; a target that
        /// is not an Aircraft becomes null through the as cast.
        /// </summary>
        public void HandleTargetObject(MonoBehaviour targetObject, MonoBehaviour selectedObject)
        {
            if (selectedObject is Aircraft aircraft && selectedObject as Aircraft == _ref_selectedAircraft)
            {
                if (targetObject != null)
                {
                    this._ref_targetAircraft = targetObject as Aircraft;
                }
                else
                {
                    _ref_targetAircraft = null;
                }
            }
        }

        /// <summary>
        /// Clears the target too, so with _opt_renderEnemy a target from an earlier selection is
        /// not shown.
        /// </summary>
        public void ClearSelectedAircraft()
        {
            this._ref_selectedAircraft = null;
            this._ref_targetAircraft = null;
        }

        /// <summary>
        /// Each frame it builds the energy scale, sizes the bars, then lays out or hides the
        /// planning markers, and finally writes the labels.
        /// </summary>
        private void Update()
        {
            Aircraft aircraft = _ref_selectedAircraft;

            if (_opt_renderEnemy)
            {
                aircraft = _ref_targetAircraft;
            }
            
            if (aircraft != null)
            {
                float energyScale = this._param_maxKineticEnergy;
                if (this._opt_scaleToReferenceSpeed)
                {
                    // The reference mph is divided into m/s, converted from indicated to physics
                    // airspeed, and squared; 0.5·v² is the energy the kinetic line shows as full.
                    float speedMps = FlightModel.IndicatedToPhysicsAirspeed(this._param_referenceSpeedDisplayed_mph / Constants.MpsToMph);
                    energyScale = 0.5f * speedMps * speedMps;
                }

                AircraftPhysicsStates currentStates = aircraft._visibleStates.PhysicsStates;

                float kineticEnergy = currentStates.Energy_Kinetic;
                float potentialEnergy = currentStates.Energy_Potential;
                float totalEnergy = currentStates.Energy_Total;

                // Each energy is expressed in units of the scale; the second and third potential
                // values subtract one and two scales so that each band fills in turn.
                float normalizedTotalEnergy = totalEnergy / energyScale;
                float normalizedKineticEnergy = kineticEnergy / energyScale;
                float normalizedPotentialEnergy = potentialEnergy / energyScale;
                float normalizedPotentialEnergy_2 = (potentialEnergy - energyScale) / energyScale;
                float normalizedPotentialEnergy_3 = (potentialEnergy - 2.0f*energyScale) / energyScale;
                
                // Example with scale 5000, potential 12000 and height 200: band 1 = clamp(2.4·200)
                // = 200, band 2 = clamp(1.4·200) = 200, band 3 = clamp(0.4·200) = 80. Values below
                // zero clamp to 0.
                float totalHeight = Mathf.Clamp(normalizedTotalEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                float kineticHeight = Mathf.Clamp(normalizedKineticEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                float potentialEnergy_1_Height = Mathf.Clamp(normalizedPotentialEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                float potentialEnergy_2_Height = Mathf.Clamp(normalizedPotentialEnergy_2 * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                float potentialEnergy_3_Height = Mathf.Clamp(normalizedPotentialEnergy_3 * this._param_maxLineHeight, 0, this._param_maxLineHeight);

                if (_opt_singleLine)
                {
                    // The speed segment starts where altitude ends, so the column's top sits at
                    // the potential height plus the kinetic height, each clamped separately.
                    Vector3 altitudePoint = Vector3.up * potentialEnergy_1_Height;
                    this._ref_altLine_2.End = altitudePoint;
                    Vector3 speedStartPoint = altitudePoint;
                    Vector3 speedEndPoint = speedStartPoint + Vector3.up * kineticHeight;
                    this._ref_speedLine_2.Start = speedStartPoint;
                    this._ref_speedLine_2.End = speedEndPoint;

                    if (_opt_moveTextWithBars)
                    {
                        // Only y changes; x and z keep each label's layout position.
                        Vector3 newEndTextPos = this._ref_totalEnergyText.transform.localPosition;
                        newEndTextPos.y = speedEndPoint.y;
                        this._ref_totalEnergyText.transform.localPosition = newEndTextPos;
                        
                        newEndTextPos = this._ref_kineticEnergyText.transform.localPosition ;
                        newEndTextPos.y = speedEndPoint.y;
                        this._ref_kineticEnergyText.transform.localPosition = newEndTextPos;
                        
                        newEndTextPos = _ref_potentialEnergyText.transform.localPosition;
                        newEndTextPos.y = altitudePoint.y;
                        this._ref_potentialEnergyText.transform.localPosition = newEndTextPos;
                    }
                }
                else
                {
                    // Total and potential lines grow upward; the kinetic line grows to the right
                    // from its start.
                    Vector3 point = Vector3.up * totalHeight;
                    this._ref_totalEnergyLine.End = point;
                    point = Vector3.right * kineticHeight;
                    this._ref_kineticEnergyLine.End = point;
                    point = Vector3.up * potentialEnergy_1_Height;

                    this._ref_potentialEnergyLine.End = point;
                    if (_opt_use3AltitudeLines)
                    {
                        point = Vector3.up * potentialEnergy_2_Height;
                        this._ref_potentialEnergyLine_2.End = point;
                        point = Vector3.up * potentialEnergy_3_Height;
                        this._ref_potentialEnergyLine_3.End = point;
                    }
                    else
                    {
                        // Fractional part of a scale: 2.4 scales gives 0.4·height. This replaces
                        // the end set on the potential line just above.
                        float simplePotential = normalizedPotentialEnergy % 1 * this._param_maxLineHeight;
                        point = Vector3.up * simplePotential;
                        this._ref_potentialEnergyLine.End = point;
                    }
                }

                // In planning mode, markers show where the plan ends and where the ghost currently
                // is; the else branch hides the same objects.
                if (Airspace.InPlanning())
                {
                    this._ref_altBar_End.enabled = true;
                    this._ref_altBar_Ghost.enabled = true;
                    this._ref_speedBar_End.enabled = true;
                    this._ref_speedBar_Ghost.enabled = true;
                    
                    this._ref_SpeedDeltaArrow_Positioner.SetActive(true);
                    this._ref_AltDeltaArrow_Positioner.SetActive(true);
                    
                    Ghost ghost = aircraft.GhostObject;
                    AircraftPhysicsStates endStates = ghost.FinalFrameStates;
                    AircraftPhysicsStates ghostVisibleState = ghost.VisiblePhysicsStates;

                    // A ghost state equal to the default struct counts as having no ghost data, so
                    // the markers and arrows keep their previous placement.
                    if (!ghostVisibleState.Equals(default(AircraftPhysicsStates)))
                    {
                        float ghostKineticEnergy = ghostVisibleState.Energy_Kinetic;
                        float ghostPotentialEnergy = ghostVisibleState.Energy_Potential;

                        float endPotentialEnergy = endStates.Energy_Potential;
                        
                        // Planned change in total energy from now to the plan's final frame,
                        // measured in arrow steps.
                        float deltaE = endStates.Energy_Total - totalEnergy;
                        float deltaERatio = deltaE / _param_deltaEPerArrow;

                        SetDeltaEnergyArrows(deltaERatio);

                        float endNormalizedKineticEnergy = endStates.Energy_Kinetic / energyScale;
                        float ghostNormalizedKineticEnergy = ghostKineticEnergy / energyScale;

                        float endKineticHeight = Mathf.Clamp(endNormalizedKineticEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                        float ghostKineticHeight = Mathf.Clamp(ghostNormalizedKineticEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);

                        // Half the marker thickness: with height 200 and ratio 0.1, a marker spans
                        // 10 units on each side of its centre.
                        float endMarkerWidth = this._param_maxLineHeight * this._param_barWidthRatio/ 2 ;

                        Vector3 speedMarkerStart = (endKineticHeight - endMarkerWidth) * Vector3.right;
                        Vector3 speedMarkerEnd = (endKineticHeight + endMarkerWidth) * Vector3.right;
                        
                        this._ref_speedBar_End.Start = speedMarkerStart;
                        this._ref_speedBar_End.End = speedMarkerEnd; 

                        //Handle End Bar
                        if ((endStates.Energy_Kinetic - kineticEnergy) > 0)
                        {
                            // A speed gain puts the arrow at the marker's right end, facing right.
                            // No change or a loss puts it at the left end, mirrored in x, with the
                            // negative colour.
                            this._ref_SpeedDeltaArrow_Positioner.transform.localPosition = speedMarkerEnd;
                            this._ref_SpeedDeltaArrow_Positioner.transform.localScale = Vector3.one;
                            this._ref_SpeedDeltaArrow_Shapes.Color = this._param_SpeedArrow_PositiveColor;
                        }
                        else
                        {
                            this._ref_SpeedDeltaArrow_Positioner.transform.localPosition = speedMarkerStart;
                            this._ref_SpeedDeltaArrow_Positioner.transform.localScale = new Vector3(-1,1,1);
                            this._ref_SpeedDeltaArrow_Shapes.Color = this._param_SpeedArrow_NegativeColor;
                        }

                        // The ghost marker uses the ghost's current kinetic energy, with the same
                        // width and clamping as the end marker.
                        Vector3 speedGhostMarkerStart = (ghostKineticHeight - endMarkerWidth) * Vector3.right;
                        Vector3 speedGhostMarkerEnd = (ghostKineticHeight + endMarkerWidth) * Vector3.right;

                        this._ref_speedBar_Ghost.Start = speedGhostMarkerStart;
                        this._ref_speedBar_Ghost.End = speedGhostMarkerEnd;
                        
                        //Set Altitude Markers
                        float endNormalizedPotentialEnergy = endPotentialEnergy / energyScale;
                        float ghostNormalizedPotentialEnergy = ghostPotentialEnergy / energyScale;
                        // Height of one band: the energy scale divided by 9.81 and converted to
                        // feet. Band n's labels span from (n−1) to n of these.
                        float endAltitude = energyScale / 9.81f * Constants.MetersToFeet;
                        
                        Vector3 altitudeScaleStartPoint = this._ref_potentialEnergyLine.transform.localPosition;
                        // Band of the plan's final potential energy. Above one scale is band 2 and
                        // above two scales is band 3; exactly 1 stays band 1, and exactly 2 is
                        // band 2.
                        int altLevel = 1;
                        if (endNormalizedPotentialEnergy > 1)
                        {
                            if (endNormalizedPotentialEnergy > 2)
                            {
                                altLevel = 3;
                            }
                            else
                            {
                                altLevel = 2;
                            }
                        }

                        // Without three lines, every band uses the first line's position, and only
                        // the min/max labels show which band it is.
                        if (this._opt_use3AltitudeLines)
                        {
                            switch(altLevel){case 2:
                                    altitudeScaleStartPoint = this._ref_potentialEnergyLine_2.transform.localPosition;
                                    break;
                                case 3: 
                                    altitudeScaleStartPoint = this._ref_potentialEnergyLine_3.transform.localPosition;
                                    break;
                            }
                        }

                        // Example: at level 2 with a band height of 4000 ft, the labels read 4000
                        // and 8000.
                        float minAlt = (altLevel - 1) * endAltitude;
                        float maxAlt = altLevel * endAltitude;
                        this._ref_altMinText.text = minAlt.ToString("0");
                        this._ref_altMaxText.text = maxAlt.ToString("0");
                        
                        // Moves the marker onto its band's line, so the Start and End set below
                        // are relative to that line.
                        this._ref_altBar_End.transform.localPosition = altitudeScaleStartPoint;
                        
                        
                        // Wrapped after the level is chosen, so the marker sits at its position
                        // within the band; 1.5 scales gives 0.5·height.
                        endNormalizedPotentialEnergy %= 1;
             
                        float endHeight = Mathf.Clamp(endNormalizedPotentialEnergy * this._param_maxLineHeight, 0, this._param_maxLineHeight);
                        
                        Vector3 altitudeMarkerStart =  (endHeight - endMarkerWidth) * Vector3.up;
            
                        Vector3 altitudeMarkerEnd =  (endHeight + endMarkerWidth) * Vector3.up;
                        
                        this._ref_altBar_End.Start = altitudeMarkerStart;
                        this._ref_altBar_End.End = altitudeMarkerEnd;
            
                        // Repeats the band-line choice made above, this time to anchor the
                        // altitude arrow.
                        Vector3 altChangeStartPoint = this._ref_potentialEnergyLine.transform.localPosition;
                        if (this._opt_use3AltitudeLines)
                        {
                            if (altLevel == 2)
                            {
                                altChangeStartPoint = this._ref_potentialEnergyLine_2.transform.localPosition;
                            }
                            else if (altLevel == 3)
                            {
                                altChangeStartPoint = this._ref_potentialEnergyLine_3.transform.localPosition;
                            }
                        }
                        
                        // A planned climb puts the arrow at the marker's top end. Otherwise it
                        // goes at the bottom end, flipped in y, with the negative colour; the band
                        // line's offset is added in both cases.
                        if ((endPotentialEnergy - potentialEnergy) > 0)
                        {
                            Vector3 temp = altitudeMarkerEnd;
                            this._ref_AltDeltaArrow_Positioner.transform.localPosition = altChangeStartPoint + temp;
                            this._ref_AltDeltaArrow_Positioner.transform.localScale = Vector3.one;
                            this._ref_AltDeltaArrow_Shapes.Color = this._param_SpeedArrow_PositiveColor;
                        }
                        else
                        {
                            Vector3 temp = altitudeMarkerStart;
                            this._ref_AltDeltaArrow_Positioner.transform.localPosition = altChangeStartPoint + temp;
                            this._ref_AltDeltaArrow_Positioner.transform.localScale =  new Vector3(1, -1, 1);
                            this._ref_AltDeltaArrow_Shapes.Color = this._param_SpeedArrow_NegativeColor;
                        }
                        
                        // The ghost marker's band line is chosen from the aircraft's current
                        // potential energy, while its height within the band comes from the
                        // ghost's own value.
                        Vector3 altitudeGhostMarkerStart = this._ref_potentialEnergyLine.transform.localPosition;
                        Vector3 altitudeGhostMarkerEnd = this._ref_potentialEnergyLine.transform.localPosition;
                        if (this._opt_use3AltitudeLines && normalizedPotentialEnergy > 1)
                        {
                            if (normalizedPotentialEnergy > 2)
                            {
                                altitudeGhostMarkerStart = this._ref_potentialEnergyLine_3.transform.localPosition;
                                altitudeGhostMarkerEnd = this._ref_potentialEnergyLine_3.transform.localPosition;
                            }
                            else
                            {
                                altitudeGhostMarkerStart = this._ref_potentialEnergyLine_2.transform.localPosition;
                                altitudeGhostMarkerEnd = this._ref_potentialEnergyLine_2.transform.localPosition;
                            }
                        }
                        
                        this._ref_altBar_Ghost.transform.localPosition = altitudeGhostMarkerStart;
                        // Wrapped into one band the same way as the end marker, then clamped and
                        // given the same thickness.
                        ghostNormalizedPotentialEnergy %= 1;
                        float ghostHeight = Mathf.Clamp(ghostNormalizedPotentialEnergy * this._param_maxLineHeight, 0,
                            this._param_maxLineHeight);
                        altitudeGhostMarkerStart = (ghostHeight - endMarkerWidth) * Vector3.up;
                        
                        altitudeGhostMarkerEnd =  (ghostHeight + endMarkerWidth) * Vector3.up;
                        
                        this._ref_altBar_Ghost.Start = altitudeGhostMarkerStart;
                        this._ref_altBar_Ghost.End = altitudeGhostMarkerEnd;
                    }
                }
                else
                {
                    this._ref_altBar_End.enabled = false;
                    this._ref_altBar_Ghost.enabled = false;
                    this._ref_speedBar_End.enabled = false;
                    this._ref_speedBar_Ghost.enabled = false;
                    
                    this._ref_SpeedDeltaArrow_Positioner.SetActive(false);
                    this._ref_AltDeltaArrow_Positioner.SetActive(false);
                    
                    // A ratio of 0 turns off every up and down total-energy arrow.
                    SetDeltaEnergyArrows(0);
                }


                
                // Total energy is shown in thousands with one decimal; the kinetic and potential
                // labels show indicated airspeed in mph and altitude in feet, not energies.
                float totalEnergyDisplayed = totalEnergy / 1000.0f;
                float kineticEnergyDisplayed = FlightModel.IndicatedAirspeed(currentStates.Airspeed) * Constants.MpsToMph;
                float potentialEnergyDisplayed = currentStates.Altitude * Constants.MetersToFeet;

                this._ref_totalEnergyText.text = totalEnergyDisplayed.ToString("0.0") + " E";
                this._ref_kineticEnergyText.text = kineticEnergyDisplayed.ToString("0") + "MPH";
                this._ref_potentialEnergyText.text = potentialEnergyDisplayed.ToString("0") + "FT";
                // Shows the reference speed even when _opt_scaleToReferenceSpeed is off and the
                // scale comes from _param_maxKineticEnergy.
                this._ref_spdMaxText.text = _param_referenceSpeedDisplayed_mph.ToString("0");
            }
        }

        /// <summary>
        /// Lights arrows cumulatively for each whole step of the ratio, after turning the opposite
        /// set off. Example: 2.5 lights up arrows 1 and 2; 0 or −0.5 lights none; exactly 1.0
        /// lights none because the comparisons are strict.
        /// </summary>
        public void SetDeltaEnergyArrows(float deltaERatio)
        {
            if (deltaERatio >= 0)
            {
                this._ref_totalE_DownArrow1.SetActive(false);
                this._ref_totalE_DownArrow2.SetActive(false);
                this._ref_totalE_DownArrow3.SetActive(false);

                if (deltaERatio > 1.0f)
                {
                    this._ref_totalE_UpArrow1.SetActive(true);
                    if (deltaERatio > 2.0f)
                    {
                        this._ref_totalE_UpArrow2.SetActive(true);
                        if (deltaERatio > 3.0f)
                        {
                            this._ref_totalE_UpArrow3.SetActive(true);
                        }
                        else
                        {
                            this._ref_totalE_UpArrow3.SetActive(false);
                        }
                    }
                    else
                    {
                        this._ref_totalE_UpArrow2.SetActive(false);
                        this._ref_totalE_UpArrow3.SetActive(false);
                    }
                }
                else
                {
                    this._ref_totalE_UpArrow1.SetActive(false);
                    this._ref_totalE_UpArrow2.SetActive(false);
                    this._ref_totalE_UpArrow3.SetActive(false);
                }

            }

            // A separate check rather than an else: any non-NaN ratio runs exactly one of the two
            // blocks, and a NaN ratio runs neither, leaving the arrows as they were.
            if (deltaERatio < 0)
            {
                this._ref_totalE_UpArrow1.SetActive(false);
                this._ref_totalE_UpArrow2.SetActive(false);
                this._ref_totalE_UpArrow3.SetActive(false);

                if (deltaERatio < -1.0f)
                {
                    this._ref_totalE_DownArrow1.SetActive(true);
                    if (deltaERatio < -2.0f)
                    {
                        this._ref_totalE_DownArrow2.SetActive(true);
                        if (deltaERatio < -3.0f)
                        {
                            this._ref_totalE_DownArrow3.SetActive(true);        
                        }
                        else
                        {
                            this._ref_totalE_DownArrow3.SetActive(false);
                        }
                    }
                    else
                    {
                        this._ref_totalE_DownArrow2.SetActive(false);
                        this._ref_totalE_DownArrow3.SetActive(false);
                    }
                }
                else
                {
                    this._ref_totalE_DownArrow1.SetActive(false);
                    this._ref_totalE_DownArrow2.SetActive(false);
                    this._ref_totalE_DownArrow3.SetActive(false);
                }
            }
        }
    }
}
