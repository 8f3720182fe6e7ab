/*
 * Plays whole matches from the main scene, started with F3, and checks what a player would meet. A
 * bot match runs to the game-over screen and is checked along the way and at its end. A
 * player-flown match is checked for climbing and for where its guns aim. Parallel runs are
 * disabled for the whole assembly because every test drives the same static EngineLoop and scene.
 */
using System.IO;
using System.Linq;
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
            // Rewired's first player, through which the tests press buttons and set axes.
            Player player = ReInput.players.GetPlayer(0);
            try
            {
                MainScene.Build(botMatches: true);
                EngineLoop.Run(2);
                Assert.Equal(AirspaceMode.Inactive, Airspace.GetMode());
                string squadron = Path.Combine(dir, "Squadron0.squad");
                // Deleted first, so its existence at the end proves the match wrote it.
                File.Delete(squadron);
                Input.PressKey(KeyCode.F3);
                var screens = new Screens();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // The frame counter starts at 3, after the two frames Run(2) has stepped. The loop
                // ends at the game-over screen or after 150 seconds.
                for (int frame = 3; !screens.GameOverShown && clock.Elapsed.TotalSeconds < 150; frame++)
                {
                    EngineLoop.Step();
                    screens.Poll(frame);
                    // A kill is reported under the air force of the plane shot down.
                    Assert.All(SimulationMaster.CurrentTurnSimEvents.Where(e => e.Type == SimEventType.KilledLWPlane || e.Type == SimEventType.KilledRAFPlane),
                        e => Assert.Contains(e.Type == SimEventType.KilledLWPlane ? "Luftwaffe" : "RoyalAirForce", e.Description));
                    // At frame 40 the three presses each get two frames, and the airspace must
                    // still be active afterwards.
                    if (frame == 40)
                    {
                        // The game-over screen's open-overlay and exit buttons, pressed mid-match:
                        // the hidden screen must not take them and leave the match.
                        foreach (int button in new[] { 111, 113, 113 })
                        {
                            player.PressButton(button);
                            EngineLoop.Run(2);
                        }
                        Assert.NotEqual(AirspaceMode.Inactive, Airspace.GetMode());
                    }
                }
                Assert.True(screens.GameOverShown, "the game-over screen shows");
                Assert.Equal(MatchState.Postmatch, ScrambleEngineManager.CurrentMatchState);
                Assert.StartsWith("Result:", ((TextMeshProUGUI)MainScene.GameOver.Get("winnerText")).text);
                Assert.True(File.Exists(squadron), "the match end writes the squadron file");
                // A component shot off is listed once, however often it is hit again.
                Aircraft plane = Airspace.AllPlanes()[0];
                // The same hit, from the last plane on the first plane's left elevator, is applied
                // twice; the second time must leave the list of lost components unchanged.
                var hit = new DamageInfo { PartType = DamagePartType.Elevator_Left, DamagePoints = 10000, AttackingPlaneID = Airspace.AllPlanes().Last().info.AirspaceID, HurtPlaneID = plane.info.AirspaceID };
                plane.HandleDamageType(hit);
                string lost = ScrambleEngineManager.StatTracker.GetNameOfComponentsLostByAircraft(plane.info.AirspaceID);
                Assert.Contains("Elevator_Left", lost);
                plane.HandleDamageType(hit);
                Assert.Equal(lost, ScrambleEngineManager.StatTracker.GetNameOfComponentsLostByAircraft(plane.info.AirspaceID));
                // A failed part's debris takes the part's look without changing the shared debris schema.
                FailureDebrisDefinition wing = plane._FailureDebrisDefinitions[0];
                // The prefab reference is kept before requesting debris, so Assert.Same can show
                // the schema still points at the same object afterwards.
                GameObject look = wing.Schema.VisualPrefab;
                DebrisMaster.RequestDebris(wing.ObjectToDuplicate, wing.Schema, plane, Vector3.zero, Quaternion.identity);
                Assert.Same(look, wing.Schema.VisualPrefab);
            }
            finally
            {
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Without bot matches, the local player waits until the controls panel allows input, then
        /// presses 124 to take control of their selected plane. Full pitch-stick input for two
        /// frames makes the plane climb over turn 1, and the plane's aim point leads an enemy
        /// within the bounds of the bullet's flight time.
        /// </summary>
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
                // Waits at most 30 seconds; the same clock also bounds the turn wait below at 90
                // seconds in total.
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
                // Read after the axis is set back to zero, checked to 3 decimal places.
                Assert.Equal(-0.5f, plane.ControlInputCommands.Pitch, 3);
                // Runs until the one-based turn index reaches 2, so turn 1 has been simulated.
                while (SimulationMaster.CurrentTurnIndex_OneBased < 2 && clock.Elapsed.TotalSeconds < 90)
                {
                    EngineLoop.Step();
                }
                // The climb is measured against the altitude read before the stick input.
                Assert.True(plane._simStates.PhysicsStates.Position.y > start + 10, "the plane climbs in turn 1");
                // The guns lead an enemy by its velocity times the bullet's flight time, which lies
                // between the distance over the bullet speed plus and minus the relative speed.
                Aircraft enemy = Airspace.AllPlanes().First(p => p.MyPlayer != plane.MyPlayer);
                var states = enemy._simStates.PhysicsStates;
                float distance = (states.Position - plane._simStates.PhysicsStates.Position).magnitude;
                float relativeSpeed = (plane._simStates.PhysicsStates.Velocity - states.Velocity).magnitude;
                Vector3 lead = plane.CalcAimpointToTarget(enemy) - states.Position;
                Assert.True(Vector3.Dot(lead, states.Velocity) > 0, "the lead is ahead of the enemy");
                // The lead divided by the enemy's speed is the flight time used. For example, at a
                // distance of 1000, a bullet speed of 800 and a relative speed of 200, it must lie
                // between 1000/1000 = 1.0 and 1000/600 ≈ 1.67.
                Assert.InRange(lead.magnitude / states.Velocity.magnitude, distance / (plane.BulletSpeed + relativeSpeed), distance / (plane.BulletSpeed - relativeSpeed));
            }
            finally
            {
                // Releases every held input, so none carries into the next test.
                player.ReleaseAll();
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }
    }
}
