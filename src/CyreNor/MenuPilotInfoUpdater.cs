/*
 * Fills in the rank and name, nationality, kills and sorties of the selected aircraft's pilot
 * whenever the manager raises OnPlaneChanged. Subscribing in Awake and unsubscribing in OnDestroy
 * keeps it updating while the object is disabled.
 */
namespace CyreNor
{
    using TMPro;
    using UnityEngine;

    public class MenuPilotInfoUpdater : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI pilotNameTMPro;
        [SerializeField] TextMeshProUGUI pilotNationalityTMPro;
        [SerializeField] TextMeshProUGUI pilotKillsTMPro;
        [SerializeField] TextMeshProUGUI pilotSortiesTMPro;

        void Awake()
        {
            MenuScrambledSquadronsManager.OnPlaneChanged += UpdatePilotInfo;
        }

        public void UpdatePilotInfo()
        {
            // Requires a selected button whose aircraft has a pilot token.
            var pilot = MenuScrambledSquadronsManager.Instance.SelectedButton.AircraftData.pilotToken._associatedPilot;
            pilotNameTMPro.text = $"{pilot.PilotShortRank(pilot.Progression._decorations._rank)} {pilot.Name}";
            pilotNationalityTMPro.text = $"Nationality: {pilot.Nationality.ToString()}";
            pilotKillsTMPro.text = $"Confirmed Kills: {pilot.Stats.Kills.ToString()}";
            pilotSortiesTMPro.text = $"Sorties Flown: {pilot.Stats.Sorties}";
        }

        void OnDestroy()
        {
            MenuScrambledSquadronsManager.OnPlaneChanged -= UpdatePilotInfo;
        }
    }
}
