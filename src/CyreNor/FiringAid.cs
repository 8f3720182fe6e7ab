/*
 * Draws a firing aid for the selected aircraft while the airspace is in preview and that aircraft
 * is commanding its guns. It shows a dashed gun line from its ghost's most recent predicted state
 * and a fainter line from the ghost's final predicted state. When the aircraft has a target,
 * concentric discs are drawn at the computed intercept point. Selection changes and the UI master
 * update event only set fields; Update reads them each frame, places and colours the objects, then
 * enables or disables them all from two flags.
 */
using System.Collections.Generic;
using Rewired;
using CyreNor.Events;
using Shapes;
using UnityEngine;

namespace CyreNor
{
public class FiringAid : MonoBehaviour {
    [Header("Prefabs")] 
    public Disc TargetAimpointPrefab;
    public Line GunAimLinePrefab;
    public Line FinalFrameAimLinePrefab;
    private Line _gunAimLine;
    private Line _finalFrameAimLine;



    [Header("Object References")] 
    private List<Disc> _aimpointDiscList = new List<Disc>();
    [SerializeField] private float _gunLineLength = 500f;
    [SerializeField] private float _gunAnimFrequency = 2f;
    [SerializeField] private float _finalFrameAlphaRatio = 0.4f;
    [SerializeField] private float _discRadiusIncrement = 5f;
    [SerializeField] private int _discCount = 3;

    [SerializeField] private float _goodSolutionRotation_Hz = 2f;

    /// <summary>
    /// Starts true so the aid can draw before the first UI master update; afterwards it mirrors
    /// whether world UI is allowed.
    /// </summary>
    private bool _masterRenderOverride = true;

    [Header("Options")]
    [SerializeField] private bool _opt_finalFrameLineInGhostViewOnly = false;
    
    private Aircraft _selectedAircraft;

    [Header("Parameters")]
    [SerializeField]
    [ColorUsage(true, true)]
    private Color _defaultColor;
    [SerializeField]
    [ColorUsage(true, true)]
    private Color _goodSolutionColor;
    
    private Vector3 _aimpointInSpace;

    void Start() {
        Events.EventAggregator.Listen(this, EventDef.UIMasterUpdate, UpdateMasterRender);
        // Removing the handler before adding it keeps a repeated Start from registering it twice
        // on the static event.
        SelectionTargettingController.OnSelectedObjectChanged -= SetSelectedAircraft;
        SelectionTargettingController.OnSelectedObjectChanged += SetSelectedAircraft;

        for (int i = 0; i < _discCount; i++) {
            Disc newDisc = Instantiate(TargetAimpointPrefab, transform);
            newDisc.enabled = false;
            
            _aimpointDiscList.Add(newDisc);
        }
        
        _gunAimLine = Instantiate(GunAimLinePrefab, this.transform);
        _gunAimLine.enabled = false;

        _finalFrameAimLine = Instantiate(FinalFrameAimLinePrefab, this.transform);
        _finalFrameAimLine.enabled = false;
    }

    /// <summary>
    /// Any selection that is not an Aircraft, including null, clears the selection so the aid stops
    /// drawing.
    /// </summary>
    private void SetSelectedAircraft(MonoBehaviour selectedObject) {
        _selectedAircraft = null;

        if (selectedObject is Aircraft) {
            _selectedAircraft = selectedObject as Aircraft;
        }
    }
    
    private void UpdateMasterRender()
    {
        _masterRenderOverride = UIMaster.Instance().CheckAllowWorldUI();
    }

    void Update() {
        // Both flags start false and are only raised deep inside the checks below, so any failed
        // condition hides every object in the loop at the end.
        bool discRender = false;
        bool gunlineRender = false;
        
        if (Airspace.GetMode() == AirspaceMode.Preview) {
            if (_masterRenderOverride) {
                if (_selectedAircraft != null) {
                    if (_selectedAircraft.ControlInputCommands.FireGuns) {
                        gunlineRender = true;

                        float dt = Time.deltaTime;
                        Ghost ghost = _selectedAircraft.GhostObject;
                        // The current lines read the ghost's most recent predicted state, while
                        // the final-frame line uses the last entry of the same prediction array.
                        int i = ghost.MostRecentIndex;
                        int finalIndex = ghost.GameplayStatesPredicted.Length - 1;

                        AircraftGameplayStates ghostState = ghost.GameplayStatesPredicted[i];

                        Vector3 pos = ghostState.PhysicsStates.Position;
                        Vector3 forward = ghostState.PhysicsStates.Forward_Aero();
                        Quaternion quat = ghostState.PhysicsStates.AerodynamicQuaternion;
                        float currentSpeed = ghostState.PhysicsStates.Airspeed;

                        float new_InitialAirspeed = FlightModel.RatioToAirspeed(_selectedAircraft.Weapons[0].BulletDefinition.InitialAirspeedRatio);
                        // Bullet speed is the ghost's airspeed plus the muzzle airspeed of the
                        // first weapon only, converted from its ratio by the flight model.
                        float new_bulletSpeed = currentSpeed + new_InitialAirspeed;
                        
                        _gunAimLine.transform.position = pos;
                        _gunAimLine.transform.rotation = quat;
                        // The end lies along local forward, so once the transform takes the
                        // ghost's position and aerodynamic rotation, the line runs _gunLineLength
                        // ahead along that heading.
                        _gunAimLine.End = Vector3.forward * _gunLineLength;
                        // Scroll speed scales with frame time: for example, a frequency of 2 at
                        // 0.016 s per frame moves the dashes by 0.032 per frame.
                        float deltaOffset = _gunAnimFrequency * dt;
                        
                        float offset = _gunAimLine.DashOffset + deltaOffset;
                        // Subtracting 100 once the offset passes 100 keeps the accumulated value
                        // bounded as frames pass.
                        if (offset > 100f)
                            offset -= 100f;
                        
                        _gunAimLine.DashOffset = offset;
                        _gunAimLine.Color = _defaultColor;
                        
                        
                        
                        AircraftGameplayStates ghostEndState = ghost.GameplayStatesPredicted[finalIndex];

                        Vector3 finalPos = ghostEndState.PhysicsStates.Position;
                        Quaternion finalQuat = ghostEndState.PhysicsStates.AerodynamicQuaternion;
                        
                        Vector3 finalEnd = Vector3.forward * _gunLineLength;
                        
                        _finalFrameAimLine.transform.position = finalPos;
                        _finalFrameAimLine.transform.rotation = finalQuat;
                        
                        _finalFrameAimLine.End = finalEnd;
                        
                        

                        Color finalFrameColor = _defaultColor;
                        // Only alpha is scaled: alpha 1 with a ratio of 0.4 gives 0.4, so the
                        // final-frame line is a fainter copy of the gun line.
                        finalFrameColor.a *= _finalFrameAlphaRatio;
                        
                        _finalFrameAimLine.Color = finalFrameColor;
                        


                        if (_selectedAircraft.MyTarget != null) {
                            // Index i is the shooter's most recent prediction index, reused on the
                            // target's ghost so both positions come from the same predicted step.
                            AircraftGameplayStates targetGhostState = _selectedAircraft.MyTarget.GhostObject.GameplayStatesPredicted[i];
                            
                            Vector3 targetPos = targetGhostState.PhysicsStates.Position;
                            Vector3 targetVelocity = targetGhostState.PhysicsStates.Velocity;
                            _aimpointInSpace = EngagementDefinition.CalcInterceptPosition(targetPos, targetVelocity, pos, new_bulletSpeed);

                            float aimingError = EngagementDefinition.AimingError(pos, forward, _aimpointInSpace);

                            // A negative aiming error counts as out of bounds, so no disc can take
                            // the good-solution colour.
                            bool inErrorBounds = (aimingError >= 0f);
                            
                         
                            // Cleared once a disc is highlighted, so at most one disc, the
                            // smallest whose radius exceeds the error, gets the good colour and
                            // scrolls.
                            bool goodSolutionColorSet = true;
                            
                            for (int index = 0; index < _aimpointDiscList.Count; index++) 
                            {
                                Disc disc = _aimpointDiscList[index];
                                
                                // Radii grow linearly: with an increment of 5 and three discs they
                                // are 5, 10 and 15. An error of 7 fails the first disc, highlights
                                // the 10 disc and leaves the 15 disc in the default colour.
                                float radiusMult = _discRadiusIncrement * (1 + index);
                                
                                disc.transform.position = _aimpointInSpace;
                                disc.Radius = radiusMult;
                            

                                if(goodSolutionColorSet && (inErrorBounds && (aimingError < radiusMult)))
                                {
                                    disc.Color = _goodSolutionColor;
                                    
                                    var offset_Good = disc.DashOffset + (_goodSolutionRotation_Hz * dt);
                                    
                                    if (offset_Good > 100f)
                                        offset_Good -= 100f;

                                    disc.DashOffset = offset_Good;

                                    goodSolutionColorSet = false;
                                }
                                else
                                {
                                    disc.Color = _defaultColor;
                                }
                            }

                            discRender = true;
                        }
                    }
                }
            }
        }

        for (int index = 0; index < _aimpointDiscList.Count; index++) 
        {
            _aimpointDiscList[index].enabled = discRender;
        }

        _gunAimLine.enabled = gunlineRender;
        
        // With the ghost-view option off, the final-frame line follows the gun line alone; with it
        // on, the game camera must also be viewing the ghost.
        bool isUsableGhostPerspective = true;
        
        if(_opt_finalFrameLineInGhostViewOnly)
        {
            isUsableGhostPerspective = ScrambleEngineManager.ScrambleCam_Game.IsViewingGhost;
        }
        
        var renderState = gunlineRender && isUsableGhostPerspective;

        _finalFrameAimLine.enabled = renderState;
        
        
    }
    
    
}
}
