/*
 * Sits on a draggable pilot token and reacts to two things. A right click raises the static
 * OnInspectPilotToken event with the token's CampaignPilotToken. When CampaignAircraftAssignment
 * announces an assignment for this token's own pilot, the token's second child text turns green
 * and names the assigned airframe type. The subscription made in Start is removed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor{
    public class CampaignPilotInspector : MonoBehaviour, IPointerClickHandler{

        public static System.Action<CampaignPilotToken> OnInspectPilotToken;

        public void OnPointerClick(PointerEventData eventData){
            if(eventData.button == PointerEventData.InputButton.Right){
                // The token comes from the sibling DraggableUIElement; any element information
                // that is not a CampaignPilotToken yields null, and no event is raised.
                var elem = GetComponent<DraggableUIElement>().elementInformation as CampaignPilotToken;
                if(OnInspectPilotToken != null && elem != null){
                    OnInspectPilotToken.Invoke(elem);
                }

            }
        }

        public void Start(){
            CampaignAircraftAssignment.OnAssignedAircraft += CheckPilotHasAircraftAssigned;
        }

        public void CheckPilotHasAircraftAssigned(CampaignPilotToken pilot){
            // Every live inspector receives each assignment, so the announced pilot is compared by
            // reference with this token's own.
            if(pilot == GetComponent<DraggableUIElement>().elementInformation as CampaignPilotToken){
                // The second child is taken to hold the status text.
                transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.green;
                var aircraft = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftByID(pilot._associatedPilot.assignedAircraftID);
                transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Aircraft: " + aircraft.airframeType.ToString();
            }
        }

        public void OnDestroy(){
            CampaignAircraftAssignment.OnAssignedAircraft -= CheckPilotHasAircraftAssigned;
        }
    }
}
