/*
 * Builds the pilot statistics list on Start with one entry per pilot in the current squadron, then
 * sizes the container to fit. PopualteEntries does not remove existing entries, so ClearEntries
 * has to run before a rebuild to avoid duplicates.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotStatsMenu : MonoBehaviour
    {
        [SerializeField] private GameObject _masterContainer = null;
        [SerializeField] private Transform _entriesContainer = null;
        [SerializeField] private PilotStatsMenuEntry _entryPrefab = null;

        private void Start()
        {
            PopualteEntries();
        }

        public void ClearEntries()
        {
            for (int i = 0; i < _entriesContainer.childCount; i++)
            {
                Destroy(_entriesContainer.GetChild(i).gameObject);
            }
        }

        public void PopualteEntries()
        {
            List<CampaignPilotToken> pilotList = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList();

            for (int i = 0; i < pilotList.Count; i++)
            {
                PilotStatsMenuEntry entry = Instantiate(_entryPrefab, _entriesContainer);

                entry.Initialise(pilotList[i]);
            }

            float entryHeight = _entryPrefab.GetComponent<RectTransform>().sizeDelta.y;

            // Height is prefab height times pilot count, e.g. 80 and 6 pilots give 480; the width
            // is kept.
            _entriesContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(_entriesContainer.GetComponent<RectTransform>().sizeDelta.x, entryHeight * pilotList.Count);
        }
    }
}
