/*
 * Holds at most one editor-placed aircraft at this slot's transform and replaces it when a new
 * airframe is chosen. The airframe overload spawns a prefab through the owning section and passes
 * it to the aircraft overload. That overload parents the aircraft to the slot, carries drone
 * settings over from the old aircraft and destroys it, then gives the new aircraft a freshly
 * generated pilot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class ScenarioEditorAircraftSlot : MonoBehaviour
    {
        private AirframeType _airFrameType = AirframeType.Spitfire;
        public AirframeType AirFrameType => _airFrameType;

        private Aircraft _spawnedAircraft;
        public Aircraft SpawnedAircraft => _spawnedAircraft;

        public ScenarioEditorSection _section;


        public void SetPlane(AirframeType airframeType)
        {
            var prefab = PrefabLibrary.Instance().GetAircraftPrefab(airframeType);
            
            Aircraft spawnedAircraft = _section.Section.SpawnPlane(prefab, transform.position, transform.rotation, null);
            
            SetPlane(spawnedAircraft, airframeType);
        }
        
        public void SetPlane(Aircraft aircraft, AirframeType type)
        {
            aircraft.transform.parent = transform;
            aircraft.transform.localPosition = Vector3.zero;
            aircraft.transform.localRotation = Quaternion.identity;
            // Drone override settings are copied before the old aircraft is destroyed, so swapping
            // the airframe keeps how the slot's plane is flown.
            if (_spawnedAircraft != null)
            {
                aircraft._botOverride_FlyAsDrone = _spawnedAircraft._botOverride_FlyAsDrone;
                aircraft._botOverride_DroneFlightType = SpawnedAircraft._botOverride_DroneFlightType;
                Destroy(_spawnedAircraft.gameObject);
            }

            _spawnedAircraft = aircraft;
            
            PilotNameGenerator nameGenerator = new PilotNameGenerator();
            // Only RoyalAirForce maps to a British pilot; every other air force, Unknown included,
            // gets a German one.
            NationType nation = aircraft.info.airForce == AirForceType.RoyalAirForce ? NationType.British : NationType.German;
            var pilotDefinition = new PilotDefinition { Name = nameGenerator.GenerateName(nation, null), Nationality = nation, ID = aircraft.info.squadronID, TraitIDs = new List<string>(), ImageID = -1, Rank = Rank.PilotOfficer ,};

            _spawnedAircraft._pilot = new PilotData(pilotDefinition);

            _airFrameType = type;
        }

        public void ToggleOutline(bool toggleOn)
        {
        }

        public void Clear()
        {
            if (_spawnedAircraft != null)
            {
                Destroy(_spawnedAircraft.gameObject);
            }
        }
    }
}
