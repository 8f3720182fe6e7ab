/*
 * Rebuilds a menu feed from the current day's schedule each time it is enabled: one spawned text
 * row per task with its order text, a raids summary with one line per task, and the day's weather.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CampaignMenuIntelFeed : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _dayRaidsText;
	[SerializeField] private TextMeshProUGUI _dayWeatherText;
	[SerializeField] private TextMeshProUGUI _timestepEventTextPrefab;
	[SerializeField] private Transform _timestepEventTextsContainer;
	[SerializeField] private CampaignIntelFeedTextReader _intelFeedTextReader;
	private List<TextMeshProUGUI> _createdTexts = new List<TextMeshProUGUI>();

	private void OnEnable() {
		// Clearing first destroys the rows spawned on the previous enable so they don't pile up.
		ClearTexts();
		PopulateFeed();
	}

	private void ClearTexts() {
		for(int i=0; i<_createdTexts.Count; i++) {
			Destroy(_createdTexts[i].gameObject);
		}

		_createdTexts.Clear();
		_dayRaidsText.text = "";
	}

	private void PopulateFeed() {
		List<CyreNor.CampaignScheduleTask> tasks = CyreNor.CampaignManager.Instance.DailySchedule.ScheduledTasks;

		for(int i=0; i<tasks.Count; i++) {
			TextMeshProUGUI textObj = Instantiate(_timestepEventTextPrefab, _timestepEventTextsContainer);
			_createdTexts.Add(textObj);
			// Division names are indexed by task position, so there must be at least as many names
			// as scheduled tasks.
			string divisionName = CyreNor.CampaignManager.Instance.CampaignData._campaignDefinition.DateLoopDivisionsName[i];
			textObj.text = divisionName + ": " + _intelFeedTextReader.GetTextFromCommandOrder(tasks[i]);
			// Appended to after being cleared on enable; a null result adds
			// a blank line.
			_dayRaidsText.text += _intelFeedTextReader.GetTextFromScheduleTask(tasks[i]) + "\n";
		}

		_dayWeatherText.text = "Weather: " + CyreNor.CampaignManager.Instance.DailySchedule.Weather.ToString();
	}
}
