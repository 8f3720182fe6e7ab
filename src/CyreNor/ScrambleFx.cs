/*
 * ScrambleFxDefinition pairs a pool ID with an effect schema and spawn details. ScrambleFx is the
 * pooled object for one particle effect. Awake takes manual control of all child particle systems:
 * no play on awake, auto random seed off, paused. UpdateVisuals places the object at the visible
 * state and re-simulates every system from the start to the state's particle time. The look
 * therefore follows only that time and does not depend on frame-by-frame playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
	[Serializable]
	public struct ScrambleFxDefinition : IPoolObjDefConstraints<ScrambleFxSchema>
	{
		public int _ID;
		public ScrambleFxSchema Schema;
		public ScrambleFxSpawnDetails SpawnDetails;

		public int ID { get { return _ID; } }

		public ScrambleFxSchema GetSchema()
		{
			return Schema;
		}
	}

	public class ScrambleFx : PoolingObject<ScrambleFxDefinition, FxState, ScrambleFxSchema>
	{
		/// <summary>
		/// Set by InitializeLive and cleared by FxMaster.SimulateFrame on its first pass, which
		/// delays movement by one frame.
		/// </summary>
		public bool SpawnedThisFrame = false;
        public List<ParticleSystem> _particleSystems { get; protected set; }

        public int FirstFrame { get; protected set; }

        public float DeathFrame { get; protected set; }

        public override void SetDefinition(ScrambleFxDefinition definition)
        {
            _definition = definition;
            ScrambleFxSpawnDetails spawnDetails = _definition.SpawnDetails;
            FirstFrame = spawnDetails.FirstFrame;
            DeathFrame = spawnDetails.DeathFrame;
            _ID = _definition._ID;
        }

        private void Awake()
		{
			_particleSystems = new List<ParticleSystem>();
			_particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());

			foreach (ParticleSystem ps in _particleSystems)
			{
				var main = ps.main;
				main.playOnAwake = false;

				ps.Stop();
				ps.useAutoRandomSeed = false;
				ps.Play();
				// The systems are left paused, so they only advance through SetParticleTime.
				ps.Pause(false);
			}
		}

		public override void InitializeLive(ScrambleFxDefinition definitionToSet)
		{
			SetDefinition(definitionToSet);

			FxState startState = definitionToSet.SpawnDetails.InitialState;

			SetSimulationState(startState);

			SpawnedThisFrame = true;
		}

		public void KillMe()
		{
			// Kills the effect from what is currently shown, keeping its position and time but
			// marking it not alive.
			FxState nextState = _visibleState;
			nextState.IsAlive = false;
			SetSimulationState(nextState);
		}

		public override bool IsAliveInSimStates()
		{
			return _simulationState.IsAlive;
		}

		public override void UpdateVisuals()
		{
			if(_visibleState.IsAlive)
			{
				transform.position = _visibleState.Position;
				transform.rotation = _visibleState.Rotation;
				// Activates only when needed, because a dormant pooled effect is inactive.
				if(!gameObject.activeInHierarchy)
				{
					gameObject.SetActive(true);
				}

				SetParticleTime(_visibleState.ParticleTime);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void SetParticleTime(float time)
		{
			for (int i = 0; i < _particleSystems.Count; i++)
			{
				_particleSystems[i].Play(false);
				// restart: true rewinds before simulating, so each call fast-forwards from zero to
				// the given time.
				_particleSystems[i].Simulate(time, false, restart: true);
			}
		}
	}
}
