using System;
using System.Linq;
using System.Reflection;
using CyreNor;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Host;

namespace Example
{
    // Replay options of the start. The save dialog is part of the main scene (built here, opened by the game-over
    // screen's save button); the replay menu lives in a scene that is not written, so this does what a player does
    // on it through the methods it calls: pick a saved replay by name, choose the mode, start it. It prints the
    // dialog's and the entry's texts, and scrubs the review during a match as a player holding the scrub keys does.
    // AT: a frame, or over+N: N frames after the game-over screen shows.
    public sealed class Replays : MonoBehaviour
    {
        public const string Usage = " [--save-replay NAME@AT] [--load-replay NAME@AT] [--replay-mode TurnByTurn|FullMatch] [--scrub TURN@FRAMES]";
        static Replays s_Player;
        string _save, _saveAt, _load, _loadAt;
        ReplayMode _mode;
        int _scrubTurn = -1, _scrubFrames, _held = -1, _frame, _over = -1;
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public static bool Option(string[] args, ref int i)
        {
            string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
            if (a != "--save-replay" && a != "--load-replay" && a != "--replay-mode" && a != "--scrub")
            {
                return false;
            }
            s_Player ??= new GameObject("ReplayPlayer").AddComponent<Replays>();
            string name = v.Substring(0, Math.Max(0, v.LastIndexOf('@'))), at = v.Substring(v.LastIndexOf('@') + 1);
            switch (args[i++])
            {
                case "--save-replay": s_Player._save = name; s_Player._saveAt = at; break;
                case "--load-replay": s_Player._load = name; s_Player._loadAt = at; break;
                case "--replay-mode": s_Player._mode = Enum.Parse<ReplayMode>(v, true); break;
                case "--scrub": s_Player._scrubTurn = int.Parse(name); s_Player._scrubFrames = int.Parse(at); break;
            }
            return true;
        }

        // The scene's save dialog: a container the ReplayManager shows, with its name field and save button, and the
        // game-over screen's save button wired to it as the designer did.
        public static void BuildSaveDialog(Transform canvas)
        {
            ReplayManager replays = FindObjectOfType<ReplayManager>();
            GameObject dialog = Go("SaveReplayMenu", canvas, false, true);
            dialog.AddComponent<ReplayManagerSaveMenu>().Set("_replayManager", replays)
                .Set("_inputField", Add<TMP_InputField>(dialog.transform, "Name", ui: true))
                .Set("_infoText", Add<TextMeshProUGUI>(dialog.transform, "Info", ui: true))
                .Set("_saveButton", Add<Button>(dialog.transform, "Save", ui: true));
            replays.Set("_saveMenuContainer", dialog).Set("_loadMenuContainer", Go("LoadReplayMenu", canvas, false, true))
                .Set("_masterContainer", Go("ReplayMenus", canvas, true, true));
            Button save = (Button)MainScene.GameOver.Get("_ref_saveReplayButtonComponent");
            save.onClick.AddListener(save.gameObject.AddComponent<ScrambleButtonHelper>().ShowSaveReplay);
        }

        void Update()
        {
            _frame++;
            if (_over < 0 && ((GameObject)MainScene.GameOver.Get("_ref_masterRenderParent")).activeInHierarchy)
            {
                _over = _frame - 1;
            }
            if (_save != null && Due(_saveAt))
            {
                Save(_save);
            }
            if (_load != null && Due(_loadAt))
            {
                Load(_load, _mode);
            }
            Scrub();
            // A continuous replay submits each turn a second of game time after planning opens, however long the
            // AI (which thinks in wall time) takes, as on a screen running in real time: keep frames to real time.
            int ahead = (int)(EngineLoop.FrameStep * 1000 - _clock.ElapsedMilliseconds);
            if (ReplayManager.UnbrokenReplayActive && ahead > 0)
            {
                System.Threading.Thread.Sleep(ahead);
            }
            _clock.Restart();
        }

        bool Due(string at) => at == _frame.ToString() || (_over >= 0 && at == "over+" + (_frame - _over));

        // At the game-over screen: the save button opens the dialog with its default name; type the name, press save.
        public static void Save(string name)
        {
            ((Button)MainScene.GameOver.Get("_ref_saveReplayButtonComponent")).onClick.Invoke();
            ReplayManagerSaveMenu dialog = FindObjectOfType<ReplayManagerSaveMenu>();
            TMP_InputField field = (TMP_InputField)dialog.Get("_inputField");
            Console.WriteLine("REPLAY save dialog: " + field.text);
            field.text = name;
            ((Button)dialog.Get("_saveButton")).onClick.Invoke();
            ReplayDefinition saved = ReplayManager.Instance.GetReplayFileByName(name);
            Console.WriteLine("REPLAY saved " + ReplayManager.ReplayDirectoryPath + name + ".txt: " + saved.Metadata.TurnsPlayed
                + " turns, finished " + saved.Metadata.MatchFinished + ", version " + saved.Metadata.AppVersion);
        }

        // The replay menu: the list of saved replays, the chosen one's entry with the menu's version warning (the menu
        // itself is not built: its warning method gets the two fields it reads), the mode, start. Returns the warning.
        public static string Load(string name, ReplayMode mode)
        {
            ReplayDefinition replay = ReplayManager.GetAllReplays().FirstOrDefault(r => r.Metadata.ReplayName == name);
            if (replay == null)
            {
                Console.WriteLine("REPLAY not found: " + name);
                return null;
            }
            TextMeshProUGUI warning = Add<TextMeshProUGUI>(null, "VersionWarning", false, true);
            ReplaySetUpMenu menu = Go("ReplayMenu", null, false).AddComponent<ReplaySetUpMenu>().Set("_selectedReplay", replay).Set("_versionWarningText", warning);
            typeof(ReplaySetUpMenu).GetMethod("AssignVersionWarningText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
            string shown = warning.gameObject.activeSelf ? warning.text : null;
            Console.WriteLine("REPLAY menu entry: " + replay.Metadata.ReplayName + ", " + replay.Metadata.ReplayDate + (shown != null ? " " + shown : ""));
            Destroy(menu.gameObject);
            Destroy(warning.gameObject);
            ReplayManager.Instance.SetReplayMode(mode);
            ReplayManager.Instance.LoadReplay(replay);
            return shown;
        }

        // In the planning phase of turn N (as its banner counts), once the banner has gone: select (108) opens the
        // review of the last turn, the scrub-back key is held for the given frames, then down (111) returns to preview.
        void Scrub()
        {
            Player player = ReInput.players.GetPlayer(0);
            if (_held >= 0 && ++_held > _scrubFrames)
            {
                player.SetButton(InputConsts.Actions.ScrubFrameReverse, false);
                HistoryScrubber scrubber = HistoryScrubber.Instance;
                Console.WriteLine("REPLAY review: frame " + scrubber.fameCountText.text + ", " + ((TextMeshProUGUI)scrubber.Get("_turnCountText")).text
                    + ", " + string.Join("; ", Airspace.AllPlanes().Select(p => p.info.AirspaceID + " at " + p.transform.position))
                    + ", bullets shown " + ProjectileMaster.Instance.LiveObjects.Count(o => o.gameObject.activeInHierarchy)
                    + ", debris shown " + DebrisMaster.Instance.LiveObjects.Count(o => o.gameObject.activeInHierarchy));
                player.PressButton(111);
                _held = -1;
                _scrubTurn = -1;
            }
            else if (_held >= 0 && Airspace.GetMode() == AirspaceMode.Review)
            {
                player.SetButton(InputConsts.Actions.ScrubFrameReverse, true);
            }
            else if (_held < 0 && _scrubTurn > 0 && MatchManager.CurrentMatchState == MatchState.Planning && SimulationMaster.CurrentTurnIndex_OneBased == _scrubTurn
                && Airspace.GetMode() == AirspaceMode.Preview && !ScrambleEngineManager.PhaseTransitionActive)
            {
                player.PressButton(108);
                _held = 0;
            }
        }
    }
}
