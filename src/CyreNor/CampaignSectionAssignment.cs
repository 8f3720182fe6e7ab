/*
 * A Unity panel where living squadron pilots are dragged into flight sections for the day. Each
 * OnEnable throws away the old icons, flight objects and the schedule's flights, then builds one
 * icon per living pilot and flights × sections drop zones using counts from the campaign
 * definition. AutofillSections places the highest-level pilots first and pairs pilots that have no
 * aircraft with free aircraft. The close button reads the drop zones back into SquadronFlight
 * objects. Only if every placed pilot has an aircraft does it store them as the daily composition
 * and hide the panel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor
{
    public class CampaignSectionAssignment : MonoBehaviour
    {
       
        [SerializeField]
        DraggableUIElement _pilotPrefab;
        [SerializeField]
        UIDroppableZone _pilotsContainer;

        [SerializeField]
        GameObject _flightPrefab;
        [SerializeField]
        Transform _flightsContainer;
        [SerializeField]
        GameObject _sectionPrefab;
        [SerializeField]
        Button _closeSectionAssignmentButton;

        //Maintain a reference to the created pilots and aircraft
        private List<DraggableUIElement> _createdPilots = new List<DraggableUIElement>();
        private List<DraggableUIElement> _createdAircraft = new List<DraggableUIElement>();
        /// <summary>
        /// One inner list per flight with one drop zone per section, indexed [flight][section] in
        /// the same order as _createdFlightObjects.
        /// </summary>
        private List<List<UIDroppableZone>> _createdSections = new List<List<UIDroppableZone>>();
        private List<GameObject> _createdFlightObjects = new List<GameObject>();

        [SerializeField]
        CampaignMenuManager _menuManager;

        /// <summary>
        /// Read at index flight*2+section. For example, flight 1, section 0 uses entry 2.
        /// </summary>
        [SerializeField]
        private List<string> _sectionNames = new List<string>();

        /// <summary>
        /// Indexed by flight; the entry is also used as that flight's FlightID.
        /// </summary>
        [SerializeField]
        private List<string> _flightNames = new List<string>();

        [SerializeField]
        CampaignActivitySendMenu _activitySendMenu;
        
        public void Start()
        {
            _closeSectionAssignmentButton.onClick.AddListener(OnCloseButtonClicked);
        }

        void OnCloseButtonClicked()
        {
            // On failure the panel stays open and nothing is stored.
            if (AreSectionsValid())
            {
                List<SquadronFlight> flights = GetFlightsComposition();
                // The composition is stored before UpdateCampaignState so the menu refresh sees
                // the new flights.
                PersistentSingleton<CampaignManager>.Instance.SetDailyComposition(flights);

                _menuManager.UpdateCampaignState();
                gameObject.SetActive(false);
            }
            else
            {
                _closeSectionAssignmentButton.OnInputFailed();
            }

            
        }
        /// <summary>
        /// Clearing comes before populating so that reopening does not duplicate icons or flights.
        /// ClearSections also empties the schedule's flights, so the earlier composition is gone
        /// until the panel is closed again.
        /// </summary>
        public void OnEnable()
        {
            ClearPilots();
            ClearSections();
            PopulatePilots();
            PopulateFlightsAndSections();

        }

        void ClearPilots()
        {
            for (int i = 0; i < _createdPilots.Count; i++)
            {
                Destroy(_createdPilots[i].gameObject);
            }
            _createdPilots.Clear();
        }

        void ClearSections()
        {
            PersistentSingleton<CampaignManager>.Instance.DailySchedule.SquadronFlights.Clear();

            // Clear the flights visually
            for (int i = 0; i < _createdFlightObjects.Count; i++)
            {
                Destroy(_createdFlightObjects[i].gameObject);
            }

            _createdFlightObjects.Clear();
            _createdSections.Clear();
        }

        void PopulatePilots()
        {
            // Create a pilot icon for each pilot at the menu screen and assign droppable zones.
            List<CampaignPilotToken> currentPilotList = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList().Where(pilot => pilot._associatedPilot.IsAlive).ToList();
            for (int i = 0; i < currentPilotList.Count; i++)
            {
                // Create the token
                DraggableUIElement newPilotToken = Instantiate(_pilotPrefab, _pilotsContainer.transform);
                SetPilotIconData(newPilotToken , currentPilotList[i]);
                _createdPilots.Add(newPilotToken);
                CampaignPilotToken tokenInfo = currentPilotList[i];
                // Attach to a droppable zone
                newPilotToken.AttachToDroppableZone(_pilotsContainer, tokenInfo);
                tokenInfo.BelongingSectionID = "";
                newPilotToken.elementInformation = tokenInfo;


                // tokenInfo is declared inside the loop, so each button's lambda opens the
                // activity menu for its own pilot.
                newPilotToken.GetComponentInChildren<Button>().onClick.AddListener(() => { _activitySendMenu.OpenWindow(tokenInfo); });

            }
        }

        /// <summary>
        /// Runs in two passes for each section. First it places one pilot from the top-level group,
        /// then it fills the section's remaining capacity from the rest of the pool in order. A
        /// pilot that already has an aircraft ID is placed as is. One without takes the first free
        /// aircraft, and if none is left, the top-group pilot is skipped and stays in the pool,
        /// while running out in the fill pass ends the method.
        /// </summary>
        public void AutofillSections()
        {
                //get all free aircrafts
                List<SquadronAircraftData> aircrafts = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList().Where(aircraft => aircraft.pilotToken == null && aircraft.Status != SquadronAircraftData.AircraftSquadronStatus.Destroyed).ToList();

                // This is the same list as _createdPilots, not a copy.
                List<DraggableUIElement> pilots = _createdPilots;
                //Sort pilot list to get the pilots with the higher experience first
                pilots.Sort((pilot1, pilot2) =>
                {
                    int level1 = (pilot1.elementInformation as CampaignPilotToken)._level;
                    int level2 = (pilot2.elementInformation as CampaignPilotToken)._level;
                    // Returns 1 when level1 <= level2, so higher levels come first. For example,
                    // levels 2, 5, 3 become 5, 3, 2; equal levels have no fixed order.
                    return level1 <= level2 ? 1 : -1;
                });

                //Get the pilots for the sections
                int pilotCap = 0;
                for (int i = 0; i < _createdSections.Count; i++)
                {
                    pilotCap += _createdSections[i].Count;
                }

                List<DraggableUIElement> sectionPilots = new List<DraggableUIElement>();

                for (int i = 0; i < pilotCap; i++)
                {
                    sectionPilots.Add(pilots[i]);
                }

                pilots.RemoveRange(0, pilotCap);

            for (int flightIndex = 0; flightIndex < _createdFlightObjects.Count; flightIndex++)
            {
                // Auto populate sections with pilots
                for (int secIndex = 0; secIndex < _createdSections[flightIndex].Count; secIndex++)
                {
                    // Each pass of this loop uses up exactly one entry, and pilotCap matches the
                    // number of sections, so the entries are used up together with the sections.
                    DraggableUIElement currentPilot = sectionPilots[0];
                    if (string.IsNullOrEmpty((currentPilot.elementInformation as CampaignPilotToken)._associatedPilot.assignedAircraftID))
                    {
                        if (aircrafts.Count > 0)
                        {

                            aircrafts[0].SetPilot(currentPilot.elementInformation as CampaignPilotToken);
                            aircrafts.RemoveAt(0);

                            // Refreshes the icon's inspector after SetPilot so it reflects the new
                            // assignment.
                            currentPilot.GetComponent<CampaignPilotInspector>().CheckPilotHasAircraftAssigned(sectionPilots[0].elementInformation as CampaignPilotToken);

                            currentPilot.AttachToDroppableZone(_createdSections[flightIndex][secIndex], currentPilot.elementInformation);
                            sectionPilots.RemoveAt(0);
                        }
                        else
                        {
                            sectionPilots.RemoveAt(0);
                        }
                    }
                    else
                    {
                        currentPilot.AttachToDroppableZone(_createdSections[flightIndex][secIndex], currentPilot.elementInformation);
                        sectionPilots.RemoveAt(0);
                    }

                    // Fill the section up to its capacity
                    for (int i = _createdSections[flightIndex][secIndex].Elements.Count; i < _createdSections[flightIndex][secIndex].Capacity; i++)
                    {
                        if (pilots.Count == 0)
                            break;
                        DraggableUIElement currentPilot2 = pilots[0];
                        if (string.IsNullOrEmpty((currentPilot2.elementInformation as CampaignPilotToken)._associatedPilot.assignedAircraftID))
                        {
                            if (aircrafts.Count > 0)
                            {
                                aircrafts[0].SetPilot(currentPilot2.elementInformation as CampaignPilotToken);
                                aircrafts.RemoveAt(0);

                                currentPilot2.GetComponent<CampaignPilotInspector>().CheckPilotHasAircraftAssigned(pilots[0].elementInformation as CampaignPilotToken);

                                currentPilot2.AttachToDroppableZone(_createdSections[flightIndex][secIndex], currentPilot2.elementInformation);
                                pilots.RemoveAt(0);
                            }
                            else
                                return;
                        }
                        else
                        {
                            currentPilot2.AttachToDroppableZone(_createdSections[flightIndex][secIndex], currentPilot2.elementInformation);
                            pilots.RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks that every pilot placed in a section has an aircraft assigned
        /// </summary>
        /// <returns> returns a bool indicating if all pilots in sections have an aircraft</returns>
        bool AreSectionsValid()
        {
            // Checked against the composition rebuilt from the drop zones. Empty sections pass, so
            // placing no pilots at all is valid.
            List<SquadronFlight> flightComposition = GetFlightsComposition();
            for (int f = 0; f < flightComposition.Count; f++)
            {
                for (int s = 0; s < flightComposition[f].Sections.Count; s++)
                {
                    for (int p = 0; p < flightComposition[f].Sections[s].Pilots.Count; p++)
                    {
                        if(string.IsNullOrEmpty(flightComposition[f].Sections[s].Pilots[p]._associatedPilot.assignedAircraftID))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Relies on the prefab's child order: 0 name, 1 aircraft, 2 rank, 3 state. The aircraft
        /// text is green when GetAircraftByID finds an aircraft and red otherwise.
        /// </summary>
        void SetPilotIconData(DraggableUIElement pilotIcon, CampaignPilotToken pilotData)
        {
            pilotIcon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilotData._associatedPilot.Name;
            var squadronAircraftData = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(pilotData._associatedPilot.assignedAircraftID);

            string aircraftName = "Aircraft: none";

            if (squadronAircraftData != null)
            {
                aircraftName = "Aircraft: " + squadronAircraftData.airframeType.ToString();
                pilotIcon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.green;
            }
            else
            {
                pilotIcon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.red;
            }
            
            pilotIcon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = aircraftName;
            pilotIcon.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotData._associatedPilot.Progression._decorations.GetRankName();
            pilotIcon.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = pilotData.state.ToString();


        }

        /// <summary>
        /// Relies on the flight prefab having the title at child 0 and the sections container at
        /// child 1. The section prefab holds its drop zone at child 2 and its label at child 0.
        /// </summary>
        void PopulateFlightsAndSections()
        {
            int numFlights = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.SquadronFlights;
            int numSections = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.SectionsPerFlight;
            
            for (int i = 0; i < numFlights; i++)
            {
                // Create the flight
                GameObject newFlight = Instantiate(_flightPrefab, _flightsContainer);
                _createdSections.Add(new List<UIDroppableZone>());
                _createdFlightObjects.Add(newFlight);

                // Update the flight text
                newFlight.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Flight " + _flightNames[i];

                // Get the flight's sections container (layout group)
                Transform sectionsContainer = newFlight.transform.GetChild(1);

                for (int j = 0; j < numSections; j++)
                {
                    GameObject newSection = Instantiate(_sectionPrefab, sectionsContainer.transform);
                    UIDroppableZone droppableZone = newSection.transform.GetChild(2).GetComponent<UIDroppableZone>();
                    // Update the section's text
                    droppableZone.transform.parent.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Section " + _sectionNames[i * 2 + j];
                    // Add the section to the list
                    _createdSections[i].Add(droppableZone);
                }


            }
        }

        /// <summary>
        /// Creates a FlightComposition from the data in the sections
        /// </summary>
        /// <returns>A FlightComposition representing the flights and their sections and pilots </returns>
        public List<SquadronFlight> GetFlightsComposition()
        {
            List<SquadronFlight> flightComposition = new List<SquadronFlight>();
            int numFlights = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.SquadronFlights;
            int numSections = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.SectionsPerFlight;

            // Uses the same campaign counts as PopulateFlightsAndSections, so
            // _createdSections[f][s] matches each index. Empty sections are still added, with no
            // leader.
            for (int f = 0; f < numFlights; f++)
            {
                SquadronFlight newFightVariable = new SquadronFlight();
                newFightVariable.BelongingSquadronID = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SquadronID;
                newFightVariable.FlightID = _flightNames[f];

                for (int s = 0; s < numSections; s++)
                {
                    SquadronSection newSection = new SquadronSection(newFightVariable.FlightID);
                    newSection.SectionID = _sectionNames[f * 2 + s];

                    if (_createdSections[f][s].Elements.Count > 0)
                    {
                        // The first element in a zone becomes the section leader.
                        newSection.SectionLeaderID = (_createdSections[f][s].Elements[0].elementInformation as CampaignPilotToken)._associatedPilot.ID;

                        // The flight leader is the leader of the first non-empty section. For
                        // example, sections [empty] and [P3, P4] make P3 the flight leader.
                        if (string.IsNullOrEmpty(newFightVariable.FlightLeaderID))
                        {
                            newFightVariable.FlightLeaderID = newSection.SectionLeaderID;
                        }

                        for (int p = 0; p < _createdSections[f][s].Elements.Count; p++)
                        {
                            newSection.AddPilot(_createdSections[f][s].Elements[p].elementInformation as CampaignPilotToken);
                        }
                    }

                    newFightVariable.AddSection(newSection);
                }
                flightComposition.Add(newFightVariable);
            }
            
            return flightComposition;
        }
    }
}
