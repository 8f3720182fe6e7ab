using System;
using UnityEngine;

namespace CyreNor
{
	[System.Serializable]
	public struct DebrisDefinition : IPoolObjDefConstraints<DebrisSchema>
	{
		public int _ID;                      // This is the identifier key for every part, and it must be unique
		public DebrisSchema Schema;          // Schema is the ScriptableObject that describes stationary aspects of the debris
		public DebrisSpawnDetails SpawnDetails; // SpawnDetails is the dynamic definition of how this specific debris object spawns
        public int ID
        {
            get { return _ID; }
        }
        public DebrisSchema GetSchema()
        {
            return Schema;
        }
    }

	/// <summary>
	/// Pooled debris piece whose visible transform is driven entirely by its simulation state;
	/// inactive state hides the GameObject.
	/// </summary>
	public class LiveDebris : PoolingObject<DebrisDefinition, DebrisState, DebrisSchema>
	{



		public Vector3 LocalVelocityDeltaScale;

		public int ParentPlaneID { get; protected set; }

		protected DebrisSpawnOffset Offsetter;

        public bool _spawnedThisFrame;

        public DebrisAeroDefinition AeroDef;


        private void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(transform.position, Schema.distanceToDamage);
        }

        /// <summary>
        /// Caches the ID and owning plane ID from the definition so pool lookups need not dig into
        /// the spawn details.
        /// </summary>
        public override void SetDefinition(DebrisDefinition definition)
        {
            _definition = definition;
            _ID = definition.ID;
            ParentPlaneID = definition.SpawnDetails.RefPlaneID;
        }

        /// <summary>
        /// Order matters: the state must be applied before the offsetter is measured, because its
        /// world position depends on this transform.
        /// </summary>
        public override void InitializeLive(DebrisDefinition definitionToSet)
        {
            SetDefinition(definitionToSet);

            DebrisSpawnDetails spawnDetails = definitionToSet.SpawnDetails;
            AeroDef = definitionToSet.Schema.AeroDefinition;

            SetSimState(spawnDetails.InitialState);

            // With a DebrisSpawnOffset child, the root is shifted so the child, not the root,
            // lands on the spawn position and rotation.
            Offsetter = GetComponentInChildren<DebrisSpawnOffset>();
            if (Offsetter != null)
            {
                Transform Offser_t = Offsetter.transform;

                DebrisState simStateChange = _simulationState;

                // Do the reverse on rotation
                simStateChange.Rotation = simStateChange.Rotation * Quaternion.Inverse(Offser_t.localRotation);
                SetSimState(simStateChange);

                // Examine the difference between where you are and where your offsetter is
                Vector3 shouldOffsett = _simulationState.Position - Offser_t.position;

                // Subtract that resulting vector, so that your offsetter is now at your simulation position
                // Example: spawn at (0,0,0), child at (0,1,0) after alignment, so the root moves
                // by (0,-1,0).
                simStateChange.Position += shouldOffsett;

                _simulationState = simStateChange;
                // Re-applied so the transform matches the corrected state the same frame.
                SetSimState(_simulationState);
            }
            _spawnedThisFrame = true;
        }

        public void SetSimState(DebrisState state)
        {
            _simulationState = state;
            AlignToSimState();
        }

        /// <summary>
        /// Deactivation goes through the sim state, so the object hides via UpdateVisuals rather
        /// than being disabled directly.
        /// </summary>
        public void KillMe()
        {
            DebrisState state = _simulationState;   
            state.IsActive = false;
            SetSimState(state);
        }

		/* -- AlignToFinalState --
		 * This function sets the visible state directly from the final entry of the state history.
		 */
		public void AlignToFinalState()
		{
			DebrisState finalState = _stateHistory[_stateHistory.Length - 1];
			_visibleState = finalState;
		}

        public void AlignToSimState()
        {
            SetVisibleState(_simulationState);
            UpdateVisuals();
        }

        public override bool IsAliveInSimStates()
        {
            return _simulationState.IsActive;
        }

        /// <summary>
        /// Position and rotation are only written while active, so a hidden piece keeps its last
        /// transform.
        /// </summary>
        public override void UpdateVisuals()
        {
            if (_visibleState.IsActive)
            {
                gameObject.SetActive(true);

                transform.position = _visibleState.Position;
                transform.rotation = _visibleState.Rotation;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
