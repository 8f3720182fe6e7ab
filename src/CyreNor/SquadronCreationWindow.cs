/*
 * Drives the new-squadron form. Changing the airforce dropdown shows that side's airframe picker
 * and resets the added aircraft, pilots and hiring browser. AddAircraft adds up to 12 aircraft
 * icons whose drop zones assign a pilot. CreateSquadron checks the three-character ID and hands a
 * new record per aircraft with its pilot token to menuSquadronManagement, then switches to
 * browsing.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CyreNor
{
    public class SquadronCreationWindow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI squadronIdText;
        [SerializeField] private TMP_Dropdown airforceDropdown;
        [SerializeField] private MenuSquadronManagement menuSquadronManagement;
        [SerializeField] private GameObject airframeRAFContainer;
        [SerializeField] private GameObject airframeLWContainer;
        [SerializeField] private GameObject aircraftIconPrefab;
        [SerializeField] private Transform aircraftIconContainer;
        [SerializeField] private PilotHiringBrowser pilotHiringBrowser;

        /// <summary>
        /// Each element is the same object captured by its icon's drop handler, so pilot
        /// assignments made there are visible when the squadron is created.
        /// </summary>
        private List<SquadronAircraftData> addedAircraft = new List<SquadronAircraftData>();
        private List<PilotData> availablePilots = new List<PilotData>();

        #region Setup
        private void Start()
        {
            airforceDropdown.onValueChanged.AddListener(OnAirforceChanged);
        }

        private void OnAirforceChanged(int airforce)
        {
            ClearIcons();

            // The dropdown index is cast straight to AirForceType, so the option order must match
            // the enum values. Other values only clear the state and reload pilots.
            switch ((AirForceType)airforce)
            {
                case AirForceType.RoyalAirForce:
                    airframeLWContainer.SetActive(false);
                    airframeRAFContainer.SetActive(true);
                    break;
                case AirForceType.Luftwaffe:
                    airframeRAFContainer.SetActive(false);
                    airframeLWContainer.SetActive(true);
                    break;
                default:
                    break;
            }

            pilotHiringBrowser.LoadPilots();
        }

        private void ClearIcons()
        {
            //Remove any existing icons
            for (int i = 0; i < aircraftIconContainer.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so the loop's indices stay valid.
                Destroy(aircraftIconContainer.GetChild(i).gameObject);
            }

            addedAircraft.Clear();
            availablePilots.Clear();
            pilotHiringBrowser.ClearAll();
        }
        #endregion Setup

        public void CreateSquadron()
        {
            if(!IsValidSquadronID()) 
            { 
                return; 
            }

            List<SquadronAircraftData> pilots = new List<SquadronAircraftData>();

            for (int i = 0; i < addedAircraft.Count; i++)
            {
                string squadronName = squadronIdText.text;
                squadronName.Remove(squadronName.Length - 1);
                // Each aircraft is rebuilt with the squadron ID text and its airframe type, then
                // given the pilot token from the added aircraft.
                pilots.Add(new SquadronAircraftData(squadronIdText.text, addedAircraft[i].airframeType, null, null));
                pilots[i].pilotToken = addedAircraft[i].pilotToken;
            }

            menuSquadronManagement.CreateSquadron(squadronIdText.text, (AirForceType)airforceDropdown.value, pilots);
            menuSquadronManagement.SwitchToBrowseSquadron();
        }

        private bool IsValidSquadronID()
        {
            // Accepts exactly three characters where the first two are not single digits; the
            // third is not checked, e.g. AB1 passes and A12 fails.
            if (squadronIdText.text.Length == 3)
            {
                int parsedDigit;

                //first two characters should not be numbers
                if (!int.TryParse(squadronIdText.text[0].ToString(), out parsedDigit))
                {
                    return !int.TryParse(squadronIdText.text[1].ToString(), out parsedDigit);
                }
            }

            return false;
        }

        #region Add Aircraft
        public void AddAircraft(int type)
        {
            // At most 12 aircraft; further calls do nothing.
            if (addedAircraft.Count >= 12)
            {
                return;
            }

            var newIcon = Instantiate(aircraftIconPrefab, aircraftIconContainer);

            var aircraft = new SquadronAircraftData("", (AirframeType)type, null, null);

            newIcon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = aircraft.airframeType.ToString();
            addedAircraft.Add(aircraft);

            //Register pilot methodology
            newIcon.GetComponentInChildren<UIDroppableZone>().OnElementAdded += (element, obj) =>
            {
                // The dropped object is cast with as, so anything other than PilotData assigns
                // null.
                aircraft.pilotToken._associatedPilot = obj as PilotData;
            };
        }
        #endregion Add Aircraft
    }
}
