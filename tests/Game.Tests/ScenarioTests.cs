/*
 * Tests scenario handling: built-in listing and a save and reload round trip, playing or editing a
 * copy of the live airspace, editor saves with numbered names, instant action, and bomber
 * objectives scored on the game-over screen. Each test calls Start with command-line style
 * options. It then presses function keys and steps the engine with StepUntil until it reaches a
 * state. AssertSpawnedAt compares the airspace's planes with a scenario's slots.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CyreNor;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class ScenarioTests : IDisposable
    {
        /// <summary>
        /// The folder is created when the test class is built, and xUnit builds it once per test,
        /// so each test gets its own folder, which Dispose deletes.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Resets the engine and points persistent data at the folder. It hands the options to
        /// Scenarios.Option, then builds the main scene with or without bot matches and runs two
        /// frames.
        /// </summary>
        void Start(bool bots, params string[] options)
        {
            EngineLoop.Reset();
            Application.persistentDataPath = _dir;
            // Option takes i by reference, so it can consume the value after a flag, as in
            // --scenario BomberRaid@3, and the loop resumes past it. Every option must be
            // accepted.
            for (int i = 0; i < options.Length; i++)
            {
                Assert.True(Scenarios.Option(options, ref i));
            }
            MainScene.Build(bots);
            EngineLoop.Run(2);
        }

        /// <summary>
        /// Reads the AI manager's private _aiProcessThread. The AI counts as idle when that thread
        /// is absent or no longer alive.
        /// </summary>
        static bool AIIdle => !((ScrambleEngineManager.AIManager.Get("_aiProcessThread") as Thread)?.IsAlive ?? false);

        /// <summary>
        /// Steps frames until done is true or 30 seconds pass, then asserts done, so a stalled run
        /// fails instead of hanging.
        /// </summary>
        static void StepUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 30)
            {
                EngineLoop.Step();
            }
            Assert.True(done(), "reached in 30 s");
        }

        static void PlanningWithAIIdle() => StepUntil(() => ScrambleEngineManager.CurrentMatchState == MatchState.Planning && AIIdle);

        /// <summary>
        /// Requires one plane per slot in total. Each slot must match exactly one plane of its
        /// default airframe within 0.01 of its initial position.
        /// </summary>
        static void AssertSpawnedAt(ScenarioDefinition scenario)
        {
            var slots = scenario.Sections.SelectMany(s => s.PlaneSlots).ToList();
            var planes = Airspace.AllPlanes();
            Assert.Equal(slots.Count, planes.Count);
            foreach (ScenarioAirplaneSlotDefinition slot in slots)
            {
                Assert.Single(planes, p => p.info.airframeType == slot.DefaultPlane
                    && Vector3.Distance(slot.InitialAircraftGameplayStates.PhysicsStates.Position, p.transform.position) < 0.01f);
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void BuiltInScenariosAreListedAndASavedScenarioLoadsBackEqual()
        {
            Start(false);
            // Exactly the two built-in scenarios are listed. The names are sorted so that listing
            // order does not matter.
            Assert.Equal(new[] { "BomberRaid", "FighterSweep" }, ScenarioDefinition.GetAllBuiltInScenarios().Select(s => s.ScenarioName).OrderBy(n => n));
            ScenarioDefinition builtIn = ScenarioDefinition.ReadScenarioDefinitionFromFile(true, "BomberRaid");
            Assert.Equal("BomberRaid.txt", ScenarioDefinition.WriteScenarioDefinitionToUserStorage(builtIn));
            ScenarioDefinition loaded = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, "BomberRaid.txt");
            Assert.Equal(JsonUtility.ToJson(builtIn), JsonUtility.ToJson(loaded));
            Assert.Equal(2, loaded.FactionsObjectives.Count);
            // A text file that is not a scenario is skipped, and the user list still holds the
            // saved scenario.
            File.WriteAllText(Path.Combine(_dir, "Scenarios", "User", "notes.txt"), "not a scenario");
            Assert.Equal(new[] { "BomberRaid" }, ScenarioDefinition.GetAllUserScenarios().Select(s => s.ScenarioName));
        }

        [Fact]
        public void F11ThenF7PlaysTheSavedAirspaceAndF8OpensItInTheEditor()
        {
            Start(true);
            Input.PressKey(KeyCode.F3);
            PlanningWithAIIdle();
            // F11 in planning writes a copy of the airspace. It must be the only file in the user
            // folder and must carry the AirspaceCopy- prefix.
            Input.PressKey(KeyCode.F11);
            EngineLoop.Step();
            string file = Path.GetFileName(Directory.GetFiles(Path.Combine(_dir, "Scenarios", "User")).Single());
            Assert.StartsWith("AirspaceCopy-", file);
            Input.PressKey(KeyCode.F7);
            EngineLoop.Step();
            Assert.Equal(Path.GetFileNameWithoutExtension(file), ScrambleEngineManager.CurrentScenario.ScenarioName);
            ScenarioDefinition saved = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, file);
            AssertSpawnedAt(saved);
            Assert.Equal(MainScene.DefaultRules.TurnCount, ((MatchManager)ScrambleEngineManager.ActiveGameplayManager).MyRules.TurnCount);
            PlanningWithAIIdle();
            Input.PressKey(KeyCode.F8);
            EngineLoop.Step();
            // The editor spawns one section per section of the saved file.
            Assert.Equal(saved.Sections.Count, ((ScenarioEditorManager)ScrambleEngineManager.ActiveGameplayManager).SpawnedSections.Count);
            AssertSpawnedAt(saved);
        }

        [Fact]
        public void EditorEditsSavesWithTheNumberedDefaultNameAndF7PlaysTheEditedScenario()
        {
            Start(false, "--editor-add-section", "RAF@4", "--editor-add-section", "LW-bombers@5", "--editor-airframe", "2:Me110@6",
                "--editor-save", "@7", "--editor-save", "@8");
            Input.PressKey(KeyCode.F8);
            EngineLoop.Run(6);
            Assert.IsType<ScenarioEditorManager>(ScrambleEngineManager.ActiveGameplayManager);
            string user = Path.Combine(_dir, "Scenarios", "User");
            // The two saves get serials 000 and 001, and the stored serial number ends at 1.
            Assert.True(File.Exists(Path.Combine(user, "DF1v1_USER_SCENARIO000.txt")));
            Assert.True(File.Exists(Path.Combine(user, "DF1v1_USER_SCENARIO001.txt")));
            Assert.Equal(1, PlayerPrefs.GetInt("USER_SCENARIO_SERIAL_NUMBER"));
            var saved = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, "DF1v1_USER_SCENARIO001.txt");
            Assert.Equal("DF1v1_USER_SCENARIO001", saved.ScenarioName);
            // The first section keeps its Hurricanes, while the second section's planes are Me110
            // after the airframe option.
            Assert.Equal(new[] { AirframeType.Hurricane, AirframeType.Hurricane, AirframeType.Me110, AirframeType.Me110 },
                saved.Sections.SelectMany(s => s.PlaneSlots).Select(p => p.DefaultPlane));
            Input.PressKey(KeyCode.F7);
            EngineLoop.Step();
            Assert.IsType<MatchManager>(ScrambleEngineManager.ActiveGameplayManager);
            AssertSpawnedAt(saved);
        }

        [Fact]
        public void InstantActionGivesThePlayerTheRafSectionOfItsParametersAtARandomHeight()
        {
            Start(false, "--instant-action@3");
            PlanningWithAIIdle();
            Assert.Equal("Instant Action", ScrambleEngineManager.CurrentScenario.ScenarioName);
            var planes = Airspace.AllPlanes();
            Assert.Equal(2, planes.Count(p => p.info.airframeType == AirframeType.Spitfire && p.MyPlayer == ScrambleEngineManager.PlayerModel.MainPlayer()));
            Assert.Equal(2, planes.Count(p => p.info.airframeType == AirframeType.Me109));
            Assert.All(planes, p => Assert.True(p.transform.position.y > 25, "above the 25 m floor"));
        }

        [Fact]
        public void BomberRaidSetsUpBomberObjectivesAndScoresThemAtTheEnd()
        {
            Start(true, "--scenario", "BomberRaid@3");
            PlanningWithAIIdle();
            AssertSpawnedAt(ScenarioDefinition.ReadScenarioDefinitionFromFile(true, "BomberRaid"));
            var objectives = ScrambleEngineManager.CurrentScenario.FactionsObjectives.ToDictionary(f => f.Airforce, f => f.Objectives.Select(o => o.Type));
            Assert.Equal(new[] { Objective.ObjectiveType.Attrition, Objective.ObjectiveType.KillBombers }, objectives[AirForceType.RoyalAirForce]);
            Assert.Equal(new[] { Objective.ObjectiveType.Attrition, Objective.ObjectiveType.DefendBombers }, objectives[AirForceType.Luftwaffe]);
            // Plays past turn 0 into planning with the AI idle before ending the match, so scoring
            // follows at least one played turn.
            StepUntil(() => SimulationMaster.CurrentTurnInfo.TurnIndex > 0 && ScrambleEngineManager.CurrentMatchState == MatchState.Planning && AIIdle);
            ScrambleEngineManager.EndMatchImmediately();
            EngineLoop.Step();
            // The game-over texts are read from its private render parent and joined with "|", so
            // the assertions match neighbouring cells in order.
            var render = (GameObject)MainScene.GameOver.Get("_ref_masterRenderParent");
            string screen = string.Join("|", render.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
            Assert.Contains("|KillBombers|0/0.5 = BAD|Luftwaffe objectives:|", screen);
            Assert.EndsWith("|DefendBombers|3/0.5 = GOOD", screen);
        }
    }
}
