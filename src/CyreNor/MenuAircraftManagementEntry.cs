/*
 * Shows one pairing of an aircraft and a pilot in the squadron management menu, chosen by Index
 * into MenuSquadronManagement's aircraft and pilot lists. The text is refreshed on each enable and
 * whenever UpdateInfo is called. Button clicks are forwarded to the menu, and the aircraft click
 * passes this entry along.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor{
    public class MenuAircraftManagementEntry : MonoBehaviour
    {
        [SerializeField] Button aircraftButton;
        [SerializeField] Button pilotButton;

        [SerializeField] TextMeshProUGUI aircraftIDText;
        [SerializeField] TextMeshProUGUI pilotNameText;

        /// <summary>
        /// Must be set before the entry is enabled, since OnEnable reads both lists at this index;
        /// the same index is used in both lists.
        /// </summary>
        int index;

        public int Index { get => index; set => index = value; }

        // Start is called before the first frame update
        void Start()
        {
            aircraftButton.onClick.AddListener(OnAircraftClicked);
            pilotButton.onClick.AddListener(OnPilotClicked);
        }

        void OnEnable(){
            UpdateInfo();
        }

        public void UpdateInfo(){
            var aircraftData = MenuSquadronManagement.Instance.GetAircrafts()[index];
            var pilotData = MenuSquadronManagement.Instance.GetPilots()[index]._associatedPilot;
            // Identifies the aircraft by its squadron ID followed by its sequence ID.
            aircraftIDText.text = $"{aircraftData.BelongingSquadronID} {aircraftData.AircraftSequenceID}";
            pilotNameText.text = $"{pilotData.Name}";
        }

        void OnPilotClicked(){
            MenuSquadronManagement.Instance.PilotClicked();
        }

        void OnAircraftClicked(){
            MenuSquadronManagement.Instance.AircraftClicked(this);
        }
    }
}
