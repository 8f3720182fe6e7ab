/*
 * Fills one row of the pilot statistics list from a campaign pilot token's career stats and
 * current stamina.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotStatsMenuEntry : MonoBehaviour
    {
        [SerializeField] private Image _pilotImage = null;
        [SerializeField] private TextMeshProUGUI _pilotName = null;
        [SerializeField] private TextMeshProUGUI _pilotRank = null;
        [SerializeField] private TextMeshProUGUI _pilotKills = null;
        [SerializeField] private TextMeshProUGUI _pilotDamagedAircraft = null;
        [SerializeField] private TextMeshProUGUI _pilotStamina = null;
        [SerializeField] private TextMeshProUGUI _pilotMissions = null;
        [SerializeField] private TextMeshProUGUI _pilotShotsFired = null;
        [SerializeField] private TextMeshProUGUI _pilotHits = null;
        [SerializeField] private TextMeshProUGUI _pilotDistanceFlown = null;
        [SerializeField] private TextMeshProUGUI _pilotBailed = null;
        [SerializeField] private TextMeshProUGUI _pilotMaxSpeed = null;
        [SerializeField] private TextMeshProUGUI _pilotMaxGsPulled = null;

        public void Initialise(CampaignPilotToken token)
        {
            PilotCareerStats stats = token._associatedPilot.Stats;

            _pilotImage.sprite = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites[token._associatedPilot.ImageID];
            _pilotName.text = token._associatedPilot.Name;
            _pilotRank.text = token._associatedPilot.Rank.ToString();
            _pilotKills.text = stats.Kills.ToString();
            // The damaged-aircraft label shows the kill count.
            _pilotDamagedAircraft.text = stats.Kills.ToString();
            // Shows the token's raw _stamina value, unlike the percentage used by the description
            // panel.
            _pilotStamina.text = token._stamina.ToString();
            _pilotMissions.text = stats.Sorties.ToString();
            // Shots fired and hits are not stored stats but sorties or kills times a random factor
            // rolled on each Initialise. Random.Range with ints excludes the maximum, so e.g. 4
            // sorties and a roll of 200 give 800, within 600 to 1196.
            _pilotShotsFired.text = (stats.Sorties * Random.Range(150, 300)).ToString();
            _pilotHits.text = (stats.Kills * Random.Range(25,75)).ToString();
            _pilotDistanceFlown.text = stats.TotalDistance.ToString();
            _pilotMaxSpeed.text = stats.MaxSpeed.ToString();
            _pilotMaxGsPulled.text = stats.MaxGsSupported.ToString();
        }
    }
}
