/*
 * Defines a pooled bailed pilot: a definition holding its ID, schema and spawn details, a
 * per-frame state with two countdown timers, and the component that applies a definition and shows
 * the visible state. The pool system advances these states; this component only reads them for
 * display and animation.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct BailedPilotDefinition : IPoolObjDefConstraints<BailedPilotSchema>
    {
        public int _ID;
        public BailedPilotSchema Schema;
        public BailedPilotSpawnDetails SpawnDetails;

        public int ID
        {
            get
            {
                return _ID;
            }
        }

        public BailedPilotSchema GetSchema()
        {
            return Schema;
        }
    }

    [Serializable]
    public struct BailedPilotState
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Quaternion Orientation;
        public bool IsActive;
        public float RemainingBailTime;
        public float TimeFromSpawn;
        public bool IsDead;
        public float RemainingChuteTime;

        public bool IsBailed
        {
            get
            {
                // Becomes true once the bail countdown reaches zero. Before that, the simulation
                // keeps the pilot riding with the aircraft.
                return RemainingBailTime <= 0;
            }
        }

        public bool IsChuted
        {
            get
            {
                // True once the chute countdown reaches zero or below.
                return RemainingChuteTime <= 0;
            }
        }

        public bool IsInPlay
        {
            get
            {
                // In play only while active, alive and with the chute timer still above zero.
                return IsActive && !IsChuted && !IsDead;
            }
        }
    }

    public class BailedPilot : PoolingObject<BailedPilotDefinition, BailedPilotState, BailedPilotSchema>
    {
        private GameObject _chuteGraphics;
        private BailedPilotAnimationSetter _ref_animationSetter;
        private BailedPilotAeroDefinition _aeroDefinition;

        public BailedPilotAeroDefinition AeroDefinition { get => _aeroDefinition; }

        private void Awake()
        {
            _ref_animationSetter = GetComponentInChildren<BailedPilotAnimationSetter>();
        }

        public override void InitializeLive(BailedPilotDefinition definitionToSet)
        {
            SetDefinition(definitionToSet);
        }

        public override bool IsAliveInSimStates()
        {
            return _simulationState.IsActive;
        }

        /// <summary>
        /// Caches the aero definition, copies the ID, resets the simulation state to the spawn's
        /// initial state and passes the chute animation start time to the animation setter. It
        /// relies on Awake having already found that setter.
        /// </summary>
        public override void SetDefinition(BailedPilotDefinition definition)
        {
            _definition = definition;
            _aeroDefinition = definition.Schema.AeroDefinition;

            _ID = definition._ID;

            SetSimulationState(_definition.SpawnDetails.InitialState);

            _ref_animationSetter.ChuteAnimationStartTime = definition.SpawnDetails.ChuteAnimationStartTime;
            return;
        }

        public override void UpdateVisuals()
        {
            bool setActive = false;
            // Shown only while active and out of the aircraft. Both checks read _visibleState, not
            // the simulation state.
            if (_visibleState.IsActive && _visibleState.IsBailed)
            {
                setActive = true;

                transform.position = _visibleState.Position;
                transform.rotation = _visibleState.Orientation;
            }
            gameObject.SetActive(setActive);

            // Animation time is pushed on every call, even while the object is hidden.
            _ref_animationSetter.RenderMasterAnimationTime(_visibleState.TimeFromSpawn);
        }
    }
}
