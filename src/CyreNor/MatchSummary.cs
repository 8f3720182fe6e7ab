/*
 * Builds and refreshes the end-of-match summary screen. When `GameReadyToStart` fires, it
 * instantiates one entry prefab per RAF or Luftwaffe plane under that side's container and
 * remembers each entry by `AirspaceID`. `UpdateEntries` rewrites both sides' objective texts from
 * the current scenario and refills every remembered entry from the plane it belongs to. Enabling
 * the screen refreshes it, and Tab toggles its visible content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CyreNor.Events;

namespace CyreNor
{
    public class MatchSummary : MonoBehaviour, UI_Iface
    {
        [SerializeField]
        private GameObject _matchSummaryEntryPrefab;

        [SerializeField]
        private Transform _matchSummaryRAFEntriesContainer;

        [SerializeField]
        private Transform _matchSummaryLWEntriesContainer;

        /// <summary>
        /// Entries are keyed by `AirspaceID`. `Dictionary.Add` throws on a repeated key, so entries
        /// must be created only once per plane.
        /// </summary>
        private Dictionary<int, GameObject> _RAFSummaryEntries = new Dictionary<int, GameObject>();

        private Dictionary<int, GameObject> _LWSummaryEntries = new Dictionary<int, GameObject>();

        [SerializeField]
        private TextMeshProUGUI _RAFMatchSummaryObjectivesText;

        [SerializeField]
        private TextMeshProUGUI _LWMatchSummaryObjectivesText;

        /// <summary>
        /// Mirrors the last value passed to `SetHideMe`.
        /// </summary>
        public bool _hiding { get; protected set; }

        private void Start()
        {
            // Entries are created only once this game event arrives, because
            // `Airspace.AllPlanes()` is read at that point.
            EventAggregator.Listen(this, EventDef.GameReadyToStart, Initialise);
        }

        private void Initialise()
        {
            CreateAndUpdateEntries();

            // `CreateAndUpdateEntries` fills only the plane rows, so this call is needed to write
            // the objective texts as well.
            UpdateEntries();
        }

        private void OnEnable()
        {
            List<Aircraft> planes = Airspace.AllPlanes();
            // With a null list the `?.` comparison is false, so nothing refreshes until planes
            // exist.
            if (planes?.Count > 0)
            {
                UpdateEntries();
            }
        }

        /// <summary>
        /// Create display entries for the summary screen
        /// </summary>
        private void CreateAndUpdateEntries()
        {
            // Planes from neither RAF nor Luftwaffe get no entry and are skipped.
            foreach (Aircraft plane in Airspace.AllPlanes())
            {
                GameObject entryCopy = null;
                if (plane.info.airForce == AirForceType.RoyalAirForce)
                {
                    entryCopy = Instantiate(_matchSummaryEntryPrefab, _matchSummaryRAFEntriesContainer);

                    _RAFSummaryEntries.Add(plane.info.AirspaceID, entryCopy);
                }
                else if (plane.info.airForce == AirForceType.Luftwaffe)
                {
                    entryCopy = Instantiate(_matchSummaryEntryPrefab, _matchSummaryLWEntriesContainer);

                    _LWSummaryEntries.Add(plane.info.AirspaceID, entryCopy);
                }

                if (entryCopy != null)
                {
                    UpdateEntry(entryCopy, plane);
                }
            }
        }

        /// <summary>
        /// Match Summary will always show the correct data.
        /// </summary>
        public void UpdateEntries()
        {
            foreach (AirforceObjectives factionsObjective in ScrambleEngineManager.CurrentScenario.FactionsObjectives)
            {
                if (factionsObjective.Airforce == AirForceType.RoyalAirForce)
                {
                    // Each side's text is cleared and then rebuilt with one line per objective.
                    // Example: a `CompletionRate` of 0.5 becomes "<Type>: 50% completed".
                    _RAFMatchSummaryObjectivesText.text = "";

                    foreach (Objective objective in factionsObjective.Objectives)
                    {
                        _RAFMatchSummaryObjectivesText.text += objective.Type.ToString() + ": " + (objective.CompletionRate * 100).ToString() + "% completed\n";
                    }
                }
                else if (factionsObjective.Airforce == AirForceType.Luftwaffe)
                {
                    _LWMatchSummaryObjectivesText.text = "";

                    foreach (Objective objective in factionsObjective.Objectives)
                    {
                        _LWMatchSummaryObjectivesText.text += objective.Type.ToString() + ": " + (objective.CompletionRate * 100).ToString() + "% completed\n";
                    }
                }
            }

            foreach (KeyValuePair<int, GameObject> entry in _RAFSummaryEntries)
            {
                // Each plane is looked up again by its key, so the row shows the plane's current
                // state.
                UpdateEntry(entry.Value, Airspace.GetPlaneByID(entry.Key));
            }

            foreach (KeyValuePair<int, GameObject> entry in _LWSummaryEntries)
            {
                UpdateEntry(entry.Value, Airspace.GetPlaneByID(entry.Key));
            }
        }

        /// <summary>
        /// Read in an Aircraft's data and translate it to it's Summary screen entry
        /// </summary>
        public void UpdateEntry(GameObject entry, Aircraft aircraftData)
        {
            //Get the AircraftXpairing container from the ContentHolder
            Transform AircraftXpairingContainer = entry.transform.GetChild(1);

            // Expects the entry's second child to hold four text children in order: airframe,
            // squadron and section, pilot status, and kill count.
            StatTracker statTracker = ScrambleEngineManager.StatTracker;

            //Write the Aircraft's Name
            AircraftXpairingContainer.GetChild(0).GetComponent<TextMeshProUGUI>().text = aircraftData.info.airframeType.ToString();

            //Write the Squadron Number
            AircraftXpairingContainer.GetChild(1).GetComponent<TextMeshProUGUI>().text = aircraftData.info.squadronID + " " + aircraftData.info.sectionID;

            // Shows the `InPlayMode` enum name as text.
            string pilotStatus = aircraftData._simStates.GetPilotInPlay.ToString();
            AircraftXpairingContainer.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotStatus;

            // Kills come from the shared `StatTracker`, keyed by the plane's `AirspaceID`.
            AircraftXpairingContainer.GetChild(3).GetComponent<TextMeshProUGUI>().text = statTracker.GetTotalKillsDoneByAircraft(aircraftData.info.AirspaceID).ToString();
        }

        public void SetHideMe(bool hideMe)
        {
            // Only the first child is toggled, never this object. That keeps `Update` running so
            // Tab can show the screen again.
            transform.GetChild(0).gameObject.SetActive(!hideMe);
            _hiding = hideMe;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                SetHideMe(!_hiding);
            }
        }
    }
}
