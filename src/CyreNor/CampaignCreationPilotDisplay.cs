/*
 * Builds the pilot roster shown during campaign creation, along with the campaign summary texts.
 * Start creates one entry per pilot of the current squadron, putting the first six in the left
 * column and the rest in the right, each with its column's prefab and slanted anchors. It then
 * fills in the day and loss counters from the squadron leader data. RecreateEntries repeats the
 * whole process after destroying the existing entry objects.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor{
    public class CampaignCreationPilotDisplay : MonoBehaviour{

        public PilotManagementMenuEntry _pilotRightEntryPrefab;
        public PilotManagementMenuEntry _pilotLeftEntryPrefab;

        [SerializeField] Transform _leftPilotsContainer;
        [SerializeField] Transform _rightPilotsContainer;

        [SerializeField] List<RectTransform> _leftSideAnchors;
        [SerializeField] List<RectTransform> _rightSideAnchors;

        [SerializeField] TextMeshProUGUI _daysText;
        [SerializeField] TextMeshProUGUI _rafAircraftLost;
        [SerializeField] TextMeshProUGUI _lwAircraftLost;

        /// <summary>
        /// Entries spawned by CreatePilotEntries, kept so that ClearEntries can destroy their
        /// objects.
        /// </summary>
        private List<PilotManagementMenuEntry> entries = new List<PilotManagementMenuEntry>();

        private void Start(){
            CreatePilotEntries();
            SetTexts();
        }

        private void SetTexts(){
            // Without squadron leader data, the three counters are hidden instead of filled.
            if(SquadronLeaderManager.Instance.SQLData == null){
                _daysText.gameObject.SetActive(false);
                _rafAircraftLost.gameObject.SetActive(false);
                _lwAircraftLost.gameObject.SetActive(false);
                return;
            }

            // DayCounter is zero-based, so a counter of 0 reads Day 1 of 30.
            _daysText.text = $"Day {(SquadronLeaderManager.Instance.SQLData.DayCounter + 1).ToString()} of 30";
            _rafAircraftLost.text = $"RAF aircraft lost: {SquadronLeaderManager.Instance.SQLData.TotalPlayerLosses.ToString()}";
            _lwAircraftLost.text = $"LW aircraft lost: {SquadronLeaderManager.Instance.SQLData.TotalEnemyLosses.ToString()}";
        }

        private void CreatePilotEntries(){
            var pilots = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();

            for(int i = 0; i < pilots.Count; i++){
                var containerToUse = _leftPilotsContainer;
                var anchorSystem = _leftSideAnchors;
                var prefabToUse = _pilotLeftEntryPrefab;

                // Indexes 0 to 5 go to the left column; from the seventh pilot on, the right
                // column's container, anchors and prefab are used.
                if(i >= 6){
                    prefabToUse = _pilotRightEntryPrefab;
                    containerToUse = _rightPilotsContainer;
                    anchorSystem = _rightSideAnchors;
                }

                var entry = Instantiate(prefabToUse, containerToUse);

                entry.SetPilot(pilots[i]);
                SetEntrySlantedAnchors(entry, anchorSystem);
                // The entry is activated only after setup, so the prefab template itself can stay
                // inactive.
                entry.gameObject.SetActive(true);
                entries.Add(entry);
            }
        }

        private void SetEntrySlantedAnchors(PilotManagementMenuEntry entry, List<RectTransform> newAnchors){
            entry.SetSlantedEntryAnchors(newAnchors);
        }

        public void RecreateEntries(){
            ClearEntries();
            CreatePilotEntries();
            SetTexts();
        }

        private void ClearEntries(){
            foreach(var entry in entries){
                // Entries already destroyed elsewhere compare equal to null under Unity's object
                // equality and are skipped.
                if(entry != null){
                    Destroy(entry.gameObject);
                }
            }
        }
    }
}
