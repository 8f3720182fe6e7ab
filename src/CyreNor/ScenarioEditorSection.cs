/*
 * Editor-side wrapper for one section of aircraft. It owns an AirSection registered with the
 * Airspace and a list of slot objects, each holding one spawned aircraft. One of three
 * initializers sets it up: a fresh section for an air force, an existing AirSection, or a saved
 * section definition. Afterwards it grows through AddSlot, which places new slots from the air
 * force's formation data and spawns their planes through the AirSection. Section-wide drone
 * settings are written to every slot but read back from the first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
    public class ScenarioEditorSection : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated for each slot; it must carry a ScenarioEditorAircraftSlot.
        /// </summary>
        [SerializeField] GameObject _aircraftSlotPrefab;

        AirForceType _airForceType = AirForceType.Unknown;
        public AirForceType AirForceType
        {
            get => _airForceType;
            set => _airForceType = value;
        }

        /// <summary>
        /// The property logs an error on a null read or write, but still returns or stores the
        /// value.
        /// </summary>
        AirSection _section;
        public AirSection Section
        {
            get
            {
                if(_section == null)
                {
                    Debug.LogError("ScenarioEditorSection :: " + name + " air section is unassigned");
                }
                return _section;
            }
            set
            {
                if (value == null)
                {
                    Debug.LogError("ScenarioEditorSection :: " + name + " tryign to assign null air section");
                }
                else
                {
                    Debug.Log("ScenarioEditorSection :: " + name + " section assigned");
                }
                _section = value;
            }
        }

        string _sectionID = "";
        public string SectionID
        {
            get => _sectionID;
            set => _sectionID = value;
        }

        /// <summary>
        /// Slots in order. Index 0 is the reference slot for AddSlot() and the drone getters.
        /// </summary>
        List<ScenarioEditorAircraftSlot> _spawnedAircraftSlots = new List<ScenarioEditorAircraftSlot>();
        public List<ScenarioEditorAircraftSlot> ScenarioEditorAircraftSlots => _spawnedAircraftSlots;

        /// <summary>
        /// Formation lists indexed by slot count. Each needs at least six entries to cover
        /// AddSlot's cap.
        /// </summary>
        [SerializeField]
        List<Formation> _LWFormations;
        [SerializeField]
        List<Formation> _RAFFormations;

        #region Initialize

        protected CyreNor.AISystem.AIPlayerPersonality _aiPersonality;

        bool _isBomberSection;
        bool _isSingleplayerSection;
        bool _playableInMultiplayer;

        /// <summary>
        /// Sets the flags shared by all initializers and activates the object.
        /// </summary>
        void InternalInitialize(bool isBomber, bool isSinglePlayerSection, bool availableInMultiplayer, bool isDrone)
        {
            gameObject.SetActive(true);
            _isBomberSection = isBomber;
            _isSingleplayerSection = isSinglePlayerSection;
            _playableInMultiplayer = availableInMultiplayer;
        }

        /// <summary>
        /// Creates and registers a new AirSection named from the count of existing sections plus
        /// one, as two digits. For example, with three sections already in the Airspace the new one
        /// is "04". Bombers are marked not playable in multiplayer, and the singleplayer flag
        /// starts false.
        /// </summary>
        public void InitializeFromAirforceType(AirForceType airForceType, bool isBomber)
        {
            InternalInitialize(isBomber, false, !isBomber, false);

            string squadronName = (Airspace.AllSections().Count + 1).ToString("00");
            AirSection newSection = new AirSection(airForceType, squadronName, false, !isBomber);
            
            Airspace.AddSection(newSection);

            _sectionID = squadronName;
            _section = newSection;
            _airForceType = airForceType;
        }

        /// <summary>
        /// Wraps an existing AirSection. The flags come from its first plane, so _Planes must not
        /// be empty. The section counts as singleplayer when a LocalPlayerManager controls it, and
        /// as playable in multiplayer only when the first plane is neither a bomber nor a drone.
        /// One slot is created per plane, at the plane's transform.
        /// </summary>
        public void InitializeFromAirSection(AirSection airSection)
        {
            InternalInitialize(airSection._Planes[0].IsBomber, airSection._ControllingPlayer is LocalPlayerManager, !(airSection._Planes[0].IsBomber || airSection._Planes[0]._botOverride_FlyAsDrone), airSection._Planes[0]._botOverride_FlyAsDrone);

            AirForceType = airSection._AirForce;
            SectionID = airSection._SquadronID;
            Section = airSection;

            transform.position = airSection._Planes[0].transform.position;
            transform.rotation = airSection._Planes[0].transform.rotation;

            //create new SectionSlots...
            foreach (Aircraft aircraft in airSection._Planes)
            {
                GameObject newSlot = Instantiate(_aircraftSlotPrefab);
                newSlot.transform.parent = this.transform;

                newSlot.transform.position = aircraft.transform.position;
                newSlot.transform.rotation = aircraft.transform.rotation;

                ScenarioEditorAircraftSlot slotScript = newSlot.GetComponent<ScenarioEditorAircraftSlot>();

                slotScript.SetPlane(aircraft, airSection._AirframeType);

                slotScript._section = this;

                ScenarioEditorAircraftSlots.Add(slotScript);
            }
        }

        /// <summary>
        /// Rebuilds a saved section. It registers a new AirSection built from the definition's
        /// flags and places this object at the first slot's transform, so PlaneSlots must not be
        /// empty. It then creates one slot per slot definition and spawns that slot's default plane
        /// at it.
        /// </summary>
        public void InitializeFromScenarioSectionDefinition(ScenarioSectionDefinition sectionDefinition)
        {
            InternalInitialize(false, false, false, false);

            _airForceType = sectionDefinition.Airforce;
            SectionID = sectionDefinition.SquadronID;

            AirSection newSection = new AirSection(sectionDefinition.Airforce, sectionDefinition.SquadronID, sectionDefinition.IsSinglePlayerSection, sectionDefinition.IsPlayableInMultiplayer);
            Airspace.AddSection(newSection);

            Section = newSection;

            transform.position = sectionDefinition.PlaneSlots[0].Position;
            transform.rotation = sectionDefinition.PlaneSlots[0].Orientation;


            //create new SectionSlots...
            foreach (ScenarioAirplaneSlotDefinition slotDef in sectionDefinition.PlaneSlots)
            {
                GameObject newSlot = Instantiate(_aircraftSlotPrefab);
                newSlot.transform.parent = this.transform;

                newSlot.transform.position = slotDef.Position;
                newSlot.transform.rotation = slotDef.Orientation;

                ScenarioEditorAircraftSlot slotScript = newSlot.GetComponent<ScenarioEditorAircraftSlot>();

                slotScript._section = this;

                _spawnedAircraftSlots.Add(slotScript);

                //spawn a plane
                GameObject planePrefab = PrefabLibrary.Instance().GetAircraftPrefab(slotDef.DefaultPlane);
                var sap = newSection.SpawnPlane(planePrefab, slotScript.transform.position, slotScript.transform.rotation);
                slotScript.SetPlane(sap, slotDef.DefaultPlane);
            }
        }
        #endregion

        /// <summary>
        /// Destroys every slot object and empties the list; the AirSection and this object are left
        /// to the caller.
        /// </summary>
        public void Clear()
        {
            foreach (ScenarioEditorAircraftSlot slot in _spawnedAircraftSlots)
            {
                Destroy(slot.gameObject);
            }
            _spawnedAircraftSlots.Clear();
        }

        /// <summary>
        /// Returns false without changes for a slot this section does not hold. Otherwise it
        /// removes the slot, lets it clear its own state, and then destroys it.
        /// </summary>
        public bool DeleteSlot(ScenarioEditorAircraftSlot slot)
        {
            if (_spawnedAircraftSlots.Contains(slot))
            {
                _spawnedAircraftSlots.Remove(slot);

                slot.Clear();

                Destroy(slot.gameObject);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats the first slot's airframe, so at least one slot must exist.
        /// </summary>
        public void AddSlot()
        {
            AddSlot(_spawnedAircraftSlots[0].AirFrameType);
        }

        /// <summary>
        /// Adds at most six slots; further calls return silently. The slot joins the list before
        /// its position is read, so the new count picks both the formation and the position within
        /// it. For the third slot the count is 3, so formation index 2 and its
        /// planesInFormation[2].localPosition are used. The plane is then spawned through Section
        /// at the slot's resulting world transform.
        /// </summary>
        public void AddSlot(AirframeType defaultAirframeType)
        {
            if(_spawnedAircraftSlots.Count >= 6)
            {
                return;
            }

            GameObject newSlot = Instantiate(_aircraftSlotPrefab);
            newSlot.transform.parent = this.transform;

            ScenarioEditorAircraftSlot slotScript = newSlot.GetComponent<ScenarioEditorAircraftSlot>();
            slotScript._section = this;
            _spawnedAircraftSlots.Add(slotScript);

            
            Formation formation = _airForceType == AirForceType.RoyalAirForce ? _RAFFormations[_spawnedAircraftSlots.Count - 1] : _LWFormations[_spawnedAircraftSlots.Count - 1];
            newSlot.transform.localRotation = Quaternion.identity;
            newSlot.transform.localPosition = formation.planesInFormation[_spawnedAircraftSlots.Count - 1].localPosition;

            //spawn a plane
            GameObject planePrefab = PrefabLibrary.Instance().GetAircraftPrefab(defaultAirframeType);
            var sap = Section.SpawnPlane(planePrefab, slotScript.transform.position, slotScript.transform.rotation);
            slotScript.SetPlane(sap, defaultAirframeType);
        }

        #region Properties

        /// <summary>
        /// Falls back to the AI manager's default personality on first read and keeps it.
        /// </summary>
        public CyreNor.AISystem.AIPlayerPersonality AIPlayerPersonality
        {
            get
            {
                if (_aiPersonality == null)
                    _aiPersonality = ScrambleEngineManager.AIManager.DefaultAIPersonality;
                return _aiPersonality;
            }
            set
            {
                _aiPersonality = value;
            }
        }
        public bool IsBomberSection => _isBomberSection;
        public bool IsSingleplayerSection
        {
            get => _isSingleplayerSection;
            set => _isSingleplayerSection = value;
        }

        public bool PlayableInMultiplayer
        {
            get => _playableInMultiplayer;
            set => _playableInMultiplayer = value;
        }

        /// <summary>
        /// Reads the first slot only, so an empty section throws on read; setting writes to every
        /// slot.
        /// </summary>
        public bool IsDroneSection
        {
            get { return _spawnedAircraftSlots[0].SpawnedAircraft._botOverride_FlyAsDrone; }
            set
            {
                foreach (ScenarioEditorAircraftSlot slotScript in _spawnedAircraftSlots)
                {
                    slotScript.SpawnedAircraft._botOverride_FlyAsDrone = value;
                }
            }
        }

        public DroneFlightType DroneBehaviour
        {
            get { return _spawnedAircraftSlots[0].SpawnedAircraft._botOverride_DroneFlightType; }
            set
            {
                foreach (ScenarioEditorAircraftSlot slotScript in _spawnedAircraftSlots)
                {
                    slotScript.SpawnedAircraft._botOverride_DroneFlightType = value;
                }
            }
        }
        #endregion
    }
}
