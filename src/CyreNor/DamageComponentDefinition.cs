/*
 * Editor asset describing one kind of damageable part: its HP budget, how hurt and destroyed
 * states alter the flight model, and how it wears under load or leaks once hurt. DamageComponent
 * reads these values at run time; the two methods derive the hurt threshold and the stress damage
 * rate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
	[CreateAssetMenu(fileName = "NewDamageDefinition", menuName = "Scramble/Damage Definition")]
	public class DamageComponentDefinition : ScriptableObject
	{
		public DamagePartType PartType;
		public string PartName;

		public bool StatTrackingOnly = false;

		public DamageModification HurtModification;
		public DamageModification DestroyedModification;

		public float TotalHP;
		public float HurtHP;

		public float FailureModeMagnitude; // The threshold of load for permanent damage to occur
		public float MeanFailureTime; // Time to failure under the FailureMode
		public FailureMode ModeOfFailure;

		public List<DamagePartType> HurtDependencies;
		public List<DamagePartType> FuelDependencies;

		// Switches for specific damage behaviours
		public bool Explosive;
		public bool CanLeakFluid;
		public bool CanSmoke;

		public FluidFxSchema FluidSchema;

		public Vector3 LocalPositionOnAirplane;

		/// <summary>
		/// Only the four wing and wing-root part types count as fuel sources.
		/// </summary>
		public bool IsFuelSource
		{
			get
			{
				bool componentIsFuelSource = false;
				switch (PartType)
				{
					case DamagePartType.Wing_Left:
						componentIsFuelSource = true;
						break;
					case DamagePartType.Wing_Right:
						componentIsFuelSource = true;
						break;
					case DamagePartType.Wing_Root_L:
						componentIsFuelSource = true;
						break;
					case DamagePartType.Wing_Root_R:
						componentIsFuelSource = true;
						break;
					default:
						break;
				}

				return componentIsFuelSource;
			}
		}

		/// <summary>
		/// Divides by MeanFailureTime; StressMe only calls this when that value is positive.
		/// </summary>
		public float StressHPperSec()
		{
			return (TotalHP - HurtHP) / MeanFailureTime;
		}

		public float HurtHPRemainingThreshold()
		{
			return TotalHP - HurtHP;
		}
	}
}
