/*
 * Fills a post-battle report screen from a DogfightResult. It writes the winner and both casualty
 * counts, then adds one prefab row for each pilot result. Rows from the previous call are
 * destroyed first. Each row looks up its pilot by ID in the current squadron and writes name,
 * survival, aircraft state and kills into the row's first four children.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class CampaignBattleReport : MonoBehaviour
    {
        /// <summary>
        /// Rows created by the last FillBattleReportData, kept so that the next call can destroy
        /// them.
        /// </summary>
        List<GameObject> pilotReportList = new List<GameObject>();
        [SerializeField] TextMeshProUGUI winningFactionText;
        [SerializeField] TextMeshProUGUI playerCasualtiesText;
        [SerializeField] TextMeshProUGUI enemyCasualtiesText;
        [SerializeField] GameObject pilotReportPrefab;
        [SerializeField] Transform pilotReportContainer;

        public void FillBattleReportData(DogfightResult battleData)
        {
            ClearPilotReports();
            winningFactionText.text = battleData.WinningAirforce.ToString() + " Victory";
            playerCasualtiesText.text = "You lost " + battleData.PlayerSideCasualties.ToString() + " aircraft";
            enemyCasualtiesText.text = "The enemy lost " + battleData.EnemySideCasualties.ToString() + " aircraft";

            for (int i = 0; i < battleData.PilotBattleResults.BattleResultsList.Count; i++)
            {
                GameObject pilotReport = Instantiate(pilotReportPrefab, pilotReportContainer);
                pilotReportList.Add(pilotReport);
                FillPilotReport(pilotReport.transform, battleData.PilotBattleResults.BattleResultsList[i]);
            }
        }

        private void FillPilotReport(Transform pilotReportObject, PilotBattleResult pilotBattleResult)
        {
            // The pilot comes from the current squadron, not from the battle data. The result's
            // pilotID must exist there.
            CampaignPilotToken pilot = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilotBattleResult.pilotID);
            pilotReportObject.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Pilot: " + pilot._associatedPilot.Name;
            // A pilot counts as alive only when _health is above zero. Zero or less shows Dead.
            pilotReportObject.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Status: " + ((pilot._health > 0) ? "Alive" : "Dead");
            // Damage below 100 counts as surviving. For example, 99.5 shows Alive, while 100 or
            // more shows Destroyed.
            pilotReportObject.GetChild(2).GetComponent<TextMeshProUGUI>().text = "Aircraft: " + ((pilotBattleResult.DamageReceived < 100) ? "Alive" : "Destroyed");
            pilotReportObject.GetChild(3).GetComponent<TextMeshProUGUI>().text = "Kills: " + pilotBattleResult.Kills.ToString();
        }

        private void ClearPilotReports()
        {
            for (int i = 0; i < pilotReportList.Count; i++)
            {
                Destroy(pilotReportList[i]);
            }
            pilotReportList.Clear();
        }
    }
}
