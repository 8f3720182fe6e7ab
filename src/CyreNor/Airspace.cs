/*
 * Keeps one scene-wide registry of aircraft split into two formations, one per air force, and
 * answers queries over them: lookups by ID or side, nearest-enemy and targeting searches, altitude
 * and extent summaries, and escape checks. A single instance lives in a static field that Awake or
 * Instance() fills, and many static members read that field directly, so an Airspace must exist
 * before they run. RecordSimulationFrame stores each plane's logged state per frame under its
 * plane ID, and the Retrieve methods copy frame ranges back out using turn boundaries from
 * SimulationMaster. SetMode pushes the mode to every plane and then notifies listeners, while
 * ClearAirspace resets formations, records, IDs and section parent objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor.Events;
using UnityEngine;

namespace CyreNor
{
    public class Airspace : MonoBehaviour
    {
        /// <summary>
        /// Shared instance, set in Awake or Instance() and read directly by the static members
        /// below, many of them without a null check.
        /// </summary>
        private static Airspace _instance;
        public List<AnimationClip> AirplaneClipsForExport;
        public GameObject AnimationObject;

        /// <summary>
        /// Heading that GetSafetyHeading returns for RAF planes; with no serialized value it is 0,
        /// while the Luftwaffe field defaults to 180.
        /// </summary>
        [SerializeField] private float _param_safetyHeading_RAF;
        /// <summary>
        /// Last ID handed out by RequestID; starting at -1 makes the first ID 0, and ClearAirspace
        /// sets it back to -1.
        /// </summary>
        int _state_idCounter = -1;
        /// <summary>
        /// Working escape distance read by AircraftCanEscape; Setup copies _param_escapeDistance
        /// into it and SetEscapeDistance overwrites it at runtime.
        /// </summary>
        float _state_escapeDistance = 1000;

        public AirspaceMode _mode { get; protected set; }
        [SerializeField] private float _param_safetyHeading_LW = 180f;

        public AirFormation _Luftwaffe { get; protected set; }
        public AirFormation _RoyalAirForce { get; protected set; }
        [SerializeField] private float _param_escapeDistance = 1000;

        public static event Action<AirspaceMode> OnAirspaceModeChanged;
        public static event Action OnAirspaceCleared;

        /// <summary>
        /// Per-plane recorded states keyed by AirspaceID, with one array slot per simulation frame
        /// index; RecordSimulationFrame fills it and the Retrieve methods slice it.
        /// </summary>
        public Dictionary<int, AircraftGameplayStates[]> RecordedStatesByPlaneID { get; protected set; }
        /// <summary>
        /// GameObjects created by GetSectionParent, found again by name and destroyed by
        /// ClearSectionParents.
        /// </summary>
        List<GameObject> _sectionParents = new List<GameObject>();
        /// <summary>
        /// Lets Setup run only once, even though both Awake and Instance() call it for a lazily
        /// created instance.
        /// </summary>
        bool _finishedSetup;

        /// <summary>
        /// Returns the inspector heading for the plane's air force; any other air force gets 0.
        /// </summary>
        public static float GetSafetyHeading(Aircraft planeOfInterest)
        {
            float safetyHeading = 0f;

            switch (planeOfInterest.info.airForce)
            {
                case AirForceType.RoyalAirForce:
                    safetyHeading = _instance._param_safetyHeading_RAF;
                    break;
                case AirForceType.Luftwaffe:
                    safetyHeading = _instance._param_safetyHeading_LW;
                    break;
            }

            return safetyHeading;
        }

        void Awake()
        {
            // A second Airspace destroys its own GameObject, so the first instance keeps its
            // formations and records.
            if (_instance != null && _instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            // The field is set before Setup because Setup calls SetMode, which reads _instance.
            _instance = this;
            name = "Airspace";
            Setup();
        }

        /// <summary>
        /// CurrentTimeIDX must be below TimeHistory.Length, because the state is written at that
        /// index in an array of that length.
        /// </summary>
        public void RecordSimulationFrame()
        {
            float currentSimTime = SimulationMaster.CurrentSimTime;
            int currentTimeIDX = SimulationMaster.Instance().CurrentTimeIDX;
            int totalFrames = SimulationMaster.Instance().TimeHistory.Length;

            List<Aircraft> planes = AllPlanes();
            foreach (Aircraft aircraft in planes)
            {
                int planeID = aircraft.info.AirspaceID;

                // A plane seen for the first time gets an array sized to the whole current time
                // history, with default entries for every frame it was not logged.
                if (!RecordedStatesByPlaneID.ContainsKey(planeID))
                {
                    AircraftGameplayStates[] newArray = new AircraftGameplayStates[totalFrames];
                    RecordedStatesByPlaneID.Add(aircraft.info.AirspaceID, newArray);
                }

                // When the time history has grown since the array was made, a longer array
                // replaces it and earlier frames are copied across; for example a 100-slot array
                // becomes 150 slots with slots 0 to 99 kept.
                if (totalFrames > RecordedStatesByPlaneID[planeID].Length)
                {
                    AircraftGameplayStates[] array = new AircraftGameplayStates[totalFrames];
                    Array.Copy(RecordedStatesByPlaneID[planeID], array, RecordedStatesByPlaneID[planeID].Length);
                    RecordedStatesByPlaneID[planeID] = array;
                }

                AircraftGameplayStates logState = aircraft.LogState();
                RecordedStatesByPlaneID[planeID][currentTimeIDX] = logState;
            }
        }

        /// <summary>
        /// Copies one turn's frames for a plane. The range is inclusive, so StartFrame 30 and
        /// EndFrame 59 give 59 - 30 + 1 = 30 frames, taken from recorded indices 30 to 59. A plane
        /// with no record gets an array of default entries of that length, and Array.Copy throws if
        /// the range runs past the plane's recorded array.
        /// </summary>
        public static AircraftGameplayStates[] RetrieveSpecificTurnHistory(Aircraft planeToRetrieve, int requestedTurn)
        {
            int turnIdx = requestedTurn;
            TurnInfo info = SimulationMaster.TurnInfo(turnIdx);
            int startFrame = info.StartFrame;
            int turnLengthFrames = info.EndFrame - startFrame + 1;

            AircraftGameplayStates[] arrayToReturn = new AircraftGameplayStates[turnLengthFrames];

            int askedID = planeToRetrieve.info.AirspaceID;

            if (_instance.RecordedStatesByPlaneID.ContainsKey(askedID))
            {
                Array.Copy(_instance.RecordedStatesByPlaneID[askedID], startFrame, arrayToReturn, 0, turnLengthFrames);
            }

            return arrayToReturn;

        }

        /// <summary>
        /// Returns the last full turn's frames, or the whole match's frames while SimulationMaster
        /// delivers the whole history, using the same inclusive range and default-filled result as
        /// RetrieveSpecificTurnHistory.
        /// </summary>
        public static AircraftGameplayStates[] RetrieveRecentTurnHistory(Aircraft planeToRetrieve)
        {
            TurnInfo info = SimulationMaster.LastFullTurnInfo();

            if (SimulationMaster.Instance().DeliveringWholeHistory)
            {
                info = SimulationMaster.WholeMatchTurnInfo();
            }

            int turnStart = info.StartFrame;
            int turnLengthFrames = info.EndFrame - turnStart + 1;
            AircraftGameplayStates[] arrayToReturn = new AircraftGameplayStates[turnLengthFrames];

            if (_instance.RecordedStatesByPlaneID.ContainsKey(planeToRetrieve.info.AirspaceID))
            {
                Array.Copy(_instance.RecordedStatesByPlaneID[planeToRetrieve.info.AirspaceID], turnStart, arrayToReturn, 0, turnLengthFrames);
            }
            return arrayToReturn;
        }

        /// <summary>
        /// Returns the frames of the last `turns` turns up to the current turn; while the whole
        /// history is being delivered, the argument is ignored and the whole match range is copied
        /// instead.
        /// </summary>
        public static AircraftGameplayStates[] RetrieveRecentTurnHistory(Aircraft planeToRetrieve, int turns)
        {
            if (SimulationMaster.Instance().DeliveringWholeHistory)
            {
                TurnInfo infoComplete = SimulationMaster.WholeMatchTurnInfo();

                int turnStartComplete = infoComplete.StartFrame;
                int turnLengthFramesComplete = infoComplete.EndFrame - turnStartComplete + 1;
                AircraftGameplayStates[] arrayToReturnComplete = new AircraftGameplayStates[turnLengthFramesComplete];

                if (_instance.RecordedStatesByPlaneID.ContainsKey(planeToRetrieve.info.AirspaceID))
                {
                    Array.Copy(_instance.RecordedStatesByPlaneID[planeToRetrieve.info.AirspaceID], turnStartComplete, arrayToReturnComplete, 0, turnLengthFramesComplete);
                }
                return arrayToReturnComplete;
            }

            int currentTurnIndex = SimulationMaster.CurrentTurnIndex;
            // The window may not start before turn 1. With current turn 5 and turns 3 it covers
            // turns 3 to 5; with turns 10 the start of -4 is raised to 1 and the end stays at 5.
            int startTurnIndex = currentTurnIndex - turns + 1;
            startTurnIndex = Mathf.Max(startTurnIndex, 1);
            int endTurnIndex = Mathf.Min(startTurnIndex + turns - 1, currentTurnIndex);
            TurnInfo info = SimulationMaster.TurnInfo(startTurnIndex);
            TurnInfo infoEnd = SimulationMaster.TurnInfo(endTurnIndex);

            int turnStart = info.StartFrame;
            // Frames run from the first turn's StartFrame through the last turn's EndFrame, both
            // included.
            int turnLengthFrames = infoEnd.EndFrame - turnStart + 1;
            AircraftGameplayStates[] arrayToReturn = new AircraftGameplayStates[turnLengthFrames];

            if (_instance.RecordedStatesByPlaneID.ContainsKey(planeToRetrieve.info.AirspaceID))
            {
                Array.Copy(_instance.RecordedStatesByPlaneID[planeToRetrieve.info.AirspaceID], turnStart, arrayToReturn, 0, turnLengthFrames);
            }
            return arrayToReturn;
        }

        void Update()
        {

        }

        public static AirspaceMode GetMode()
        {
            return Instance()._mode;
        }

        public static bool InReview()
        {
            return Instance()._mode == AirspaceMode.Review;
        }

        public static bool InPlanning()
        {
            return Instance()._mode == AirspaceMode.Preview;
        }

        /// <summary>
        /// Uses _instance directly, so an instance must exist. Every plane gets the new mode before
        /// InactiveModeStarted or OnAirspaceModeChanged fire, so listeners see the planes already
        /// switched.
        /// </summary>
        public static void SetMode(AirspaceMode modeToSet)
        {
            _instance._mode = modeToSet;

            foreach (Aircraft aircraft in AllPlanes())
            {
                aircraft.SetAirspaceMode(_instance._mode);
            }

            if(modeToSet == AirspaceMode.Inactive)
            {
                EventAggregator.Emit(EventDef.InactiveModeStarted);
            }
            
            //Notify listeners
            if (OnAirspaceModeChanged != null)
            {
                OnAirspaceModeChanged(_instance._mode);
            }
            Debug.Log(string.Format("Airspace Mode: {0}", _instance._mode));
        }

        /// <summary>
        /// Does something only in Review mode; in any other mode the call changes nothing.
        /// </summary>
        public static void ScrubToFrame(int frameIdx)
        {
            //Scrubbing back in time
            if (_instance._mode == AirspaceMode.Review)
            {
                foreach (Aircraft aircraft in AllPlanes())
                {
                    aircraft.ScrubToFrame(frameIdx);
                }
            }
        }

        /// <summary>
        /// Linear search over AllPlanes, Luftwaffe first; returns the first plane with that
        /// AirspaceID, or null if none matches.
        /// </summary>
        public static Aircraft GetPlaneByID(int searchID)
        {
            Aircraft foundAircraft = null;
            foreach(Aircraft aircraft in AllPlanes())
            {
                if(aircraft.info.AirspaceID == searchID)
                {
                    foundAircraft = aircraft;
                    break;
                }
            }
            return foundAircraft;
        }

        /// <summary>
        /// Builds a new list on every read, RAF sections before Luftwaffe; unlike AllSections it
        /// needs both formations and their section lists to be non-null.
        /// </summary>
        public static List<AirSection> GetAllSections
        {
            get
            {
                List<AirSection> sectionsArray = new List<AirSection>();
                foreach (AirSection section in _instance._RoyalAirForce._Sections)
                {
                    sectionsArray.Add(section);
                }
                foreach (AirSection section in _instance._Luftwaffe._Sections)
                {
                    sectionsArray.Add(section);
                }

                return sectionsArray;
            }
        }

        /// <summary>
        /// Formations are built before SetMode so that its plane loop has non-null formations to
        /// read, and SetMode(Inactive) also emits InactiveModeStarted. The inspector escape
        /// distance becomes the working value here.
        /// </summary>
        void Setup()
        {
            if (!_finishedSetup)
            {
                _Luftwaffe = new AirFormation();
                _RoyalAirForce = new AirFormation();
                SetMode(AirspaceMode.Inactive);
                RecordedStatesByPlaneID = new Dictionary<int, AircraftGameplayStates[]>();
                _state_escapeDistance = _param_escapeDistance;
                _finishedSetup = true;
            }
        }

        /// <summary>
        /// Creates a GameObject with an Airspace when none exists. AddComponent runs Awake at once,
        /// which sets _instance and calls Setup, so the Setup call that follows is skipped by
        /// _finishedSetup.
        /// </summary>
        public static Airspace Instance()
        {
            if (_instance == null)
            {
                GameObject go = new GameObject();
                _instance = go.AddComponent<Airspace>();
                _instance.Setup();
            }
            return _instance;
        }

        /// <summary>
        /// Gives the caller an ID for their plane
        /// </summary>
        public static int RequestID()
        {
            if (_instance == null)
            {
                Instance();
            }
            // IDs stay unique only until ClearAirspace resets the counter.
            _instance._state_idCounter++;
            return _instance._state_idCounter;
        }

        /// <summary>
        /// Returns (min, max) altitude as a Vector2 over the planes whose sim state reports
        /// IsUnresolved, skipping the rest. With no such planes the result is the starting pair
        /// (1000000, 0).
        /// </summary>
        public static Vector2 MinMaxAirspaceAlt_m()
        {
            List<Aircraft> planes = AllPlanes();

            float max = 0f;
            float min = 1000000f;

            foreach (Aircraft aircraft in planes)
            {
                AircraftGameplayStates sector = aircraft._simStates;
                if (!sector.IsUnresolved)
                    continue;
                float planeAlt = sector.PhysicsStates.Altitude;
                if (planeAlt > max)
                {
                    max = planeAlt;
                }

                if (planeAlt < min)
                {
                    min = planeAlt;
                }
            }

            return new Vector2(min, max);
        }

        /// <summary>
        /// Averages the visible-state altitude of planes alive in the current sim frame; with no
        /// such planes the float division 0 / 0 gives NaN.
        /// </summary>
        public static float AverageAirspaceAlt_m()
        {
            List<Aircraft> livePlanes = LivePlanes_CurrentSimFrame();

            float average = 0f;
            foreach (Aircraft aircraft in livePlanes)
            {
                average += aircraft._visibleStates.PhysicsStates.Altitude;
            }

            return average / livePlanes.Count;
        }

        /// <summary>
        /// Considers only enemies whose visible state is InPlay and compares horizontal distance,
        /// with y zeroed on both sides. Returns the nearest one's position with y set to 0, or
        /// Vector3.zero when no in-play enemy is closer than 100000 units.
        /// </summary>
        public static Vector3 GetNearestEnemyPosition(Aircraft friendlyPlane)
        {
            Vector3 nearestEnemyPosition = Vector3.zero;

            Vector3 friendlyPosition = friendlyPlane._visibleStates.PhysicsStates.Position;
            friendlyPosition.y = 0f;

            List<Aircraft> planes = GetEnemyPlanesByAirforce(friendlyPlane.info.airForce);
            float distanceToEnemyInM = 100000f;
            foreach (Aircraft aircraft in planes)
            {
                if (aircraft._visibleStates.GetPilotInPlay == InPlayMode.InPlay)
                {
                    Vector3 aircraftPos = aircraft._visibleStates.PhysicsStates.Position;
                    aircraftPos.y = 0f;

                    Vector3 difference = aircraftPos - friendlyPosition;
                    float distanceToThisAircraft = difference.magnitude;
                    if (distanceToThisAircraft < distanceToEnemyInM)
                    {
                        distanceToEnemyInM = distanceToThisAircraft;
                        nearestEnemyPosition = aircraftPos;
                    }
                }
            }
            return nearestEnemyPosition;
        }

        public static void SetEscapeDistance(float distanceToSet)
        {
            _instance._state_escapeDistance = distanceToSet;
        }

        public static float EscapeDistance
        {
            get { return _instance._state_escapeDistance; }
        }

        /// <summary>
        /// Compares the horizontal distance to the nearest in-play enemy with EscapeDistance, and
        /// the plane can escape only when it is strictly farther away. When no enemy is found the
        /// nearest position is Vector3.zero, so the distance is then measured to the origin.
        /// </summary>
        public static bool AircraftCanEscape(Aircraft planeToCheck)
        {
            Vector3 planePos = planeToCheck._visibleStates.PhysicsStates.Position;
            Vector3 nearestEnemyPos = GetNearestEnemyPosition(planeToCheck);

            Vector2 squashedPos = new Vector2(planePos.x, planePos.z);
            Vector2 squashedEnemyPos = new Vector2(nearestEnemyPos.x, nearestEnemyPos.z);
            float distance = Vector2.Distance(squashedPos, squashedEnemyPos);

            return distance > EscapeDistance;
        }

        /// <summary>
        /// Returns prepackaged information about all live planes within the airspace
        /// </summary>
        public static AirspaceExtents GetAirspaceExtents()
        {
            // Extents cover the planes alive in review. With none, the altitudes stay at 0 and
            // 1000, the centroid is zero and both radii are 0, because the divisors fall back to
            // 1.
            AirspaceExtents extents = new AirspaceExtents();
            List<Aircraft> planes = LivePlanes_Review();
            Vector3 combinedPos = Vector3.zero;
            float minAlt = 0f;
            float maxAlt = 1000f;

            if (planes.Count > 0)
            {
                // Min and max start from the first plane, so the 0 and 1000 defaults cannot clip
                // real altitudes.
                minAlt = planes[0]._visibleStates.PhysicsStates.Position.y;
                maxAlt = planes[0]._visibleStates.PhysicsStates.Position.y;

                foreach (Aircraft aircraft in planes)
                {
                    Vector3 planePos = aircraft._simStates.PhysicsStates.Position;
                    combinedPos += planePos;

                    float planeAlt= planePos.y;

                    // Save alt if it is lower
                    if (planeAlt < minAlt)
                    {
                        minAlt = planeAlt;
                    }

                    // Save alt if it is higher
                    if (planeAlt > maxAlt)
                    {
                        maxAlt = planeAlt;
                    }
                }
            }

            extents.Altitude_Min = minAlt;
            extents.Altitude_Max = maxAlt;

            // The centroid is the mean position: planes at (0,0,0) and (200,100,0) give
            // (100,50,0).
            Vector3 averagePos = combinedPos / (planes.Count > 0 ? planes.Count : 1);
            extents.Centroid = averagePos;

            //Calculate radii
            float averageRadius = 0f;
            float maxRadius = 0f;

            // Radius_Average is the mean distance from the centroid and Radius_Max the largest.
            // For the two planes above, when visible and sim positions agree, each lies sqrt(100²
            // + 50²) ≈ 111.8 from the centroid, so both radii are about 111.8.
            foreach (Aircraft aircraft in planes)
            {
                float distanceToAveragePos = (aircraft._visibleStates.PhysicsStates.Position - averagePos).magnitude;
                averageRadius += distanceToAveragePos;
                if (distanceToAveragePos > maxRadius)
                {
                    maxRadius = distanceToAveragePos;
                }
            }

            float finalRadius = averageRadius / (planes.Count > 0 ? planes.Count : 1);

            extents.Radius_Average = finalRadius;
            extents.Radius_Max = maxRadius;

            return extents;
        }

        /// <summary>
        /// Finds the nearest live enemy plane of the specified friendly airforce from the given position
        /// </summary>
        public static Aircraft FindNearestEnemy(Vector3 position, AirForceType friendlyAirForce)
        {
            List<Aircraft> planes = new List<Aircraft>();

            switch (friendlyAirForce)
            {
                case AirForceType.RoyalAirForce:
                    planes = _instance._Luftwaffe.AllPlanes();
                    break;
                case AirForceType.Luftwaffe:
                    planes = _instance._RoyalAirForce.AllPlanes();
                    break;
                default:
                    break;
            }

            Aircraft aircraft = null;
            float distanceToEnemy = 10000;
            for (int i = 0; i < planes.Count; i++)
            {
                Aircraft tempPlane = planes[i];
                if (!tempPlane.IsAlive_SimStates)
                    continue;

                float distance = (tempPlane._simStates.PhysicsStates.Position - position).magnitude;

                if (distance < distanceToEnemy)
                {
                    distanceToEnemy = distance;
                    aircraft = tempPlane;
                }
            }
            return aircraft;
        }

        /// <summary>
        /// Steps from the current target to the next enemy that is alive in its visible state,
        /// wrapping around the enemy formation's list. Example: with three enemies and the target
        /// at index 2, stepping forward wraps to 0, then tries 1 if 0 is dead. Once every plane has
        /// been tried, the loop stops and returns the last one tried even if it is not alive; with
        /// no enemies it returns null.
        /// </summary>
        public static Aircraft CycleEnemyTarget(Aircraft planeDoingTheTracking, bool cycleBackwards = false)
        {
            if (_instance == null)
            {
                Instance();
            }

            Aircraft aircraft = null;
            Aircraft currentlyTrackedEnemy = planeDoingTheTracking.MyTarget;
            List<Aircraft> planes = new List<Aircraft>();

            switch (planeDoingTheTracking.info.airForce)
            {
                case AirForceType.RoyalAirForce:
                    planes = _instance._Luftwaffe.AllPlanes();
                    break;
                case AirForceType.Luftwaffe:
                    planes = _instance._RoyalAirForce.AllPlanes();
                    break;
                default:
                    break;
            }

            if (planes == null || planes.Count == 0)
                return aircraft;


            // Gather the next living aircraft in plane list
            int currentIndex;
            int increment = 1;
            if (cycleBackwards)
                increment = -1;

            if (currentlyTrackedEnemy == null)
            {
                // Chosen so that adding the increment lands on 0 either way: -1 + 1 going forward,
                // 1 - 1 going backward.
                currentIndex = 0 - increment;
            }
            else
            {
                // A target missing from the list gives -1, so going forward starts at 0 and going
                // backward wraps to the last entry.
                currentIndex = planes.FindIndex(x => x == currentlyTrackedEnemy);
            }

            int newIndex = currentIndex + increment;
            bool newTargetFound = true;
            int attempts = 0;

            while (newTargetFound)
            {
                // The index can only move one step past either end per pass, so a single wrap
                // check is enough.
                if (newIndex >= planes.Count)
                {
                    newIndex = 0;
                }
                else if (newIndex < 0)
                {
                    newIndex = planes.Count - 1;
                }

                attempts += 1;
                aircraft = planes[newIndex];
                bool foundValidTarget = aircraft.IsAlive_VisibleStates;
                // Stopping after planes.Count tries ends the loop when no enemy is alive.
                bool noTargetsAvailable = attempts >= planes.Count;

                newTargetFound = !foundValidTarget && !noTargetsAvailable;
                newIndex += increment;
            }

            return aircraft;
        }

        /// <summary>
        /// Returns the formation's plane list for RAF or Luftwaffe, and an empty new list for any
        /// other value.
        /// </summary>
        public static List<Aircraft> GetPlanesByAirforce(AirForceType airforce)
        {
            List<Aircraft> allPlanes = new List<Aircraft>();
            switch (airforce)
            {
                case AirForceType.RoyalAirForce:
                    allPlanes = _instance._RoyalAirForce.AllPlanes();
                    break;
                case AirForceType.Luftwaffe:
                    allPlanes = _instance._Luftwaffe.AllPlanes();
                    break;
            }

            return allPlanes;
        }

        /// <summary>
        /// Maps each side to the other one; Unknown maps to Unknown, which GetPlanesByAirforce
        /// answers with an empty list.
        /// </summary>
        public static List<Aircraft> GetEnemyPlanesByAirforce(AirForceType friendlyAirforce)
        {
            AirForceType enemyAirforce = AirForceType.Unknown;
            switch (friendlyAirforce)
            {

                case AirForceType.RoyalAirForce:
                    enemyAirforce = AirForceType.Luftwaffe;
                    break;
                case AirForceType.Luftwaffe:
                    enemyAirforce = AirForceType.RoyalAirForce;
                    break;
                default:
                    break;
            }

            return GetPlanesByAirforce(enemyAirforce);
        }

        /// <summary>
        /// Takes the opposing formation's live planes and then drops those not alive in their
        /// visible states; an Unknown air force gives an empty list.
        /// </summary>
        public static List<Aircraft> GatherLiveEnemies(Aircraft planeToAssess)
        {
            List<Aircraft> planes = new List<Aircraft>();
            switch (planeToAssess.info.airForce)
            {
                case AirForceType.RoyalAirForce:
                    planes = _instance._Luftwaffe.LivePlanes();
                    break;
                case AirForceType.Luftwaffe:
                    planes = _instance._RoyalAirForce.LivePlanes();
                    break;
                default:
                    break;
            }

            // Clear the list of all aircraft that are dead so the enemy logic won't consider them in-play
            for (int j = planes.Count - 1; j > -1; j--)
            {
                Aircraft possibleEnemy = planes[j];
                if (!possibleEnemy.IsAlive_VisibleStates)
                {
                    planes.RemoveAt(j);
                }
            }

            return planes;
        }

        /// <summary>
        /// Finds the nearest living enemy in view
        /// </summary>
        /// <param name="planeToAssess">The script asking to see if they're closest to an enemy in view</param>
        public Aircraft NearestEnemyOffNose(Aircraft planeToAssess)
        {
            Aircraft nearestEnemy = null;
            List<Aircraft> planes = GatherLiveEnemies(planeToAssess);

            float minAngleOffNose = 500;
            for (int i = 0; i < planes.Count; i++)
            {
                Aircraft enemyPlane = planes[i];
                AircraftGameplayStates planeStates = planeToAssess._visibleStates;
                AircraftGameplayStates enemyStates = enemyPlane._visibleStates;

                //Angle off of plane nose
                Vector3 directionOfPlane = planeStates.PhysicsStates.AerodynamicQuaternion * Vector3.forward;
                Vector3 targetRelativePosition = enemyStates.PhysicsStates.Position - planeStates.PhysicsStates.Position;
                float angleOffPlane = Vector3.Angle(directionOfPlane, targetRelativePosition);

                if (angleOffPlane < minAngleOffNose)
                {
                    nearestEnemy = enemyPlane;
                    minAngleOffNose = angleOffPlane;
                }
            }

            return nearestEnemy;
        }

        /// <summary>
        /// Gathers sections with null checks, RAF first, skipping any missing formation or section
        /// list.
        /// </summary>
        public static List<AirSection> AllSections()
        {
            List<AirSection> sections = new List<AirSection>();
            if (_instance._RoyalAirForce != null && _instance._RoyalAirForce._Sections != null)
                sections.AddRange(_instance._RoyalAirForce._Sections);

            if (_instance._Luftwaffe != null && _instance._Luftwaffe._Sections != null)
                sections.AddRange(_instance._Luftwaffe._Sections);

            return sections;
        }

        /// <summary>
        /// Returns a new list, Luftwaffe planes before RAF, so callers may remove entries without
        /// changing the formations; it creates the instance first if needed.
        /// </summary>
        public static List<Aircraft> AllPlanes()
        {
            if (_instance == null)
            {
                Instance();
            }

            List<Aircraft> planeList = new List<Aircraft>();
            if (_instance._Luftwaffe != null)
                planeList.AddRange(_instance._Luftwaffe.AllPlanes());
            if (_instance._RoyalAirForce != null)
                planeList.AddRange(_instance._RoyalAirForce.AllPlanes());

            return planeList;
        }

        /// <summary>
        /// Removes planes that are not alive in the current sim states, walking backwards so
        /// removals do not shift entries not yet visited.
        /// </summary>
        public static List<Aircraft> LivePlanes_CurrentSimFrame()
        {
            List<Aircraft> allPlanes = AllPlanes();

            for (int j = allPlanes.Count - 1; j > -1; j--)
            {
                Aircraft tempAircraft = allPlanes[j];

                if (!tempAircraft.IsAlive_SimStates)
                {
                    allPlanes.Remove(tempAircraft);
                }
            }

            return allPlanes;
        }

        /// <summary>
        /// Uses the same backward filter with IsAlive_InReview; GetAirspaceExtents relies on this
        /// view.
        /// </summary>
        public static List<Aircraft> LivePlanes_Review()
        {
            List<Aircraft> allPlanes = AllPlanes();

            for (int j = allPlanes.Count - 1; j > -1; j--)
            {
                Aircraft tempAircraft = allPlanes[j];

                if (!tempAircraft.IsAlive_InReview)
                {
                    allPlanes.Remove(tempAircraft);
                }
            }

            return allPlanes;
        }

        public static void AddSection(AirSection sectionToAdd)
        {
            Instance().TryAddSection(sectionToAdd);
        }

        /// <summary>
        /// Routes the section to its air force's formation through _instance; a section with any
        /// other air force is added nowhere.
        /// </summary>
        public void TryAddSection(AirSection sectionToAdd)
        {
            switch (sectionToAdd._AirForce)
            {
                case AirForceType.RoyalAirForce:
                    _instance._RoyalAirForce.AddSection(sectionToAdd);
                    break;
                case AirForceType.Luftwaffe:
                    _instance._Luftwaffe.AddSection(sectionToAdd);
                    break;
            }
        }

        public static void RemoveSection(AirSection sectionToRemove)
        {
            switch (sectionToRemove._AirForce)
            {
                case AirForceType.RoyalAirForce:
                    _instance._RoyalAirForce.RemoveSection(sectionToRemove);
                    break;
                case AirForceType.Luftwaffe:
                    _instance._Luftwaffe.RemoveSection(sectionToRemove);
                    break;
            }
        }

        /// <summary>
        /// Me109 and Me110 map to the Luftwaffe, and Spitfire, Defiant, Hurricane and Gladiator map
        /// to the RAF; any other airframe maps to Unknown.
        /// </summary>
        public static AirForceType DefaultAirforceByPlaneType(AirframeType typeToCast)
        {
            AirForceType airforce = AirForceType.Unknown;
            switch (typeToCast)
            {
                case AirframeType.Me109:
                case AirframeType.Me110:
                    airforce = AirForceType.Luftwaffe;
                    break;
                case AirframeType.Spitfire:
                case AirframeType.Defiant:
                case AirframeType.Hurricane:
                case AirframeType.Gladiator:
                    airforce = AirForceType.RoyalAirForce;
                    break;
            }

            return airforce;
        }

        /// <summary>
        /// Short labels that RegisterPlane uses in section names; anything other than the two air
        /// forces gives UNK.
        /// </summary>
        public static string AirforceShorthand(AirForceType airForce)
        {
            string shorthand = "UNK";
            switch (airForce)
            {
                case AirForceType.RoyalAirForce:
                    shorthand = "RAF";
                    break;
                case AirForceType.Luftwaffe:
                    shorthand = "LW";
                    break;
            }
            return shorthand;
        }

        public static void RegisterPlane(Aircraft planeToRegister)
        {
            // Planes that are already registered are ignored; every new plane gets its own
            // single-plane section named by air force shorthand and airframe, for example "RAF
            // Spitfire".
            if (AllPlanes().Contains(planeToRegister))
                return;

            AirframeType airframe = planeToRegister.info.airframeType;
            // An airframe outside the six listed types maps to Unknown, so the section is named
            // with UNK and TryAddSection adds it to neither formation.
            AirForceType airforce = DefaultAirforceByPlaneType(airframe);
            AirSection newSection = new AirSection(airforce, AirforceShorthand(airforce) + " " + airframe.ToString());
            newSection.AddPlane(planeToRegister);
            AddSection(newSection);
        }

        /// <summary>
        /// The formations are cleared and replaced, and the record table and ID counter are reset.
        /// Only then does SetMode(Observe) run, against the new formations, so no cleared plane
        /// receives the mode change. Section parent objects are destroyed before OnAirspaceCleared
        /// fires.
        /// </summary>
        public void ClearAirspace()
        {
            this._Luftwaffe.ClearFormation();
            this._RoyalAirForce.ClearFormation();
            this._Luftwaffe = new AirFormation();
            this._RoyalAirForce = new AirFormation();
            RecordedStatesByPlaneID = new Dictionary<int, AircraftGameplayStates[]>();
            _state_idCounter = -1;
            SetMode(AirspaceMode.Observe);
            ClearSectionParents();
            if (OnAirspaceCleared != null)
            {
                OnAirspaceCleared();
            }
        }

        /// <summary>
        /// Returns the first parent with that name, or creates and remembers one when none exists,
        /// so sections with equal names share a parent.
        /// </summary>
        public Transform GetSectionParent(string sectionName)
        {
            foreach (GameObject parent in _sectionParents)
            {
                if (parent.name == sectionName)
                {
                    return parent.transform;
                }
            }

            GameObject go = new GameObject(sectionName);
            _sectionParents.Add(go);
            return go.transform;
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, but the list is cleared at once, so
        /// GetSectionParent stops handing out these objects.
        /// </summary>
        void ClearSectionParents()
        {
            foreach (GameObject parent in _sectionParents)
            {
                Destroy(parent);
            }
            _sectionParents.Clear();
        }

        public static List<Aircraft> PlayerAircraft()
        {
            return ScrambleEngineManager.PlayerModel.MainPlayer().MyPlanes();
        }

        /// <summary>
        /// Planes of the player's friendly air force that the main player does not own.
        /// </summary>
        public static List<Aircraft> FriendlyAircraft()
        {
            AirForceType playerAirforce = PlayerModel.GetFriendlyAirforce();
            List<Aircraft> playerAircraft = PlayerAircraft();
            return AllPlanes().Where(plane => plane.info.airForce == playerAirforce && !playerAircraft.Contains(plane)).ToList();
        }

        /// <summary>
        /// Every bomber on the given aircraft's side, chosen by air force rather than by player
        /// ownership.
        /// </summary>
        public static List<Aircraft> FriendlyBombers(Aircraft aircraft)
        {
            AirForceType playerAirforce = aircraft.info.airForce;
            return AllPlanes().Where(plane => plane.info.airForce == playerAirforce && plane.IsBomber).ToList();
        }
        
        /// <summary>
        /// Compares squared distances between sim positions, which keeps the same ordering as true
        /// distances without a square root; returns null when the side has no bombers.
        /// </summary>
        public static Aircraft NearestFriendlyBomber(Aircraft aircraft)
        {
            List<Aircraft> friendlyBombers = FriendlyBombers(aircraft);
            Aircraft nearestBomber = null;

            if (friendlyBombers != null && friendlyBombers.Count > 0)
            {
                float nearestDistanceSqr = Mathf.Infinity;
                foreach (Aircraft bomber in friendlyBombers)
                {
                    Vector3 directionToTarget = bomber._simStates.PhysicsStates.Position - aircraft._simStates.PhysicsStates.Position;
                    if (directionToTarget.sqrMagnitude < nearestDistanceSqr)
                    {
                        nearestDistanceSqr = directionToTarget.sqrMagnitude;
                        nearestBomber = bomber;
                    }
                }
            }

            return nearestBomber;
        }

        /// <summary>
        /// Every plane of the air force that PlayerModel reports as the enemy, alive or not.
        /// </summary>
        public static List<Aircraft> EnemyAircraft()
        {
            AirForceType opposingAirforce = PlayerModel.GetEnemyAirforce();
            return AllPlanes().Where(plane => plane.info.airForce == opposingAirforce).ToList();
        }
    }
}
