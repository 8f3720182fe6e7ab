/*
 * Loads campaign briefing texts on Awake from the StreamingAssets CampaignTextEvents folder and
 * hands out lines for a day's schedule. One file is parsed into six named lists of lines, and
 * another into a table that maps intel-strength thresholds to source descriptions. Order texts are
 * picked at random from the list for a task's type. Intel texts pair the nearest threshold at or
 * above a task's intel strength with its enemy count and likelihood.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using System.IO;
using CyreNor;
using ParserFile;

public class CampaignIntelFeedTextReader : MonoBehaviour
{
	private List<string> _cloudyWeatherTexts = new List<string>();
	private List<string> _sunnyWeatherTexts = new List<string>();
	private List<string> _standDownTexts = new List<string>();
	private List<string> _channelPatrolTexts = new List<string>();
	private List<string> _standByTexts = new List<string>();
	private List<string> _raidTexts = new List<string>();
	private Dictionary<float, string> _intelSourceTexts = new Dictionary<float, string>();
	
	private void Awake()
	{
		// Relies on the alphabetical order of the file names: the first file holds the event texts
		// and the second the intel reliability table.
		List<string> txtFilePaths = GetCampaignTextEventsFolders();
		txtFilePaths.Sort(System.StringComparer.OrdinalIgnoreCase);
		ReadTextsFromFile(txtFilePaths[0]);
		ReadIntelSourceTexts(txtFilePaths[1]);
	}

	/// <summary>
	/// Lists every file in the folder except Unity .meta files, as full paths; Awake needs at least
	/// two of them to remain.
	/// </summary>
	public List<string> GetCampaignTextEventsFolders()
	{
		List<string> paths = new List<string>();

		string test = Application.streamingAssetsPath + "/CampaignTextEvents";
		DirectoryInfo dir = new DirectoryInfo(test);
		FileInfo[] info = dir.GetFiles();
		foreach (FileInfo f in info)
		{
			if(!f.Name.Contains(".meta")) // This project has junk folders.
				paths.Add(test + "/" + f.Name);
		}
		return paths;
	}
	/// <summary>
	/// A chunk missing from the file leaves that list as it was, which is empty unless it was read
	/// before.
	/// </summary>
	public void ReadTextsFromFile(string filePath)
	{
		CParserFile file = new CParserFile(filePath);
		CParserFileChunk chunk = file.GetChunk("CloudyWeather");

		if(chunk!=null)
			_cloudyWeatherTexts = chunk.GetLinesAsStrings();

		chunk = file.GetChunk("SunnyWeather");

		if(chunk!=null)
			_sunnyWeatherTexts = chunk.GetLinesAsStrings();

		chunk = file.GetChunk("StandDown");

		if(chunk!=null)
			_standDownTexts = chunk.GetLinesAsStrings();

		chunk = file.GetChunk("ChannelPatrol");

		if(chunk!=null)
			_channelPatrolTexts = chunk.GetLinesAsStrings();

		chunk = file.GetChunk("Standby");

		if(chunk!=null)
			_standByTexts = chunk.GetLinesAsStrings();

		chunk = file.GetChunk("Raid");

		if(chunk!=null)
			_raidTexts = chunk.GetLinesAsStrings();
	}

	public void ReadIntelSourceTexts(string filePath)
	{
		CParserFile file = new CParserFile(filePath);
		CParserFileChunk chunk = file.GetChunk("IntelReliability");

		if(chunk!=null)
		{
			List<KeyValuePair<string, string>> lines = chunk.GetLinesAsKeyValuePairs();

			for(int i=0; i<lines.Count; i++)
			{
				// Parsing with the invariant culture reads "0.5" the same under any system locale;
				// a repeated key makes Dictionary.Add throw.
				_intelSourceTexts.Add(float.Parse(lines[i].Key, CultureInfo.InvariantCulture.NumberFormat), lines[i].Value);
			}
		}
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so every index it returns is valid; an
	/// empty list gives index 0 and throws.
	/// </summary>
	public string GetCloudyWeatherTextLine()
	{
		return _cloudyWeatherTexts[Random.Range(0, _cloudyWeatherTexts.Count)];
	}

	public string GetSunnyWeatherTextLine()
	{
		return _sunnyWeatherTexts[Random.Range(0, _sunnyWeatherTexts.Count)];
	}
	
	public string GetChannelPatrolTextLine()
	{
		return _channelPatrolTexts[Random.Range(0, _channelPatrolTexts.Count)];
	}

	public string GetStandDownWeatherTextLine()
	{
		return _standDownTexts[Random.Range(0, _standDownTexts.Count)];
	}

	public string GetStandByTextLine()
	{
		return _standByTexts[Random.Range(0, _standByTexts.Count)];
	}

	public string GetRaidTextLine()
	{
		return _raidTexts[Random.Range(0, _raidTexts.Count)];
	}

	/// <summary>
	/// Returns null for stand-down tasks and an empty string when no threshold fits; otherwise the
	/// likelihood is truncated to a whole percent, so 0.756 shows as 75%.
	/// </summary>
	public string GetTextFromScheduleTask(CampaignScheduleTask task)
	{
		if(task.taskType == ScheduleTaskType.StandDown)
			return null;
		
		CampaignIntel intel = task.taskIntel;
		string intelSource = GetIntelSourceFromIntelStrength(intel.IntelStrength);
		
		if(!string.IsNullOrEmpty(intelSource))
			intelSource = intelSource + " " + intel.EnemyStrength.ToString() + " planes with a likelyhood of " + ((int)(intel.EnemyAppearanceLikelyhood * 100f)).ToString() + "%";

		return intelSource;
	}

	/// <summary>
	/// Keeps the smallest key that is not below intelStrength and is less than 1 above it; with
	/// keys 0.25, 0.5 and 0.75 and a strength of 0.4, 0.25 is skipped as below, 0.5 is kept at
	/// distance 0.1, and 0.75 is farther away, so the text for 0.5 wins.
	/// </summary>
	private string GetIntelSourceFromIntelStrength(float intelStrength)
	{
		float delta = 1f; // always < 1
		string source = "";
		foreach(KeyValuePair<float, string> source_deviation in _intelSourceTexts)
		{
			if(Mathf.Abs(source_deviation.Key - intelStrength) < delta && source_deviation.Key - intelStrength >= 0)
			{
				delta = Mathf.Abs(source_deviation.Key - intelStrength);
				source = source_deviation.Value;
			}
		}
		
		return source;
	}

	/// <summary>
	/// Task types other than these four give null.
	/// </summary>
	public string GetTextFromCommandOrder(CampaignScheduleTask task)
	{
		switch(task.taskType)
		{
			case ScheduleTaskType.StandDown:
				return GetStandDownWeatherTextLine();
			case ScheduleTaskType.ChannelPatrol:
				return GetChannelPatrolTextLine();
			case ScheduleTaskType.Standby:
				return GetStandByTextLine();
			case ScheduleTaskType.Raid:
				return GetRaidTextLine();
		}
		return null;
	}
}
