/*
 * Tracks one aircraft part's hit points, status and fluid, moving it through Healthy, Hurt and
 * Destroyed and telling the owning aircraft when it becomes hurt or destroyed. Damage arrives
 * through DamageMe, or through StressMe once the part is hurt, and both paths end in AssessDamage,
 * which checks HP and fluid against the definition's thresholds and calls ForceHurtMe or
 * DestroyMe. AttachToAircraft needs to run before any status change, since that is where the hurt
 * and destroyed delegates gain the handlers those changes invoke directly. The status is read back
 * as a DamageModification for the flight model.
 */
using System;
using UnityEngine;

namespace CyreNor
{
	
	[Serializable]
	public class DamageComponent
	{
		public DamageComponentDefinition _definition;

		/// <summary>
		/// The state is a struct, so GetSimState hands out a copy and changes only take effect
		/// through SetSimState.
		/// </summary>
		private DamageComponentState _state_simulationState; //The logged state of the component as of the most recently computed timestep

		public delegate void OnDestroyed(DamageComponent componentDestroyed);
		public delegate void OnCriticalHurt(DamageComponent componentCriticallyHurt);

		public OnDestroyed DestroyedEvent;
		public OnCriticalHurt CriticalHurtEvent;

		private Aircraft _ref_parentAircraft = null;

		private DamageInfo _state_recentDamageInfo;

		public DamageComponent(DamageComponentDefinition definition)
		{
			_definition = definition;
			_state_simulationState = new DamageComponentState()
			{
				Status = DamageStatus.Healthy,
				HPRemaining = _definition.TotalHP,
				HPAbsorbed = 0f,
				FluidFillRatio = 1f, // start out full
			};
		}

		public DamageComponentState GetSimState()
		{
			return _state_simulationState;
		}

		public void SetSimState(DamageComponentState stateToSet)
		{
			_state_simulationState = stateToSet;
		}

		/// <summary>
		/// Also stores the aircraft that WorldspacePosition_SimState uses to place stress damage.
		/// </summary>
		public void AttachToAircraft(Aircraft parentAircraft)
		{
			_ref_parentAircraft = parentAircraft;

			DestroyedEvent += parentAircraft.ComponentFailureHandler;
			CriticalHurtEvent += parentAircraft.ComponentCriticalHandler;
		}

		public bool IsDestroyed
		{
			get
			{
				return _state_simulationState.Status == DamageStatus.Destroyed;
			}
		}

		/// <summary>
		/// Healthy maps to the all-zero modification and the other statuses to the definition's
		/// presets; an unlisted status returns a default value, which is also all zeros.
		/// </summary>
		public DamageModification GetDamageModification()
		{
			//large switch case on differnet states
			DamageModification modification = new DamageModification();

			switch (_state_simulationState.Status)
			{
				case DamageStatus.Healthy:
					modification = DamageModification.HealthyModification();
					break;
				case DamageStatus.Hurt:
					modification = _definition.HurtModification;
					break;
				case DamageStatus.Destroyed:
					modification = _definition.DestroyedModification;
					break;
				default:
					break;
			}

			return modification;
		}

		/// <summary>
		/// Steps the status one stage on, wrapping from Destroyed back to a fresh Healthy part, and
		/// fires the same events real damage would.
		/// </summary>
		public void OverrideHealth_Cycle()
		{
			switch (_state_simulationState.Status)
			{
				case DamageStatus.Healthy:
					ForceHurtMe();
					break;
				case DamageStatus.Hurt:
					DestroyMe();
					break;
				case DamageStatus.Destroyed:
					MakeMeNew();
					break;
				default:
					break;
			}
		}

		public DamagePartType Type()
		{
			return _definition.PartType;
		}

		/// <summary>
		/// Only a hurt part with a positive mean failure time wears; in a stress mode the matching
		/// load must reach the failure magnitude and be positive. TotalHP 100, HurtHP 40 and
		/// MeanFailureTime 10 s remove 6 HP per second, so 0.6 HP in a 0.1 s step.
		/// </summary>
		public void StressMe(AircraftStressLoads loads, float timestep)
		{
			if(_definition.StatTrackingOnly == false)
			{
				if (_state_simulationState.Status == DamageStatus.Hurt && _definition.MeanFailureTime > 0f)
				{
					// Switch for the correct failure mode
					float appropLoad = 0f;
					bool leakNotStress = false;

					switch (_definition.ModeOfFailure)
					{
						case FailureMode.Pitch:
							appropLoad = loads.PitchLoad;
							break;
						case FailureMode.Roll:
							appropLoad = loads.RollLoad;
							break;
						case FailureMode.Yaw:
							appropLoad = loads.YawLoad;
							break;
						case FailureMode.Throttle:
							appropLoad = loads.EngineLoad;
							break;
						case FailureMode.Leak:
							leakNotStress = true;
							break;
					}

					if (!leakNotStress)
					{
						// If the load is high enough
						if (appropLoad >= _definition.FailureModeMagnitude && appropLoad > 0f)
						{
							float hpDamagedAmount = _definition.StressHPperSec() * timestep;

							DamageInfo thisDamage = new DamageInfo()
							{
								PartType = _definition.PartType,
								DamagePoints = hpDamagedAmount,
								Position = WorldspacePosition_SimState,
								SimTime = SimulationMaster.CurrentSimTime,
								EventType = DamageEventType.Stress
							};

							DamageMe(hpDamagedAmount, thisDamage);
						}
					} 
					
					else
					{
						//if leak requiremnts are satisfied
						float fluidLost = timestep / _definition.MeanFailureTime;
						// A full part empties in MeanFailureTime seconds, so 0.1 s of a 20 s
						// failure time removes 0.005; the clamp keeps the ratio in 0..1, and
						// AssessDamage destroys the part once it reaches 0.
						float newFluidFillRatio = Mathf.Clamp(_state_simulationState.FluidFillRatio - fluidLost, 0f, 1f);
						_state_simulationState.FluidFillRatio = newFluidFillRatio;

						AssessDamage();
					}
				}
			}
		}

		private Vector3 WorldspacePosition_SimState
		{
			get
			{
				// Depends on AttachToAircraft having set the parent.
				return _ref_parentAircraft.LocalOffsetToWorldspace_SimStates(_definition.LocalPositionOnAirplane);
			}
		}

		public void DamageMe(float hitPoints, DamageInfo eventInfoToLog)
		{
			_state_recentDamageInfo = eventInfoToLog;

			// Cleared first so the flag reads true afterwards only if this hit changes the status.
			_state_simulationState.StatusJustFlipped = false;
			_state_simulationState.HPRemaining -= hitPoints;
			_state_simulationState.HPAbsorbed += hitPoints;

			if (ScrambleEngineManager.DrawDebugging)
			{
				Debug.Log(eventInfoToLog.ToString() + "-Component State-\n" + _state_simulationState.ToString());
			}

			AssessDamage();
		}

		public Vector3 GetRecentDamagePosition()
		{
			return _state_recentDamageInfo.Position;
		}

		/// <summary>
		/// Stat-tracking parts only add up HP figures and never change status. A healthy part at 0
		/// HP goes straight to Destroyed; with TotalHP 100 and HurtHP 40 the hurt line is 60 HP
		/// remaining, so a healthy part at 55 HP becomes Hurt. A destroyed part is left alone.
		/// </summary>
		public void AssessDamage()
		{
			if (!_definition.StatTrackingOnly)
			{
				// Based on its HP, decide if status needs to be updated
				switch (_state_simulationState.Status)
				{
					case DamageStatus.Healthy:
						// If Healthy
						// Make sure it is still healthy
						if (_state_simulationState.HPRemaining <= 0f)
						{
							DestroyMe();
						}

						// If just starting to be hurt, promote to hurt
						else if (_state_simulationState.HPRemaining <= _definition.HurtHPRemainingThreshold())
						{
							ForceHurtMe();
						}

						break;

					case DamageStatus.Hurt:
						// Check conditions for destruction
						// 1. HP hits zero
						// 2. Fluid runs out

						bool hpOut = _state_simulationState.HPRemaining <= 0f;
						bool fluidOut = _state_simulationState.FluidFillRatio <= 0f;

						if (hpOut || fluidOut)
						{
							DestroyMe();
						}

						break;

					default:

						break;
				}
			}
		}

		/// <summary>
		/// HPAbsorbed is left as is, so the running damage total survives a repair, and no event
		/// fires.
		/// </summary>
		public void MakeMeNew()
		{
			_state_simulationState.Status = DamageStatus.Healthy;
			_state_simulationState.HPRemaining = _definition.TotalHP;
			_state_simulationState.StatusJustFlipped = true;
			_state_simulationState.FluidFillRatio = 1f;
		}

		public void TryHurtMe()
		{
			if (_state_simulationState.Status == DamageStatus.Healthy)
			{
				ForceHurtMe();
			}
		}

		/// <summary>
		/// Caps HP at the hurt line without raising HP already below it, and fires the hurt event
		/// even if the part was already hurt.
		/// </summary>
		public void ForceHurtMe()
		{
			_state_simulationState.StatusJustFlipped = true;
			float hurtIntoRemaining = _definition.HurtHPRemainingThreshold();

			if(_state_simulationState.HPRemaining > hurtIntoRemaining)
			{
				_state_simulationState.HPRemaining = hurtIntoRemaining;
			}

			_state_simulationState.Status = DamageStatus.Hurt;

			CriticalHurtEvent(this);
		}

		/// <summary>
		/// The flip flag is set on every call, but only the first changes status, zeroes positive
		/// HP and fires the event; negative HP from an overshooting hit is kept.
		/// </summary>
		public void DestroyMe()
		{
			_state_simulationState.StatusJustFlipped = true;
			if (_state_simulationState.Status != DamageStatus.Destroyed)
			{
				_state_simulationState.Status = DamageStatus.Destroyed;
				if(_state_simulationState.HPRemaining > 0f)
				{
					_state_simulationState.HPRemaining = 0f;
				}
				DestroyedEvent(this);
			}
		}
	}
}
