/*
 * Reads the command line, then runs the game for a bounded number of frames, feeding scheduled
 * inputs before each step. Main handles its own flags and offers each other one to Replays,
 * Multiplayer, Options and Scenarios in turn; if none takes it, the combined usage is printed and
 * Main returns 2. A campaign run returns Campaigns.Run's result without entering the frame loop.
 * Otherwise each frame fires the inputs whose AT matches, steps the engine and polls Screens.
 * Screens records when game-over first shows and when each turn's planning opened, which resolves
 * over+N and turnT+N times, and prints planes when planning ends and when a match ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor;
using CyreNor.Events;
using Rewired;
using TMPro;
using UnityEngine;

namespace Example
{
    // Plays Unity's part: builds the main scene, steps the player loop and feeds keys and Rewired actions at
    // the frames given on the command line; prints what the game logs and the texts of the screens it shows.
    public static class Program
    {
        const string Usage = "usage: example [--frames N] [--until-gameover] [--bots] [--key KEY@AT]... [--action ID@AT]... [--axis ID=VALUE@AT-AT]... "
            + "[--persistent DIR] [--device-id ID] [--seed N] [--campaign squadron-leader|squadron-leader-continue|manager]  (AT: a frame, over+N: N frames after the "
            + "game-over screen shows, or turnT+N: N frames after turn T's planning phase opens)";

        public static int Main(string[] args)
        {
            // frames bounds the loop; a seed of -1 leaves Unity's random state unseeded, while 0
            // is a valid seed.
            int frames = 3000, seed = -1;
            bool bots = false, untilGameOver = false;
            string campaign = null;
            // AT is kept as text and compared as text each frame, so "050" never matches frame 50,
            // whose ToString is "50".
            var inputs = new List<(string at, Action press)>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--frames": frames = int.Parse(v); i++; break;
                    case "--seed": seed = int.Parse(v); i++; break;
                    case "--bots": bots = true; break;
                    case "--until-gameover": untilGameOver = true; break;
                    // Creates the directory if needed (an existing one is fine) and stores its
                    // full path.
                    case "--persistent": Application.persistentDataPath = System.IO.Directory.CreateDirectory(v).FullName; i++; break;
                    case "--device-id": SystemInfo.deviceUniqueIdentifier = v; i++; break;
                    case "--campaign": campaign = v; i++; break;
                    case "--key":
                        // Key names ignore case: "space@120" presses KeyCode.Space before frame
                        // 120 is stepped.
                        KeyCode key = Enum.Parse<KeyCode>(v.Split('@')[0], true);
                        inputs.Add((v.Split('@')[1], () => Input.PressKey(key)));
                        i++;
                        break;
                    case "--axis": // held at the value from the first AT until the second
                        // "3=0.5@10-40" sets axis 3 to 0.5 at frame 10 and back to 0 at frame 40;
                        // either end may also be an over+ or turn form.
                        int axis = int.Parse(v.Split('=')[0]);
                        float value = float.Parse(v.Split('=')[1].Split('@')[0], System.Globalization.CultureInfo.InvariantCulture);
                        string[] span = v.Split('@')[1].Split('-');
                        inputs.Add((span[0], () => ReInput.players.GetPlayer(0).SetAxis(axis, value)));
                        inputs.Add((span[1], () => ReInput.players.GetPlayer(0).SetAxis(axis, 0)));
                        i++;
                        break;
                    case "--action":
                        int action = int.Parse(v.Split('@')[0]);
                        inputs.Add((v.Split('@')[1], () => ReInput.players.GetPlayer(0).PressButton(action)));
                        i++;
                        break;
                    // Each handler returns false without moving i for flags it does not know, so
                    // the next one sees the same argument; the first that accepts it wins.
                    default: if (Replays.Option(args, ref i) || Multiplayer.Option(args, ref i) || Options.Option(args, ref i) || Scenarios.Option(args, ref i)) break; Console.Error.WriteLine(Usage + Replays.Usage + Multiplayer.Usage + Options.Usage + Scenarios.Usage); return 2;
                }
            }
            if (seed >= 0)
            {
                UnityEngine.Random.InitState(seed);
            }
            // As the Unity player does: an exception a script's own thread throws is logged, that thread ends and the
            // player goes on (.NET would end the process).
            System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e =>
            {
                Debug.LogException(e);
                // Returning true marks the exception handled, so the process is not ended.
                return true;
            });
            if (campaign != null)
            {
                return Campaigns.Run(campaign);
            }
            MainScene.Build(bots);
            var screens = new Screens();
            // afterOver is the largest N over all over+N inputs, or 0 if there are none. With
            // over+5 and over+30 and game-over first seen on frame 800, --until-gameover stops
            // after frame 830, once every over+ input has fired.
            int over = -1, afterOver = inputs.Select(p => p.at.StartsWith("over+") ? int.Parse(p.at.Substring(5)) : 0).DefaultIfEmpty().Max();
            // The loop also ends early once the engine has asked to quit.
            for (int frame = 1; frame <= frames && !EngineLoop.QuitRequested; frame++)
            {
                // Inputs fire before the step, so a press lands in that frame's step. over+1 fires
                // on the frame after game-over is first seen; turn3+10 fires when frame minus the
                // frame count recorded for turn 3 equals 10.
                foreach (var input in inputs.Where(p => p.at == frame.ToString() || (over >= 0 && p.at == "over+" + (frame - over))
                    || screens.PlanningOpened.Any(t => p.at == $"turn{t.Key}+{frame - t.Value}")))
                {
                    input.press();
                }
                EngineLoop.Step();
                screens.Poll(frame);
                // Only the first sighting is kept, so later frames with game-over still visible do
                // not move it.
                if (over < 0 && screens.GameOverShown)
                {
                    over = frame;
                }
                // Without --until-gameover, only the frame limit or a quit request ends the loop.
                if (untilGameOver && over >= 0 && frame >= over + afterOver)
                {
                    break;
                }
            }
            EngineLoop.Shutdown();
            return 0;
        }
    }

    // Prints a screen's texts when it becomes visible, as a player would read them, and the planes as the airspace
    // shows them: where each turn starts with the controls given for it (PLANE lines, when the planning phase ends) and
    // when a match ends (END lines).
    public sealed class Screens
    {
        /// <summary>
        /// Each holds last frame's visibility, so a screen is printed only when it changes from
        /// hidden to shown.
        /// </summary>
        bool _banner, _gameOver, _pause;
        /// <summary>
        /// Stays true once set, even if the screen hides again.
        /// </summary>
        public bool GameOverShown { get; private set; }
        /// <summary>
        /// Maps each one-based turn to Time.frameCount when its planning opened; a later opening of
        /// the same turn overwrites it.
        /// </summary>
        public Dictionary<int, int> PlanningOpened { get; } = new Dictionary<int, int>();

        public Screens()
        {
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, () => PlanningOpened[SimulationMaster.CurrentTurnIndex_OneBased] = Time.frameCount);
            EventAggregator.Listen(this, EventDef.PlanningPhaseEnded, () => PrintPlanes("PLANE", "turn " + SimulationMaster.CurrentTurnIndex_OneBased));
            EventAggregator.Listen(this, EventDef.MatchEnded, () => PrintPlanes("END", "sim frame " + SimulationMaster.CurrentSimFrame_Absolute));
        }

        public void Poll(int frame)
        {
            bool banner = MainScene.Banner.IsInTransition;
            if (banner && !_banner)
            {
                Print(frame, "banner", MainScene.Banner.gameObject);
            }
            _banner = banner;
            // Game-over counts as shown when its render parent, read by field name, is active in
            // the hierarchy.
            GameObject render = (GameObject)MainScene.GameOver.Get("_ref_masterRenderParent");
            bool gameOver = render.activeInHierarchy;
            if (gameOver && !_gameOver)
            {
                Print(frame, "game over", render);
                GameOverShown = true;
            }
            _gameOver = gameOver;
            // The pause menu counts as shown while its canvas group is interactable.
            bool pause = ((CanvasGroup)MainScene.PauseMenu.Get("_canvasGroup")).interactable;
            if (pause && !_pause)
            {
                Print(frame, "pause menu", MainScene.PauseMenu.gameObject);
            }
            _pause = pause;
        }

        static void PrintPlanes(string tag, string when)
        {
            foreach (Aircraft plane in Airspace.AllPlanes())
            {
                AircraftGameplayStates s = plane._simStates;
                ControlInputs c = plane.ControlInputCommands;
                // Heading is the Y Euler angle, and hp is summed over every damage component.
                Console.WriteLine(FormattableString.Invariant($"[frame {Time.frameCount}] {tag} {when}: plane {plane.info.AirspaceID} {plane.MyPlayer?.PlayerName} {plane.info.airForce} ")
                    + FormattableString.Invariant($"at {s.PhysicsStates.Position}, heading {s.PhysicsStates.Orientation.eulerAngles.y:0}, pitch/roll/yaw {c.Pitch:0.##}/{c.Roll:0.##}/{c.Yaw:0.##}, ")
                    + $"guns {(c.FireGuns ? "firing" : "safe")}, ammo {plane.AmmoRemaining()}, hp {s.DamageStates.ComponentStates.Sum(d => d.HPRemaining)}, {s.GetPilotInPlay}, destroyed {s.DamageStates.FullyDestroyed}");
            }
        }

        static void Print(int frame, string screen, GameObject root)
        {
            // Empty texts are skipped and newlines become spaces, so each screen prints on one
            // line.
            IEnumerable<string> texts = root.GetComponentsInChildren<TextMeshProUGUI>()
                .Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text.Replace("\n", " "));
            Console.WriteLine($"[frame {frame}] SCREEN {screen}: {string.Join(" | ", texts)}");
        }
    }
}
