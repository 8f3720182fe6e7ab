/*
 * Builds the main scene for bot matches and waits until the airspace reaches Preview. It then
 * presses five function keys and checks that the debug tools are on: flight paths, the
 * atmospherics canvas, debug drawing, the AI panel with one entry per plane, and one dropped
 * debris object. F10 is pressed again to hide the panel, and the match is run into Live to see the
 * debris fall. Any error logged after Preview fails the test.
 */
using System.Collections.Generic;
using System.IO;
using CyreNor;
using CyreNor.AISystem;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugKeysTests
    {
        [Fact]
        public void DebugKeysInABotMatchReloadConfigToggleToolsAndDropDebris()
        {
            EngineLoop.Reset();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Application.persistentDataPath = dir;
            var errors = new List<string>();
            // Keeps every log that is neither Log nor Warning, so errors, asserts and exceptions
            // fail the test at the end.
            System.Action<LogType, string> watch = (type, text) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(text); };
            // One clock caps the waits at 20, 40 and 50 seconds from the start. A wait that runs
            // out leaves its loop, and the asserts that follow fail rather than the test hanging.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                MainScene.Build(botMatches: true);
                EngineLoop.Run(2);
                Input.PressKey(KeyCode.F3);
                while (Airspace.GetMode() != AirspaceMode.Preview && clock.Elapsed.TotalSeconds < 20)
                {
                    EngineLoop.Step();
                }
                // Attached only after Preview, so logs from start-up do not count.
                Debug.LogWritten += watch;
                foreach (KeyCode key in new[] { KeyCode.F1, KeyCode.F2, KeyCode.F6, KeyCode.F9, KeyCode.F10 })
                {
                    Input.PressKey(key);
                    EngineLoop.Run(2);
                }
                Assert.NotEmpty(ScrambleEngineManager.FlightPathManager.GetComponentsInChildren<FlightPath>(true));
                Assert.True(((GameObject)MainScene.Engine.Get("_atmosphericsControlCanvas")).activeSelf);
                Assert.True(ScrambleEngineManager.DrawDebugging);
                AIManagerUI ai = (AIManagerUI)ScrambleEngineManager.AIManager.Get("_debugUI");
                Assert.True(ai.gameObject.activeSelf);
                Assert.Equal(Airspace.AllPlanes().Count, ai.GetComponentsInChildren<AIManagerUIPlaneEntry>().Length);
                Input.PressKey(KeyCode.F10);
                EngineLoop.Run(2);
                Assert.False(ai.gameObject.activeSelf);
                LiveDebris debris = Assert.Single(DebrisMaster.Instance.LiveObjects);
                DebrisState spawned = debris.SimulationState;
                while (Airspace.GetMode() != AirspaceMode.Live && clock.Elapsed.TotalSeconds < 40)
                {
                    EngineLoop.Step();
                }
                EngineLoop.Run(20);
                // After 20 Live frames, the debris's vertical velocity must be more than 1 below
                // its value at spawn.
                Assert.True(debris.SimulationState.Velocity.y < spawned.Velocity.y - 1, "the debris falls");
                Assert.Empty(errors);
            }
            finally
            {
                Debug.LogWritten -= watch;
                // Lets the AI finish any calculation in progress before the loop is reset and the
                // folder removed.
                while (ScrambleEngineManager.AIManager.IsCalculating && clock.Elapsed.TotalSeconds < 50)
                {
                    EngineLoop.Step();
                }
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }
    }
}
