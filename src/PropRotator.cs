/*
 * Spins propeller transforms from the aircraft's physics time, but only while the engine's damage
 * component is not destroyed. Start finds the first damageable component whose part type matches
 * the configured engine type and stores its index. If there is no aircraft or no match, it logs an
 * error and disables itself, so Update never runs with an invalid index. Because the angle is
 * computed from the time value rather than added up frame by frame, it depends only on the time it
 * is given. The two step methods instead rotate incrementally by the frame's delta time.
 */
using CyreNor;
using System.Collections.Generic;
using UnityEngine;

public class PropRotator : MonoBehaviour
{
    //Define these in inspector to apply propeller rotation
    public List<Transform> propellerTransforms;
    public float propellerSpeed;

    // Parameters
    [SerializeField] private Aircraft _ref_parentAircraft;
    [SerializeField] private DamagePartType _param_parentEngineType;
    /// <summary>
    /// A value of -1 means no engine component was found. Start disables the component in that
    /// case.
    /// </summary>
    int _state_parentEngineComponentIdx = -1;

    //Vector to rotate props aorund, mainly used for debugging
    public Vector3 rotationVector = new Vector3(0,0,1);

    private void Start(){
        bool success = true;
        if (_ref_parentAircraft != null)
        {
            var damageComponents = _ref_parentAircraft._damageableComponents;

            for (int i = 0; i < damageComponents.Count; i++)
            {
                // The first component whose type matches wins, so any later matching parts are
                // ignored.
                if (damageComponents[i]._definition.PartType == _param_parentEngineType)
                {
                    _state_parentEngineComponentIdx = i;
                    break;
                }
            }

            if (_state_parentEngineComponentIdx < 0)
            {
                Debug.LogError($"{gameObject.name} Prop Rotator did not find damage part of type: {_param_parentEngineType.ToString()}");
                success = false;
            }
        }
        else
        {
            Debug.LogError($"{gameObject.name} Prop Rotator does not have a Parent Aircraft assigned");
            success = false;
        }

        if (!success)
        {
            // Disabling the component stops Unity from calling Update.
            this.enabled = false;
        }
    }
    void Update()
    {
        AircraftGameplayStates gameplayState = _ref_parentAircraft._visibleStates;
        AircraftDamageState damageState = gameplayState.DamageStates;

        // If the component states have not been filled yet, the frame is skipped and the
        // propellers hold their last pose.
        if (damageState.ComponentStates != null)
        {
            // This indexes ComponentStates with a position found in _damageableComponents, so it
            // expects both lists to use the same order.
            bool hasValidDamageState = damageState.ComponentStates[_state_parentEngineComponentIdx].Status != DamageStatus.Destroyed;
            float streamTime = gameplayState.PhysicsStates.Time;

            if (hasValidDamageState)
            {
                RenderPropToTime(streamTime);
            }
        }
    }

    public void RenderPropToTime(float time)
    {
        // For example, a propellerSpeed of 720 and a time of 0.5 give 360 degrees around
        // rotationVector, which is the Z axis by default.
        float propRotZ = propellerSpeed * time;
        Vector3 propRotVec = rotationVector * propRotZ;

        foreach (var prop in propellerTransforms)
        {
            // This overwrites the local rotation outright, so every propeller gets the same
            // absolute angle regardless of its previous pose.
            prop.localRotation = Quaternion.Euler(propRotVec);
        }
    }

    public void RotateStepForward(){
        foreach (var item in propellerTransforms)
        {
            // Rotates relative to the current pose and scales by Time.deltaTime, so the result
            // depends on when and how often this is called.
            item.Rotate(rotationVector * propellerSpeed * Time.deltaTime);
        }
    }

    public void RotateStepBackward(){
        foreach (var item in propellerTransforms)
        {
            item.Rotate(rotationVector * -propellerSpeed * Time.deltaTime);
        }
    }
}
