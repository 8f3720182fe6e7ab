/*
 * Lets the player give the currently inspected pilot a free aircraft. Start subscribes ShowWindow
 * to CampaignPilotInspector.OnInspectPilotToken. On each inspection the window opens, destroys the
 * previous icons, and builds one button for each squadron aircraft whose pilotToken is null. It
 * also writes the pilot's name, rank and assigned airframe. Clicking an icon calls SetPilot on
 * that aircraft with the selected pilot, refreshes the labels and raises the static
 * OnAssignedAircraft. The icon list is only rebuilt on the next inspection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignAircraftAssignment : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _pilotNameText;
        [SerializeField] TextMeshProUGUI _pilotRankText;
        [SerializeField] TextMeshProUGUI _pilotAircraftText;
        [SerializeField] Transform _aircraftContainer;
        [SerializeField] Transform _aircraftPrefab;
        [SerializeField] GameObject _windowContainer;
        /// <summary>
        /// Holds every icon made by the last PopulateAvailableAircraft so that ClearIcons can
        /// destroy them.
        /// </summary>
        private List<Transform> _createdAircraftList = new List<Transform>();
        private CampaignPilotToken _selectedPilot;
        public static Action<CampaignPilotToken> OnAssignedAircraft; 
        // Start is called before the first frame update
        void Start()
        {
            CampaignPilotInspector.OnInspectPilotToken += ShowWindow;
        }

        private void OnDestroy()
        {
            // The event is static, so leaving the handler attached would keep calling this
            // component after it is destroyed.
            CampaignPilotInspector.OnInspectPilotToken -= ShowWindow;
        }
        private void PopulateWindow(CampaignPilotToken token)
        {
            _selectedPilot = token;
            // Old icons are removed first. Without this, each inspection would add to the icons
            // from the previous pilot.
            ClearIcons();
            PopulatePilotInfo(_selectedPilot);
            PopulateAvailableAircraft();
            UpdatePilotInfo();
        }

        private void ClearIcons()
        {
            for (int aircraftIndex = 0; aircraftIndex < _createdAircraftList.Count; aircraftIndex++)
            {
                Destroy(_createdAircraftList[aircraftIndex].gameObject);
            }

            _createdAircraftList.Clear();
        }

        private void PopulateAvailableAircraft()
        {
            // Only aircraft with no pilot token get an icon. For example, a squadron of 6 with 4
            // crewed aircraft shows 2 icons.
            List<SquadronAircraftData> availableAircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList().Where(aircraft => aircraft.pilotToken == null).ToList();
            for (int aircraftIndex = 0; aircraftIndex < availableAircraft.Count; aircraftIndex++)
            {
                Transform aircraftIcon = Instantiate(_aircraftPrefab, _aircraftContainer);
                SquadronAircraftData aircraft = availableAircraft[aircraftIndex];
                FillAircraftIcon(aircraft, aircraftIcon);
                _createdAircraftList.Add(aircraftIcon);
                aircraftIcon.GetComponentInChildren<Button>().onClick.AddListener(() => {
                    // _selectedPilot is read when the button is clicked, not when it was built.
                    // This is the pilot from the most recent ShowWindow.
                    aircraft.SetPilot(_selectedPilot);
                    UpdatePilotInfo();
                    OnAssignedAircraft?.Invoke(_selectedPilot);

                });
            }
        }

        private void UpdatePilotInfo()
        {
            _pilotNameText.text = _selectedPilot._associatedPilot.Name;
            _pilotRankText.text = _selectedPilot._associatedPilot.Progression._decorations.GetRankName();
            // A null or empty assignedAircraftID shows the fallback text. Otherwise the ID is
            // looked up in the current squadron to get its airframe type.
            if (!string.IsNullOrEmpty(_selectedPilot._associatedPilot.assignedAircraftID))
            {
                _pilotAircraftText.text = "Aircraft: " + PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(_selectedPilot._associatedPilot.assignedAircraftID).airframeType.ToString();
            }
            else
            {
                _pilotAircraftText.text = "No aircraft assigned";
            }
        }

        public void ShowWindow(CampaignPilotToken token)
        {
            _windowContainer.SetActive(true);
            PopulateWindow(token);
        }

        private void PopulatePilotInfo(CampaignPilotToken token)
        {
            // Reads _selectedPilot, which PopulateWindow sets just before this call.
            _pilotNameText.text = _selectedPilot._associatedPilot.Name;
        }

        private void FillAircraftIcon(SquadronAircraftData data, Transform iconToFill)
        {
            // Expects the prefab's first child to carry a TextMeshProUGUI.
            iconToFill.GetChild(0).GetComponent<TextMeshProUGUI>().text = data.airframeType.ToString();

        }
    }
}
