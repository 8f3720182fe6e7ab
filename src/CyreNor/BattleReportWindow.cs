/*
 * Shows the after-action report for the current day and time slot. Show opens the panel and
 * removes entries left from an earlier showing. It then reads the JSON match log whose file name
 * is built from the day counter and time slot. Finally it spawns one entry per pilot result and
 * sets the day-and-time label. Each entry combines the pilot's battle result with the pilot's
 * current squadron stamina and the stamina recorded for that pilot in the replay's initial
 * scenario.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using TMPro;

namespace CyreNor
{
    public class BattleReportWindow : MonoBehaviour
    {
        [SerializeField] private GameObject _masterContainer = null;
        [SerializeField] private Transform _afterActionReportEntriesContainer = null;
        [SerializeField] private AfterActionReportEntry _afterActionReportEntryPrefab = null;
        [SerializeField] private RectTransform _topReference = null;
        [SerializeField] private RectTransform _botReference = null;
        [SerializeField] private TextMeshProUGUI _afterActionReportTimeText = null;

        public void Show()
        {
            _masterContainer.SetActive(true);
            ClearEntries();

            MatchLog matchLog = LoadLastBattleReport();

            // When the log holds no pilot results, the panel closes again and the ShowBattleReport
            // preference is left as it was, so the preference is set to 0 only after a readable
            // report.
            if (matchLog.DogfightResult.PilotBattleResults == null)
            {
                Debug.LogError("Error reading file");
                _masterContainer.SetActive(false);
                return;
            }

            PlayerPrefs.SetInt("ShowBattleReport", 0);

            UpdateTextsFromResult(matchLog);
        }

        void ClearEntries()
        {
            // Starts at 1 so the child at index 0 stays. Destroy only takes effect at the end of
            // the frame, so childCount and the indices do not shift during the loop.
            for (int i = 1; i < _afterActionReportEntriesContainer.childCount; i++)
            {
                Destroy(_afterActionReportEntriesContainer.GetChild(i).gameObject);
            }
        }

        void UpdateTextsFromResult(MatchLog log)
        {
            for (int i = 0; i < log.DogfightResult.PilotBattleResults.BattleResultsList.Count; i++)
            {
                var entry = Instantiate(_afterActionReportEntryPrefab, _afterActionReportEntriesContainer);

                string pilotID = log.DogfightResult.PilotBattleResults.BattleResultsList[i].pilotID;

                // For each scenario section, selects the plane slots whose pilot ID matches this
                // result. These groups are flattened and the first match is taken when the
                // experience value is computed.
                var expStats = log.replay._initialScenarioDefinition.Sections.Select(section => section.PlaneSlots.Where(slot => slot.PilotDef.ID == pilotID));

                float pilotStamina = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(pilotID)._stamina;
                // Scales the scenario pilot's Stamina by 100, e.g. 0.65 becomes 65.
                float experience = expStats.SelectMany(slots => slots).FirstOrDefault().PilotDef.Stamina * 100;
                entry.Initialise(log.DogfightResult.PilotBattleResults.BattleResultsList[i], experience, pilotStamina);

                entry.gameObject.SetActive(true);
            }

            _afterActionReportTimeText.text = GetTimeTextFromTimeStep(log.TimeStep);
        }

        /// <summary>
        /// The time step is the day's digits followed by the slot's digit, as LogResultToFile writes it;
        /// for example, time step 12 (day 1, slot 2) gives Day 2 at 1400.
        /// </summary>
        string GetTimeTextFromTimeStep(int timeStep)
        {
            int day = timeStep / 10;
            int partOfTheDay = timeStep % 10;

            string actualTime = (800 + (partOfTheDay * 300)).ToString();

            return "Day " + (day + 1) + " at " + actualTime;
        }

        MatchLog LoadLastBattleReport()
        {
            int battleCounter = SquadronLeaderManager.Instance.SQLData.DayCounter;
            int timeIndex = SquadronLeaderManager.Instance.SQLData.TimeSlot;

            // The stamp is the day digits followed by the slot digits, e.g. day 3 and slot 1 give
            // Result_31.txt.
            string resultStamp = battleCounter.ToString() + timeIndex.ToString();

            string relativePath = Application.persistentDataPath + "/MatchResults/";

            if(!Directory.Exists(relativePath))
            {
                return default;
            }

            string relativeFilePath = relativePath + "Result_" + resultStamp + ".txt";

            if(!File.Exists(relativeFilePath))
            {
                return default;
            }

            StreamReader reader = new StreamReader(relativeFilePath);
            string fileContent = reader.ReadToEnd();
            reader.Close();

            MatchLog matchLog = JsonUtility.FromJson<MatchLog>(fileContent);
            return matchLog;
        }
    }
}
