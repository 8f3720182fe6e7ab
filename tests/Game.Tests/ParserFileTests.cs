/*
 * Tests the text-file readers against files written into a temporary Application.dataPath:
 * campaign definitions, intel feed texts and palette configs. Each test writes its input with
 * Write. It then loads that input through the game code, either by a direct call or by building a
 * scene with the component and stepping the engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CyreNor;
using ParserFile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, which matters because these tests
    /// share the static engine and Application paths.
    /// </summary>
    [Collection("Engine")]
    public class ParserFileTests : IDisposable
    {
        /// <summary>
        /// This is only a path: the folder is created by Write or Directory.CreateDirectory. That
        /// is why Dispose checks that it exists.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ParserFileTests()
        {
            EngineLoop.Reset();
            Application.dataPath = _dir;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Application.dataPath = null;
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>
        /// Writes text to a path under the data folder, creating any missing folders, and returns
        /// the full path.
        /// </summary>
        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(_dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CampaignDefinitionReadsChunksNumbersAndKeyValueLines()
        {
            Write("Campaign/CampaignDefinition.txt", string.Join("\r\n",
                "[General]", "MaxPilotCount 12", "SquadronFlights = 3", "PilotsPerSection x", "",
                "[PilotExperience]", "LevelUpExperiencePoints 2.5",
                "[DateLoop]", "DateLoopCycleName Battle of Britain", "Division1 Morning", "Division2 Noon",
                "Division3 Evening",
                "[MaxTasksPerDay]", "2 = 3", "4 5"));
            // Under de-DE the decimal separator is a comma, so reading 2.5 as 2.5 shows the parser
            // does not follow the current culture. The culture is restored even if loading throws.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            CampaignDefinition campaign;
            try
            {
                campaign = CampaignDefinition.CampaignDefinitionFromFile(_dir + "/Campaign/");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // "PilotsPerSection x" is not a number and reads as 0. "SquadronFlights = 3" shows
            // that an equals sign may separate a key from its value.
            Assert.Equal((12, 3, 0, 2.5f), (campaign.MaxPilotCount, campaign.SquadronFlights, campaign.PilotsPerSection, campaign.LevelUpExperiencePoints));
            Assert.Equal("Battle of Britain", campaign.DateLoopCycleName);
            Assert.Equal(new[] { "Morning", "Noon", "Evening" }, campaign.DateLoopDivisionsName);
            // Both "2 = 3" and "4 5" become pairs in the table.
            Assert.Equal(new Dictionary<int, int> { [2] = 3, [4] = 5 }, campaign.DailyTasksMaxGeneration);

            // A folder without the file yields defaults: zero counts, no division names and an
            // empty but non-null task table.
            CampaignDefinition missing = CampaignDefinition.CampaignDefinitionFromFile(_dir + "/None/");
            Assert.Equal((0, null, 0), (missing.MaxPilotCount, missing.DateLoopDivisionsName, missing.DailyTasksMaxGeneration.Count));
        }

        [Fact]
        public void IntelFeedReadsTextLinesAndReliabilityPairs()
        {
            string text = "[Raid]\nBandits crossing the coast, scramble!\n[IntelReliability]\n0.3 Rumours speak of\n0.6 Radar reports\n";
            // Awake takes the texts from the first file and the reliability table from the second,
            // in directory order: both files hold both chunks so the order does not matter.
            Write("StreamingAssets/CampaignTextEvents/Events.txt", text);
            Write("StreamingAssets/CampaignTextEvents/Intel.txt", text);
            CampaignIntelFeedTextReader reader = null;
            EngineLoop.BuildScene(() => reader = new GameObject("Intel").AddComponent<CampaignIntelFeedTextReader>());

            var task = new CampaignScheduleTask
            {
                taskType = ScheduleTaskType.Raid,
                taskIntel = new CampaignIntel { IntelStrength = 0.4f, EnemyStrength = 12, EnemyAppearanceLikelyhood = 0.5f }
            };
            Assert.Equal("Bandits crossing the coast, scramble!", reader.GetRaidTextLine());
            // An intel strength of 0.4 lies between the 0.3 and 0.6 thresholds, and the expected
            // text uses the 0.6 line. It adds the enemy strength 12 and shows the likelihood 0.5
            // as 50%.
            Assert.Equal("Radar reports 12 planes with a likelyhood of 50%", reader.GetTextFromScheduleTask(task));
        }

        [Fact]
        public void PaletteManagerLoadsThePaletteFilePaletteScriptableObjectWrites()
        {
            // The Config folder exists before the asset writes its palette. The config below
            // points PaletteEnemy at Enemy.txt.
            Directory.CreateDirectory(Path.Combine(_dir, "StreamingAssets/Config"));
            var asset = ScriptableObject.CreateInstance<PaletteScriptableObject>();
            var color = new Color(1f, 0.2f, 0.6f, 1f);
            asset._palette._hudTextColor.TextColor = color;
            asset.WritePaletteToPersistentDataPath("Enemy");
            Write("StreamingAssets/Config/PaletteConfig.txt", "[PaletteConfig]\nColoringScheme RAFvsLuftwaffe\nPaletteEnemy Enemy.txt\n");

            EngineLoop.BuildScene(() => new GameObject("Palettes").AddComponent<PaletteManagerSO>());
            // One step after building the scene lets the manager load before Instance is read.
            EngineLoop.Step();

            Assert.Equal(color, PaletteManagerSO.Instance.PaletteEnemy._hudTextColor.TextColor);
        }
    }
}
