/*
 * Tests that options survive a restart, that a new app version resets controller maps once, and
 * that the zero-controls option clears the local plane's commands at the next turn. Each test runs
 * inside InNewUserFolder, which gives it a fresh persistent data folder. Start rebuilds the main
 * scene as a fresh launch would. Several starts in one test share that folder, so what one start
 * saves, the next start reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreNor;
using CyreNor.Options;
using Example;
using Rewired;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Runs a test with Application.persistentDataPath set to a new random temp folder. The
        /// finally block resets the engine and puts back the version and a 1920x1080 full-screen
        /// window, because tests change them. It then deletes the folder, even when the test fails.
        /// </summary>
        static void InNewUserFolder(Action test)
        {
            EngineLoop.Reset();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Application.persistentDataPath = dir;
            try
            {
                test();
            }
            finally
            {
                EngineLoop.Reset();
                Application.version = "1.0.0";
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Simulates one launch: it resets the engine, builds the main scene and runs two frames
        /// before the test goes on.
        /// </summary>
        static void Start()
        {
            EngineLoop.Reset();
            MainScene.Build();
            EngineLoop.Run(2);
        }

        [Fact]
        public void OptionsSetOnTheScreenAreRestoredAndAppliedByTheNextStart() => InNewUserFolder(() =>
        {
            Start();
            // The first start already stores the running version under this key.
            Assert.Equal(Application.version, PlayerPrefs.GetString("Last_Played_App_Version"));
            OptionsModel.UseMetric = true;
            OptionsModel.ZeroControlsOnturnStart = true;
            OptionsModel.InvertControlY = true;
            OptionsModel.JoystickSensitivity = 0.8f;
            OptionsModel.SetOverallAudioVolume(0.25f);
            OptionsModel.SetVSyncEnabled(false);
            OptionsModel.SetResolution(new Resolution { width = 1280, height = 720 });
            OptionsModel.SetFullScreenMode(FullScreenMode.Windowed);
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow); // the next process opens as Unity does
            // vSync is switched back on here, so the final assertion only passes if the restart
            // applies the saved off value.
            QualitySettings.vSyncCount = 1;

            Start();
            Assert.True(OptionsModel.UseMetric && OptionsModel.ZeroControlsOnturnStart && OptionsModel.InvertControlY);
            // Options never set here must come back false. VSync is included because it was saved
            // off.
            Assert.False(OptionsModel.InvertControlX || OptionsModel.InvertCameraY || OptionsModel.VSyncEnabled);
            Assert.Equal(0.8f, OptionsModel.JoystickSensitivity);
            Assert.Equal(0.25f, OptionsModel.OverallVolume);
            // These values are read from Screen and QualitySettings, so this checks that the saved
            // options were applied and not only stored.
            Assert.Equal((1280, 720, FullScreenMode.Windowed, 0), (Screen.width, Screen.height, Screen.fullScreenMode, QualitySettings.vSyncCount));
        });

        [Fact]
        public void ANewAppVersionRestoresTheDefaultControllerMapsOnce() => InNewUserFolder(() =>
        {
            const int Fire = 5;
            Player player = ReInput.players.GetPlayer(0);
            ReInput.mapping.DefaultMaps.Add(new ControllerMap
            {
                controllerType = ControllerType.Keyboard,
                AllMaps = new List<ActionElementMap> { new ActionElementMap { actionId = Fire, keyCode = KeyCode.Space } }
            });
            // Returns the keyboard key bound to Fire, or None when there is no such binding.
            KeyCode Bound() => player.controllers.maps.GetFirstElementMapWithAction(ReInput.controllers.Keyboard, Fire, true)?.keyCode ?? KeyCode.None;
            var log = new List<string>();
            Action<LogType, string> onLog = (t, m) => log.Add(m);
            Debug.LogWritten += onLog;
            try
            {
                Start();
                Assert.Equal(KeyCode.Space, Bound());
                // Rebinds Fire to F in the player's only map, as a user would, so later starts
                // show whether the binding is kept or reset.
                player.controllers.maps.GetAllMaps().Single().AllMaps[0] = new ActionElementMap { actionId = Fire, keyCode = KeyCode.F };

                Start();
                Assert.Equal(KeyCode.F, Bound());

                Application.version = "1.1.0";
                Start();
                Assert.Equal(KeyCode.Space, Bound());
                Assert.Equal("1.1.0", PlayerPrefs.GetString("Last_Played_App_Version"));
                // Two of the three starts log the restore message. The second start kept F, so the
                // messages come from the first start and the version change.
                Assert.Equal(2, log.Count(m => m.Contains("Application update detected, restoring default controls")));
            }
            finally
            {
                // Detaches the log handler and removes the added default map. Keyboard defaults
                // are then reloaded so the Fire binding does not reach other tests.
                Debug.LogWritten -= onLog;
                ReInput.mapping.DefaultMaps.Clear();
                player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            }
        });

        [Fact]
        public void ZeroedControlsOptionCentresTheLocalPlanesControlsAtTheNextTurn() => InNewUserFolder(() =>
        {
            Start();
            OptionsModel.ZeroControlsOnturnStart = true;
            Input.PressKey(KeyCode.F3);
            StepUntilPlanningOfTurn(0);
            EngineLoop.Step();
            Aircraft plane = Airspace.AllPlanes().First(p => p.info.section._ControllingPlayerID == PlayerModel.LocalPlayerID);
            plane.TrySetTurnClimbCommands(new Vector2(0.1f, 0.1f)); // as the controls panel does for the player's stick
            Vector2 steered = plane.TurnClimbCommands;
            Assert.NotEqual(Vector2.zero, steered);
            // At the next turn's planning, the steered value must have moved to
            // PrevTurnClimbCommands and the current commands must be zero.
            StepUntilPlanningOfTurn(1);
            Assert.Equal(steered, plane.PrevTurnClimbCommands);
            Assert.Equal(Vector2.zero, plane.TurnClimbCommands);
        });

        /// <summary>
        /// Steps frames until the turn's planning phase with the airspace in preview, giving up
        /// after 30 seconds. The final assert then fails with the state actually reached instead of
        /// hanging.
        /// </summary>
        static void StepUntilPlanningOfTurn(int turn)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!(ScrambleEngineManager.CurrentMatchState == MatchState.Planning && SimulationMaster.CurrentTurnIndex == turn && Airspace.GetMode() == AirspaceMode.Preview) && clock.Elapsed.TotalSeconds < 30)
            {
                EngineLoop.Step();
            }
            Assert.Equal((MatchState.Planning, turn), (ScrambleEngineManager.CurrentMatchState, SimulationMaster.CurrentTurnIndex));
        }
    }
}
