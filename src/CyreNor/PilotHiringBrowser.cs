/*
 * Shows a list of pilots available to hire. On enable it fills the list from LoadAvailablePilots,
 * or from five generated pilots when that returns null, and spawns one draggable entry per pilot.
 * Releasing an entry's draggable removes that pilot from the list and appends a newly generated
 * entry. On disable all entries are destroyed and the list is cleared, so each enable starts
 * fresh.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;

namespace CyreNor
{
    public class PilotHiringBrowser : MonoBehaviour
    {
        [SerializeField] private Transform pilotDisplayPrefab;
        [SerializeField] private Transform displayContainer;
        private List<PilotData> pilotsList = new List<PilotData>();

        private void OnEnable()
        {
            LoadPilots();
        }

        /// <summary>
        /// Loads pilots to display within the pilot browser
        /// </summary>
        public void LoadPilots()
        {
            var availablePilots = LoadAvailablePilots();
            if(availablePilots != null)
            {
                pilotsList = availablePilots;
            }
            else
            {
                pilotsList = GenerateRandomPilots();
            }

            // Spawn display prefab
            for (int i = 0; i < pilotsList.Count; i++)
            {
                GeneratePilotEntry(pilotsList[i]);
            }
        }

        private void OnDisable()
        {
            ClearAll();
        }

        private void GeneratePilotEntry(PilotData entryData)
        {
            var display = Instantiate(pilotDisplayPrefab, displayContainer);
            // Gives each entry a random colour on its child 1 image.
            display.GetChild(1).GetComponent<UnityEngine.UI.Image>().color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
            FillDisplayData(display, entryData);
            var draggable = display.GetComponentInChildren<DraggableUIElement>();
            draggable.elementInformation = entryData;
            // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
            // Each entry therefore triggers only one replacement, even if it is released again.
            Action<DraggableUIElement, object> onReleased = null;
            onReleased = (element, obj) => 
            {
                // Remove this entry from the pilot list.
                pilotsList.Remove(obj as PilotData);
                // Queue a new random pilot on the list.
                var newEntry = GeneratePilot();
                GeneratePilotEntry(newEntry);

                display.GetComponentInChildren<DraggableUIElement>().OnReleased -= onReleased;
            };
            draggable.OnReleased += onReleased;
        }

        /// <summary>
        /// Relies on the prefab's child order: 0 name, 2 pilot level, 3 first trait name. A pilot
        /// with no traits makes Traits[0] throw.
        /// </summary>
        private void FillDisplayData(Transform display, PilotData pilotData)
        {
            display.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilotData.Name;
            display.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotData.Progression._pilotLevel.ToString();
            display.GetChild(3).GetComponent<TextMeshProUGUI>().text = pilotData.Traits[0].Name;
        }

        /// <summary>
        /// Destroys every entry (deferred to end of frame) and empties the data list.
        /// </summary>
        internal void ClearAll()
        {
            //Clear UI 
            for (int i = 0; i < displayContainer.childCount; i++)
            {
                Destroy(displayContainer.GetChild(i).gameObject);
            }

            //Clear Data
            pilotsList.Clear();
        }

        private List<PilotData> GenerateRandomPilots()
        {
            List<PilotData> newList = new List<PilotData>();
            for (int i = 0; i < 5; i++)
            {
                newList.Add(GeneratePilot());
            }
            return newList;
        }

        private List<PilotData> LoadAvailablePilots()
        {
            return null;
        }

        /// <summary>
        /// The pilot's nationality follows the current squadron: British for RAF squadrons, German
        /// otherwise. LevelUp raises the decoration rank by one step and leaves _pilotLevel
        /// unchanged.
        /// </summary>
        private PilotData GeneratePilot()
        {
            var nationalityToGenerate = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AirForce == AirForceType.RoyalAirForce ? NationType.British : NationType.German;
            PilotData pilot = new PilotData(nationalityToGenerate, null);
            pilot.Progression.LevelUp();
            return pilot;
        }
    }
}
