/*
 * Represents one squadron section. On construction it gets a parent transform from Airspace and
 * registers itself there. It stores the controlling player only as an ID and resolves the
 * PlayerManager through the player model on every read. Planes usually arrive through SpawnPlane:
 * it instantiates a prefab under that transform, applies an optional livery, then calls AddPlane,
 * which stamps the section, air force, squadron ID and a new airspace ID onto the plane's data.
 * LivePlanes filters by the current airspace mode. SortPlanes reorders planes by their sideways
 * offset from the first plane.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace CyreNor
{
	[Serializable]
	public class AirSection
	{
		#region AirForce
		[SerializeField] // Make this serializable:
		public AirForceType _AirForce { get; protected set; }
		#endregion

		#region Planes
		public List<Aircraft> _Planes { get; protected set; }
		#endregion
		
		#region Color
		public PaletteScriptableObject _ColorPalette { get; protected set; }
		#endregion

		#region Controlling Player
		public static event Action<AirSection> OnControllingPlayerSet;

		[SerializeField] public int _ControllingPlayerID { get; protected set; }

		/// <summary>
		/// Resolved from _ControllingPlayerID on each access rather than stored, so changing the ID
		/// changes what this returns.
		/// </summary>
		public PlayerManager _ControllingPlayer 
		{
			get { return ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_ControllingPlayerID); }
		}
		#endregion

		#region SquadronID
		[SerializeField] public string _SquadronID { get; protected set; }
		#endregion

		#region E Bools
		public bool _IsSinglePlayerSection { get; protected set; }

		public bool _IsPlayableInMultiplayer { get; protected set; }
		#endregion
		
		#region Airspace / Transform
		public Transform _GameTransform { get; protected set; }
		#endregion

		public AirSection(AirForceType airForce, string squadronID)
		{
			_AirForce = airForce;
			_SquadronID = squadronID;
			_Planes = new List<Aircraft>();
			// The parent transform is requested under a name built from the squadron ID, e.g. ID 3
			// gives "AirSection 3".
			_GameTransform = Airspace.Instance().GetSectionParent("AirSection " + _SquadronID);
			Airspace.AddSection(this);
		}
		
		/// <summary>
		/// Does the same setup as the two-argument constructor and also sets the two mode flags,
		/// which otherwise keep their default of false.
		/// </summary>
		public AirSection(AirForceType airForce, string squadronID, bool isSinglePlayerSection, bool isPlayableInMultiplayer)
		{
			_AirForce = airForce;
			_SquadronID = squadronID;
			_Planes = new List<Aircraft>();
			_GameTransform = Airspace.Instance().GetSectionParent("AirSection " + _SquadronID);
			Airspace.AddSection(this);

			_IsSinglePlayerSection = isSinglePlayerSection;
			_IsPlayableInMultiplayer = isPlayableInMultiplayer;
		}
		
		/// <summary>
		/// Reads only the first plane, so a mixed section reports that plane's type; an empty
		/// section reports Spitfire.
		/// </summary>
		public AirframeType _AirframeType
		{
			get
			{
				if (_Planes.Count > 0)
				{ return _Planes[0].info.airframeType; }
				
				return AirframeType.Spitfire;
			}
		}
		
		public List<Aircraft> LivePlanes()
		{
			List<Aircraft> livePlanes = new List<Aircraft>();
			foreach (Aircraft plane in _Planes)
			{
				// The mode is read per plane. Edit counts every plane, Review uses the
				// review-alive flag, and Preview, Live and Observe use the sim-state flag; any
				// other mode adds nothing.
				switch (Airspace.GetMode())
				{
					case AirspaceMode.Edit:
						livePlanes.Add(plane);
						break;
						
					case AirspaceMode.Review:
						if (plane.IsAlive_InReview)
							livePlanes.Add(plane);
						break;
						
					case AirspaceMode.Preview:
					case AirspaceMode.Live:
					case AirspaceMode.Observe:
						if (plane.IsAlive_SimStates)
							livePlanes.Add(plane);
						break;
				}
			}
			
			return livePlanes;
		}
		
		public string IntIDToStringID(int id_int)
		{
			string id_string = id_int.ToString();
			// Royal Air Force numbers become letters in bijective base 26: 1 gives A, 26 gives Z,
			// 27 gives AA (26 → A, then 0 → A); 0 or less gives an empty string. Other air forces
			// get the plain decimal string.
			if (_AirForce == AirForceType.RoyalAirForce)
			{
				id_string = string.Empty;
				while (--id_int >= 0)
				{
					id_string = ((char)('A' + id_int % 26)).ToString() + id_string;
					id_int /= 26;
				}
			}

			return id_string;
		}
		
		public void AddPlane(Aircraft planeToAdd)
		{
			if (!_Planes.Contains(planeToAdd))
			{
				_Planes.Add(planeToAdd);
	            AircraftData data = planeToAdd.info;
	            data.section = this;
	            data.airForce = _AirForce;
	            data.squadronID = _SquadronID;
	            // Every plane that is actually added gets a new ID from Airspace; a plane already
	            // in the list is left untouched.
	            data.AirspaceID = Airspace.RequestID();
	            data.sectionID = planeToAdd.info.sectionID;
	            planeToAdd.info = data;

	            // The GameObject is renamed to the air force name, an underscore and the display
	            // name, after info has been updated.
	            string gameObjectID = _AirForce.ToString() + "_" + planeToAdd.NameForDisplay();
				planeToAdd.gameObject.name = gameObjectID;
			}
		}
		
		public void RemovePlane(Aircraft planeToRemove)
		{
			if (planeToRemove != null && _Planes.Contains(planeToRemove))
				_Planes.Remove(planeToRemove);
	    }

	    /// <summary>
	    /// When a livery is given, its camo is loaded into the customisation manager on the healthy
	    /// art hierarchy, and each decal is created through the squadron manager's decal manager.
	    /// The plane then goes through AddPlane.
	    /// </summary>
	    public Aircraft SpawnPlane(GameObject aircraftPrefab, Vector3 position, Quaternion orientation, AircraftLivery livery = null)
	    {

	        Aircraft instantiatedAircraft = GameObject.Instantiate(aircraftPrefab, position, orientation, _GameTransform).GetComponent<Aircraft>();
	        if(livery != null)
	        {
	            SimpleCustomisationManager scMan = instantiatedAircraft.HealthyArtHeirarchy.GetComponent<SimpleCustomisationManager>();
	            if(livery.camoData != null && scMan != null)
	            {
	                scMan.LoadCustomPreset(livery.camoData);
	            }
	            if(livery.aircraftDecals != null && livery.aircraftDecals.Count>0)
	            {
	                for (int i = 0; i < livery.aircraftDecals.Count; i++)
	                {
	                    PersistentSingleton<SquadronManager>.Instance.decalManager.CreateDecal(livery.aircraftDecals[i].decalLocation, scMan, livery.aircraftDecals[i].decalRotation, livery.aircraftDecals[i].decalID, true);
	                    
	                }
	            }
	        }
	        AddPlane(instantiatedAircraft);

	        return instantiatedAircraft;
	    }
		
		/// <summary>
		/// Unassigns from the old player before the ID changes and assigns to the new one after, so
		/// both players are updated. The event fires even when neither lookup returns a player.
		/// </summary>
		public void AssignPlayer(int playerID)
		{
			if (_ControllingPlayer != null)
				_ControllingPlayer.UnassignSection(this);
				
			_ControllingPlayerID = playerID;

			if (_ControllingPlayer != null)
				_ControllingPlayer.AssignSection(this);

			OnControllingPlayerSet?.Invoke(this);
		}

		public void AssignPlayer(PlayerManager playerToAssign)
		{
			AssignPlayer(playerToAssign.PlayerID);
		}
		
		/// <summary>
		/// Keeps the first plane in front, then places the rest by x in that plane's local space.
		/// Negative x goes to the left group, sorted ascending; zero or positive goes to the right
		/// group, sorted descending. Example: offsets -2, 3, -5, 7 end up as first, -5, -2, 7, 3.
		/// </summary>
		public void SortPlanes()
		{
			// This is the same list object as _Planes, so the loop below empties it; _Planes is
			// then replaced by the rebuilt list.
			List<Aircraft> _currentList = _Planes;

			if (_currentList.Count <= 1)
				return;

			List<Aircraft> leftList = new List<Aircraft>();
			List<Aircraft> rightList = new List<Aircraft>();
			Aircraft priorityPlane = _currentList[0];
			_currentList.RemoveAt(0);
			for (int i = _currentList.Count - 1; i >= 0; i--)
			{
				Aircraft plane = _currentList[i];
				_currentList.RemoveAt(i);
				Vector3 relativePositioning = priorityPlane.transform.InverseTransformPoint(plane.transform.position);
				if (relativePositioning.x >= 0)
				{//Must go to the Right side
					bool addLast = true; //assuming we're putting at the right position by default, and then checking if this is wrong...
					for (int r = 0; r < rightList.Count; r++)
					{
						// A strict comparison means a plane with an x equal to an existing entry
						// goes after it.
						if (relativePositioning.x > priorityPlane.transform.InverseTransformPoint(rightList[r].transform.position).x)
						{//Plane Placed on the left.
							addLast = false;
							rightList.Insert(r, plane);
							break;
						}
					}
					if (addLast)
						rightList.Add(plane);
				}
				else
				{//Must go to the Left side
					bool addLast = true;
					for (int l = 0; l < leftList.Count; l++)
					{
						if (relativePositioning.x < priorityPlane.transform.InverseTransformPoint(leftList[l].transform.position).x)
						{//Plane Placed on the right.
							addLast = false;
							leftList.Insert(l, plane);
							break;
						}
					}
					if (addLast)
						leftList.Add(plane);
				}
			}
			List<Aircraft> reAdded = new List<Aircraft>();
			reAdded.Add(priorityPlane);
			reAdded.AddRange(leftList);
			reAdded.AddRange(rightList);
			_Planes = reAdded;
		}
	}
}
