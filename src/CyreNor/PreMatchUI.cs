/*
 * Builds the pre-match screen once. The progress controller fills the four aircraft containers
 * with icons. Then the pilot list is emptied and refilled with one summary entry for each aircraft
 * in the section controlled by the local player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CyreNor;

namespace CyreNor
{
	public class PreMatchUI : MonoBehaviour
	{
		[SerializeField] private MatchProgressController _progressController;
		[SerializeField] private Transform _rafFightersContainer;
		[SerializeField] private Transform _rafBombersContainer;
		[SerializeField] private Transform _lwFightersContainer;
		[SerializeField] private Transform _lwBombersContainer;
		[SerializeField] private Transform _pilotEntriesContainer;
		[SerializeField] private MatchSummaryPlayerSectionEntry _pilotEntriesPrefab;

		/// <summary>
		/// Set before the work in Start runs, so the icons are built at most once per component.
		/// </summary>
		private bool _createdIcons = false;

		private void Start()
		{
			if (!_createdIcons)
			{
				_createdIcons = true;
				_progressController.CreateAndUpdateAircraftIcons(_rafFightersContainer, _rafBombersContainer, _lwFightersContainer, _lwBombersContainer);
				ClearPilotIcons();
				CreatePilotIcons();
			}
		}
		/// <summary>
		/// Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
		/// and every existing child is removed; the entries created right after are not touched.
		/// </summary>
		private void ClearPilotIcons()
		{
			for (int i = 0; i < _pilotEntriesContainer.childCount; i++)
			{
				Destroy(_pilotEntriesContainer.GetChild(i).gameObject);
			}
		}
		private void CreatePilotIcons()
		{
			// This takes the first section whose controlling player is the local player. If there
			// is no such section, FirstOrDefault returns null and no pilot entries are created.
			var playerSection = Airspace.AllSections().FirstOrDefault(section => section._ControllingPlayer is LocalPlayerManager);
			if (playerSection == null)
			{
				return;
			}
			List<Aircraft> aircraftInPlayerSection = playerSection._Planes;
			for (int i = 0; i < aircraftInPlayerSection.Count; i++)
			{
				var playerEntry = Instantiate(_pilotEntriesPrefab, _pilotEntriesContainer);
				Aircraft aircraft = aircraftInPlayerSection[i];
				playerEntry.Initialise(aircraft, true);
			}
		}
	}
}
