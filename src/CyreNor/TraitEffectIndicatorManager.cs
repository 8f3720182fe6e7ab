/*
 * Spawns trait effect indicators when damage is dealt. One damage event can yield an extra-damage
 * marker when its projectile buff is positive, an extra-defense marker when the damaged plane has
 * active defensive effects, or both. Markers are stored by damaged plane ID, hidden when the
 * selection stops being an aircraft, and destroyed when a planning phase starts.
 */
using CyreNor.Events;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
	public class TraitEffectIndicatorManager : MonoBehaviour
	{
		/// <summary>
		/// Keyed by damaged plane ID; each list only grows until ClearIcons empties the dictionary.
		/// </summary>
		private Dictionary<int, List<TraitEffectIndicator>> aircraftEffectsDictionary = new Dictionary<int, List<TraitEffectIndicator>>();

		[Header("References")]
		[SerializeField] private TraitEffectIndicator _extraDamageIndicatorPrefab;
		[SerializeField] private TraitEffectIndicator _extraDefenseIndicatorPrefab;
		[SerializeField] private Transform _indicatorsContainer;
		
		void Start()
		{
			EventAggregator.Listen<DamageStatItem>(this, EventDef.DamageDealt, CheckForTraitDamageIndicators);
			SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedAircraftChanged;
			EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, ClearIcons);
		}

		void OnDestroy()
		{
			SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedAircraftChanged;
		}

		private void ClearIcons()
		{
			// Destroy is deferred, so the index loop covers every child. The dictionary entries
			// are cleared as well.
			for(int i = 0; i < _indicatorsContainer.childCount;i++)
			{
				Destroy(_indicatorsContainer.GetChild(i).gameObject);
			}
			aircraftEffectsDictionary.Clear();
		}

		private void HandleSelectedAircraftChanged(MonoBehaviour newSelectedObject)
		{
			// Selecting an aircraft does nothing here, so markers hidden by an earlier deselection
			// stay hidden.
			if (!(newSelectedObject is Aircraft))
			{
				DeactivateAllIcons();
				return;
			}
		}
		private void DeactivateAllIcons()
		{
			foreach(var effectsList in aircraftEffectsDictionary.Values)
			{
				foreach(var effectsBit in effectsList)
				{
					effectsBit.gameObject.SetActive(false);
				}
			}
		}
		private void CheckForTraitDamageIndicators(DamageStatItem damageItem)
		{
			// A zero or negative buff spawns no damage marker.
			if(damageItem.ProjectileBuff.Value > 0f)
			{
				var indicator = Instantiate(_extraDamageIndicatorPrefab, _indicatorsContainer);
				indicator.gameObject.SetActive(true);
				// Records the current turn frame as the marker's start.
				indicator.SetData(damageItem.DamagedPlaneID);
				if (!aircraftEffectsDictionary.ContainsKey(damageItem.DamagedPlaneID))
				{
					aircraftEffectsDictionary.Add(damageItem.DamagedPlaneID, new List<TraitEffectIndicator>());
				}
				aircraftEffectsDictionary[damageItem.DamagedPlaneID].Add(indicator);
			}
			// Checked separately from the damage buff, using the plane's defensive effects at the
			// moment the event arrives.
			if (Airspace.GetPlaneByID(damageItem.DamagedPlaneID).GetActiveDefensiveEffects().Count > 0)
			{
				var indicator = Instantiate(_extraDefenseIndicatorPrefab, _indicatorsContainer);
				indicator.gameObject.SetActive(true);
				indicator.SetData(damageItem.DamagedPlaneID);
				if (!aircraftEffectsDictionary.ContainsKey(damageItem.DamagedPlaneID))
				{
					aircraftEffectsDictionary.Add(damageItem.DamagedPlaneID, new List<TraitEffectIndicator>());
				}
				aircraftEffectsDictionary[damageItem.DamagedPlaneID].Add(indicator);
			}
		}


	
	}
}
