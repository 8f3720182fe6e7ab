/*
 * Lists every saved match log from the MatchResults folder as a sortie history entry on Start.
 * Each entry's button makes its log the active replay, fills the pilot detail labels and opens the
 * confirmation window. The view-replay button then loads that active replay in full-match mode, so
 * _activeReplay is the state shared between those two buttons.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    public class SortieHistoryMenuController : MonoBehaviour
    {
        [SerializeField] private GameObject _masterContainer = null;
        [SerializeField] private GameObject _sortieHistoryPrefab = null;
        [SerializeField] private Transform _sortieHistoryContainer = null;
        [SerializeField] private Button _viewReplayButton;
        [SerializeField] private GameObject _confirmationWindow = null;
        [SerializeField] private List<TextMeshProUGUI> detailPilotsList = new List<TextMeshProUGUI>();
        /// <summary>
        /// Set only by an entry button, so it stays unset until an entry is chosen.
        /// </summary>
        private ReplayDefinition _activeReplay;

        private void Start()
        {
            List<MatchLog> sortieHistory = LoadSortieHistory();

            for (int i = 0; i < sortieHistory.Count; i++)
            {
                GameObject historyEntry = Instantiate(_sortieHistoryPrefab, _sortieHistoryContainer);
                historyEntry.SetActive(true);

                InitialiseEntry(historyEntry, sortieHistory[i]);
            }

            _viewReplayButton.onClick.AddListener(() =>
            {
                ReplayManager.Instance.SetReplayMode(ReplayMode.FullMatch);

                ReplayManager.Instance.LoadReplay(_activeReplay);
            });
        }

        void InitialiseEntry(GameObject historyEntry, MatchLog matchLog)
        {
            //Set text
            historyEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = matchLog.replay.Metadata.ReplayName;
            historyEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "RAF casualties: " + matchLog.DogfightResult.PlayerSideCasualties;
            historyEntry.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = "LW casualties: " + matchLog.DogfightResult.EnemySideCasualties;
            historyEntry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = "Time: " + GetTimeStringFromTimestep(matchLog.TimeStep);

            //Set button functionality
            historyEntry.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
            {
                // The lambda captures this entry's matchLog, so each button selects its own log.
                _activeReplay = matchLog.replay;
                UpdatePilotResultsDetails(matchLog.DogfightResult.PilotBattleResults);
                _confirmationWindow.SetActive(true);
            });
        }


        public void UpdatePilotResultsDetails(PilotBattleResults results)
        {
            for (int i = 0; i < detailPilotsList.Count; i++)
            {
                detailPilotsList[i].gameObject.SetActive(false);
            }

            // Labels are hidden first so a shorter result list leaves no stale names. The list
            // needs at least as many labels as results.
            for (int i = 0; i < results.BattleResultsList.Count; i++)
            {
                var entry = results.BattleResultsList[i];

                detailPilotsList[i].gameObject.SetActive(true);

                // The InPlay mode is shown as "Lived"; any other mode is shown by its enum
                // name.
                detailPilotsList[i].text = PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotByID(entry.pilotID)._associatedPilot.Name + ": " + (entry.InPlayMode == InPlayMode.InPlay ? "Lived" : entry.InPlayMode.ToString()) + ". Scored " + entry.Kills + " kills";
            }
        }

        private string GetTimeStringFromTimestep(float timestep)
        {
            string timeString = timestep.ToString();

            //The last digit is the time slot of the day, the digits before it are the day
            int halfHour = int.Parse(timeString.Remove(0, timeString.Length - 1));

            // Day is everything before the last digit. A single-digit timestep leaves an empty
            // string, TryParse fails and day stays 0.
            int day = 0;
            int.TryParse(timeString.Remove(timeString.Length - 1), out day);
            string dayOfMonth = "June";
            // Days above 30 roll into July, e.g. timestep 312 gives slot 2 and day 31, so July 1.
            // Hour: 1400.
            if (day > 30)
            {
                dayOfMonth = "July";
                day -= 30;
            }
            dayOfMonth += " " + day;

            return dayOfMonth + ". Hour: " + (800 + (halfHour * 300));
        }

        List<MatchLog> LoadSortieHistory()
        {
            List<MatchLog> files = new List<MatchLog>();

            if(!Directory.Exists(Application.persistentDataPath + "/MatchResults/"))
            {
                // A missing folder gives an empty list, so Start spawns no entries.
                return files;
            }

            // Every file in the folder is parsed, whatever its name, in the order
            // Directory.GetFiles returns, which is not sorted.
            string[] resultFolder = Directory.GetFiles(Application.persistentDataPath + "/MatchResults/");

            for (int i = 0; i < resultFolder.Length; i++)
            {
                StreamReader reader = new StreamReader(resultFolder[i]);
                string fileContent = reader.ReadToEnd();
                reader.Close();

                MatchLog log = JsonUtility.FromJson<MatchLog>(fileContent);

                files.Add(log);
            }

            return files;
        }
    }
}
