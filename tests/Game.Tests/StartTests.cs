using System.IO;
using CyreNor;
using Example;
using Rewired;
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

        [Fact]
        public void TheLocalPlayerClimbsTheirPlaneWithTheStickThroughTheControlsPanel()
        {
            EngineLoop.Reset();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Application.persistentDataPath = dir;
            Player player = ReInput.players.GetPlayer(0);
            try
            {
                MainScene.Build();
                EngineLoop.Run(2);
                Input.PressKey(KeyCode.F3);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (!ScrambleEngineManager.ControlsPanel.CheckControlAllowed() && clock.Elapsed.TotalSeconds < 30)
                {
                    EngineLoop.Step();
                }
                player.PressButton(124);
                EngineLoop.Step();
                Assert.True(ScrambleEngineManager.ScrambleCam_Game.AircraftControlMode, "124 leaves the pre-match view");
                Aircraft plane = UIMaster._selectedAircraft;
                Assert.Same(ScrambleEngineManager.PlayerModel.MainPlayer(), plane.MyPlayer);
                float start = plane._simStates.PhysicsStates.Position.y;
                player.SetAxis(InputConsts.Actions.BRCONTROLINPUT_P, 1);
                EngineLoop.Run(2);
                player.SetAxis(InputConsts.Actions.BRCONTROLINPUT_P, 0);
                Assert.Equal(-0.5f, plane.ControlInputCommands.Pitch, 3);
                while (SimulationMaster.CurrentTurnIndex_OneBased < 2 && clock.Elapsed.TotalSeconds < 90)
                {
                    EngineLoop.Step();
                }
                Assert.True(plane._simStates.PhysicsStates.Position.y > start + 10, "the plane climbs in turn 1");
            }
            finally
            {
                player.ReleaseAll();
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }
    }
}
