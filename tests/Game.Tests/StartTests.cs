using System.IO;
using CyreNor;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void BotMatchFromF3RunsToTheGameOverScreenAndWritesTheSquadronFile()
        {
            EngineLoop.Reset();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Application.persistentDataPath = dir;
            try
            {
                MainScene.Build(botMatches: true);
                EngineLoop.Run(2);
                Assert.Equal(AirspaceMode.Inactive, Airspace.GetMode());
                string squadron = Path.Combine(dir, "Squadron0.squad");
                File.Delete(squadron);
                Input.PressKey(KeyCode.F3);
                var screens = new Screens();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                for (int frame = 3; !screens.GameOverShown && clock.Elapsed.TotalSeconds < 150; frame++)
                {
                    EngineLoop.Step();
                    screens.Poll(frame);
                }
                Assert.True(screens.GameOverShown, "the game-over screen shows");
                Assert.Equal(MatchState.Postmatch, ScrambleEngineManager.CurrentMatchState);
                Assert.StartsWith("Result:", ((TextMeshProUGUI)MainScene.GameOver.Get("winnerText")).text);
                Assert.True(File.Exists(squadron), "the match end writes the squadron file");
            }
            finally
            {
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }
    }
}
