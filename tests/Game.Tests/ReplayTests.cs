using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreNor;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ReplayTests
    {
        const int Turns = 3;

        // A bot match played for three turns and conceded is saved from the game-over screen; back at the menus the replay, played as an
        // ordinary match (the player's section gets no AI, so only the recorded controls can fly it), brings every plane
        // to the same state on the same sim frame. The replay was saved by another version, which the menu flags.
        [Fact]
        public void SavedMatchPlaysBackToTheSameStatesAndAnotherVersionIsFlagged()
        {
            EngineLoop.Reset();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Application.persistentDataPath = dir;
            string version = Application.version;
            try
            {
                MainScene.Build(botMatches: true);
                EngineLoop.Run(2);
                Application.version = "0.9.0";
                Input.PressKey(KeyCode.F3);
                List<string> recorded = RunTurns();
                ScrambleEngineManager.EndMatchImmediately();
                EngineLoop.Run(2);
                Replays.Save("three turns");
                Assert.True(File.Exists(Path.Combine(dir, "Replays", "User", "three turns.txt")));
                Input.PressKey(KeyCode.F4);
                EngineLoop.Run(2);

                Application.version = version;
                MainScene.Engine._runMatchesAsBotMatches = false;
                // A file that is no replay, beside the saved one, does not stop the list.
                File.WriteAllText(Path.Combine(dir, "Replays", "User", "notes.txt"), "not a replay");
                Assert.Contains("older version of the game (0.9.0)", Replays.Load("three turns", ReplayMode.TurnByTurn));
                Assert.True(ReplayManager.IsInReplay);
                Assert.Equal(recorded, RunTurns());
            }
            finally
            {
                Application.version = version;
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }

        static List<string> RunTurns()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            EngineLoop.Run(2);
            while (!(MatchManager.CurrentMatchState == MatchState.Planning && SimulationMaster.CurrentTurnIndex == Turns)
                && clock.Elapsed.TotalSeconds < 40)
            {
                EngineLoop.Step();
            }
            Assert.Equal(Turns, SimulationMaster.CurrentTurnIndex);
            List<string> states = Airspace.AllPlanes().OrderBy(p => p.info.AirspaceID).Select(p => p._simStates).Select(s =>
                $"{SimulationMaster.CurrentSimFrame_Absolute} {s.PhysicsStates.Position.x:R} {s.PhysicsStates.Position.y:R} {s.PhysicsStates.Position.z:R} "
                + $"{s.PhysicsStates.Velocity.x:R} {s.DamageStates.ComponentStates.Sum(c => c.HPRemaining):R} {s.DamageStates.FullyDestroyed}").ToList();
            // The states are read as the turn's planning opens: the AI can finish and the bots end the planning phase
            // between two frames. The AI thread is then let go idle before the match is ended.
            while (!ScrambleEngineManager.AIManager.AllBotsCalculated && clock.Elapsed.TotalSeconds < 40)
            {
                EngineLoop.Step();
            }
            return states;
        }
    }
}
