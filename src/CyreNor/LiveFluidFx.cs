/*
 * FluidFxDefinition pairs a pool ID with a fluid schema and spawn details. LiveFluidFx is the
 * pooled object for one fluid trail. Awake finds the renderer provider on the same GameObject.
 * SetDefinition caches the plane ID, component ID and offset that FluidFxMaster reads each frame.
 * SetSimState copies the state straight into the visible state and redraws, so what is shown
 * always matches the simulation.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct FluidFxDefinition : IPoolObjDefConstraints<FluidFxSchema>
    {
        public int _ID;
        public FluidFxSchema Schema;
        public FluidFxSpawnDetails SpawnDetails;

        public int ID { get { return _ID; } }

        public FluidFxSchema GetSchema()
        {
            return Schema;
        }
    }

    public class LiveFluidFx : PoolingObject<FluidFxDefinition, FluidFxState, FluidFxSchema>
    {
        [SerializeField]
        private FluidFxRendererProvider _fluidRenderer;

        public int ParentPlaneID { get; protected set; }

        public int RefComponentID { get; protected set; }

        public Vector3 LocalOffsetFromPlane { get; protected set; }

        private void Awake()
        {
            _fluidRenderer = GetComponent<FluidFxRendererProvider>();
            // Without a renderer provider this logs an error and skips Initialize.
            if (_fluidRenderer == null)
            {
                Debug.LogError("Fluid FX cannot find renderer: " + gameObject.name);
                return;
            }

            _fluidRenderer.Initialize();
        }

        public override void InitializeLive(FluidFxDefinition definitionToSet)
        {
            SetDefinition(definitionToSet);
            // The initial state is the one-point history built by RequestFluid.
            SetSimState(definitionToSet.SpawnDetails.InitialState);
        }

        public override void SetDefinition(FluidFxDefinition definition)
        {
            _definition = definition;
            _ID = definition.ID;

            ParentPlaneID = definition.SpawnDetails.RefPlaneID;
            RefComponentID = definition.SpawnDetails.RefDamageComponentID;
            LocalOffsetFromPlane = definition.SpawnDetails.PositionOffsetFromPlane;
        }

        public override bool IsAliveInSimStates()
        {
            return _simulationState.Live;
        }

        public void SetSimState(FluidFxState state)
        {
            _simulationState = state;
            AlignToSimState();
        }

        public void AlignToSimState()
        {
            SetVisibleState(_simulationState);
            UpdateVisuals();
        }

        public override void UpdateVisuals()
        {
            if (_visibleState.Live)
            {
                // The initial state goes along so the renderer can measure the time elapsed since
                // spawn.
                _fluidRenderer.SetState(_visibleState, _definition.SpawnDetails.InitialState);
            }
            else
            {
                _fluidRenderer.Hide();
            }
        }
    }
}
