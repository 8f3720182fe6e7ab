/*
 * Shows campaign event lines in the UI and a battle report panel. AddEventText queues lines as
 * strings; other code and the activity-completed event both call it. DisplayEventsData turns the
 * queued lines into TextMeshPro objects under the container, at Start and on every time advance.
 * Each refresh destroys the previous objects, appends the current-task line and empties the queue.
 * GetTextFromDailySchedule separately picks intel feed lines for the day's weather and tasks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class CampaignEventSummaryManager : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _textPrefab;
        [SerializeField] private Transform _textsContainer;

        [SerializeField] private CampaignBattleReport _battleReportContainer;
        [SerializeField] private CampaignIntelFeedTextReader _intelFeedTextReader;
        private List<string> _textsToDisplay = new List<string>();
        private List<TextMeshProUGUI> _createdTexts = new List<TextMeshProUGUI>();

        private void Start()
        {
            CampaignManager.OnAdvanceTime += DisplayEventsData;
            // Lines queued by this event between refreshes wait in _textsToDisplay and appear in
            // arrival order at the next DisplayEventsData, e.g. "<pilot name> is now Resting".
            CampaignTokenEconomyManager.OnActivityCompleted += pilot => AddEventText(pilot, pilot.state);
            DisplayEventsData();
        }

        private void DisplayEventsData()
        {
            // Old objects are destroyed before new ones are made, and the current-task line is
            // appended after any queued activity lines, so it always shows last.
            _battleReportContainer.gameObject.SetActive(false);
            ClearTexts();
            GatherDailyRaidsInfo();

            foreach (string textToDisplay in _textsToDisplay)
            {
                TextMeshProUGUI newText = Instantiate(_textPrefab, _textsContainer);
                newText.text = textToDisplay;
                _createdTexts.Add(newText);
            }

            _textsToDisplay.Clear();
        }

        private void GatherDailyRaidsInfo()
        {
            // Requires at least one scheduled task; index 0 is read as the day's current task,
            // giving a line like "Current task: Raid".
            AddEventText("Current task: ", PersistentSingleton<CampaignManager>.Instance.DailySchedule.ScheduledTasks[0].taskType);
        }

        private void ClearTexts()
        {
            for (int i = 0; i < _createdTexts.Count; i++)
            {
                Destroy(_createdTexts[i].gameObject);
            }
            _createdTexts.Clear();
        }

        public void DisplayBattleReport(DogfightResult result)
        {
            _battleReportContainer.gameObject.SetActive(true);
            _battleReportContainer.FillBattleReportData(result);
        }

        /// <summary>
        /// Joins the translated subject and predicate with no separator; any spacing comes from the
        /// pieces themselves, as in " is now ".
        /// </summary>
        public void AddEventText(object subject, object predicate)
        {
            string subjectResult = TranslateSubject(subject);
            string predicateResult = TranslatePredicate(predicate);
            string resultingString = subjectResult + predicateResult;
            _textsToDisplay.Add(resultingString);
        }

        /// <summary>
        /// Subjects of any type not checked here translate to an empty string.
        /// </summary>
        private string TranslateSubject(object subject)
        {
            string sentence = "";

            if (subject is CampaignPilotToken)
            {
                sentence = (subject as CampaignPilotToken)._associatedPilot.Name;
            }

            if (subject is SquadronAircraftData)
            {
                sentence = (subject as SquadronAircraftData).airframeType.ToString();
            }

            if (subject is int)
            {
                sentence = subject.ToString();
            }

            if (subject is string)
            {
                sentence = subject.ToString();
            }

            return sentence;
        }

        private string TranslatePredicate(object predicate)
        {
            string sentence = "";

            if (predicate is PilotCampaignState)
            {
                sentence = " is now " + predicate.ToString();
            }

            if (predicate is string)
            {
                sentence = predicate as string;
            }

            if (predicate is ScheduleTaskType)
            {
                sentence = ((ScheduleTaskType)predicate).ToString();
            }

            return sentence;
        }

        public void GetTextFromDailySchedule()
        {
            CampaignDailySchedule campaignDailySchedule = PersistentSingleton<CampaignManager>.Instance.DailySchedule;
            // One slot per task, with at least one so the weather line at index 0 fits even when
            // no tasks are scheduled.
            List<string> campaignDailyIntelText = new List<string>(new string[Mathf.Max(1, campaignDailySchedule.ScheduledTasks.Count)]);

            // Information about Daily Schedule

            switch (campaignDailySchedule.Weather)
            {
                case WeatherType.Clear:
                    campaignDailyIntelText[0] = _intelFeedTextReader.GetSunnyWeatherTextLine();
                    break;
                case WeatherType.Cloudy:
                    campaignDailyIntelText[0] = _intelFeedTextReader.GetCloudyWeatherTextLine();
                    break;
                case WeatherType.Storm:
                    campaignDailyIntelText[0] = _intelFeedTextReader.GetCloudyWeatherTextLine();
                    break;
                default:
                    break;
            }

            // Starts at 1 because index 0 holds the weather line, so the first task gets no intel
            // line of its own.
            for (int i = 1; i < campaignDailySchedule.ScheduledTasks.Count; i++)
            {
                switch (campaignDailySchedule.ScheduledTasks[i].taskType)
                {
                    case ScheduleTaskType.StandDown:
                        campaignDailyIntelText[i] = _intelFeedTextReader.GetStandDownWeatherTextLine();
                        break;
                    case ScheduleTaskType.ChannelPatrol:
                        campaignDailyIntelText[i] = _intelFeedTextReader.GetChannelPatrolTextLine();
                        break;
                    case ScheduleTaskType.Standby:
                        campaignDailyIntelText[i] = _intelFeedTextReader.GetStandByTextLine();
                        break;
                    case ScheduleTaskType.Raid:
                        campaignDailyIntelText[i] = _intelFeedTextReader.GetRaidTextLine();
                        break;
                    default:
                        break;
                }
            }


        }

    }
}
