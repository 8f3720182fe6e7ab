/*
 * Groups air sections and gives flat lists of their aircraft. AllPlanes joins each section's
 * planes in section order, and LivePlanes and UnresolvedPlanes filter that list by each plane's
 * sim-state flags. AddSection creates the section list on first use and ignores duplicates.
 * ClearFormation unassigns each section's controlling player, destroys its plane objects and
 * empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
	public class AirFormation
	{
		public List<AirSection> _Sections { get; protected set; }
		
		public List<Aircraft> AllPlanes()
		{
			List<Aircraft> allPlanes = new List<Aircraft>();

			// Creating the list on first call means a formation with no sections returns an empty
			// list instead of the foreach throwing on null.
			if (_Sections == null)
				_Sections = new List<AirSection>();

			foreach (AirSection section in _Sections)
			{
				allPlanes.AddRange(section._Planes);
			}

			return allPlanes;
		}
		
		public List<Aircraft> LivePlanes()
		{
			List<Aircraft> allPlanes = AllPlanes();
			List<Aircraft> livePlanes = new List<Aircraft>();

			foreach (Aircraft plane in allPlanes)
			{
				if (plane.IsAlive_SimStates)
				{ livePlanes.Add(plane); }
			}

			return livePlanes;
		}
		
		public List<Aircraft> UnresolvedPlanes()
		{
			List<Aircraft> allPlanes = AllPlanes();
			List<Aircraft> livePlanes = new List<Aircraft>();

			foreach (Aircraft plane in allPlanes)
			{
				if (plane.IsUnresolved_SimStates)
				{ livePlanes.Add(plane); }
			}

			return livePlanes;
		}
		
		public void ClearFormation()
		{
			if (_Sections != null)
			{
				// Walks backwards so RemoveAt(i) never shifts an index still to be visited; null
				// entries are skipped and stay in the list.
				for (int i = _Sections.Count - 1; i > -1; i--)
				{
					AirSection section = _Sections[i];
					if (section == null)
						continue;

					if (section._ControllingPlayer != null)
						section._ControllingPlayer.UnassignSection(section);

					for (int j = section._Planes.Count - 1; j > -1; j--)
					{ UnityEngine.Object.Destroy(section._Planes[j].gameObject); }

					_Sections.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Counts only live planes, not everything AllPlanes returns.
		/// </summary>
		public int PlaneCount()
		{ return LivePlanes().Count; }
		
		
		public void AddSection(AirSection sectionToAdd)
		{
			if (_Sections != null)
			{
				if (!_Sections.Contains(sectionToAdd))
					_Sections.Add(sectionToAdd);
			}
			else
			{
				_Sections = new List<AirSection>();
				_Sections.Add(sectionToAdd);
			}
		}
		
		public void RemoveSection(AirSection sectionToRemove)
		{
			if (_Sections.Contains(sectionToRemove))
				_Sections.Remove(sectionToRemove);
		}
	}
}
