/*
 * Scripts one player's multiplayer session from the command line. Option stores each recognised
 * flag on a single component, which is created on first use. Start subscribes to chat and then
 * either hosts a room, setting a random scenario once the room exists, or connects to the lobby.
 * Update paces frames to the wall clock and joins the named room the first time it is listed. It
 * also starts the match once the hosted room is full, and sends scheduled chat and disconnects at
 * their frames, which count Update calls from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor;
using Torletro.RoutingServer;
using UnityEngine;

namespace Example
{
    // Multiplayer options of the start. The multiplayer screens live in scenes that are not written, so this
    // does what a player does on them, through the methods those screens call: host a room (and pick a random
    // 1v1 scenario) or join the room of that name from the lobby list, chat, start when the room is full, leave.
    // It prints what the screens would show, and keeps frames to real time as the other player's do.
    // "-serverlist URL" is read by NetServerManager itself.
    public sealed class Multiplayer : MonoBehaviour
    {
        public const string Usage = " [-serverlist URL] [--host-room NAME | --join-room NAME] [--password P] [--chat TEXT@FRAME]... [--leave FRAME]";
        /// <summary>
        /// Created by the first recognised flag; every later flag writes into this same component.
        /// </summary>
        static Multiplayer s_Player;
        /// <summary>
        /// The password defaults to empty, so hosting or joining without --password passes an empty
        /// string.
        /// </summary>
        string _host, _join, _password = "";
        readonly List<(int frame, string text)> _chat = new List<(int, string)>();
        /// <summary>
        /// _leave stays -1 unless given, and since _frame is already 1 on the first Update, -1
        /// never matches.
        /// </summary>
        int _leave = -1, _frame;
        bool _asked, _started;
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        public static bool Option(string[] args, ref int i)
        {
            string v = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] != "-serverlist" && args[i] != "--host-room" && args[i] != "--join-room" && args[i] != "--password"
                && args[i] != "--chat" && args[i] != "--leave")
            {
                return false;
            }
            s_Player ??= new GameObject("MultiplayerPlayer").AddComponent<Multiplayer>();
            // The post-increment leaves i on the value and Program's loop increment steps past it,
            // so each accepted flag consumes one value; -serverlist has no case, so its value is
            // simply skipped.
            switch (args[i++])
            {
                case "--host-room": s_Player._host = v; break;
                case "--join-room": s_Player._join = v; break;
                case "--password": s_Player._password = v; break;
                // Splits at the last '@', so the text may hold '@': "hi@all@120" sends "hi@all" on
                // frame 120.
                case "--chat": s_Player._chat.Add((int.Parse(v.Substring(v.LastIndexOf('@') + 1)), v.Substring(0, v.LastIndexOf('@')))); break;
                case "--leave": s_Player._leave = int.Parse(v); break;
            }
            return true;
        }

        void Start()
        {
            NetRoom.OnChatMessageAdded += m => Console.WriteLine("MULTIPLAYER chat " + m.sender?.DisplayName + ": " + m.message);
            ScrambleServerManager server = ScrambleServerManager.Instance;
            if (_host != null)
            {
                server.HostRoomHelper(() =>
                {
                    Console.WriteLine("MULTIPLAYER hosting room " + _host + " as " + server.LocalPlayer().DisplayName);
                    ScrambleServerManager.MultiplayerScenarioDefinition.SetScenarioForAllPlayers(ScenarioDefinition.GenerateRandomScenario(1, 1));
                }, _host, _password);
            }
            else if (_join != null)
            {
                // A joiner only enters the lobby here; the join itself waits in Update until the
                // room is listed.
                server.ConnectToLobbyHelper(() => Console.WriteLine("MULTIPLAYER in the lobby as " + server.LocalPlayer().DisplayName));
            }
        }

        void Update()
        {
            ScrambleServerManager server = ScrambleServerManager.Instance;
            _frame++;
            // Frame N is due N times FrameStep seconds after the stopwatch started; with a
            // FrameStep of 0.02, frame 50 is due at 1000 ms, so at 940 ms elapsed it sleeps 60.
            // When behind, it does not sleep and makes no catch-up.
            int ahead = (int)(_frame * EngineLoop.FrameStep * 1000 - _clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                System.Threading.Thread.Sleep(ahead);
            }
            NetRoom room = server.ReceivedRooms.Values.FirstOrDefault(r => r._roomName == _join);
            if (room != null && !_asked)
            {
                _asked = true;
                Console.WriteLine("MULTIPLAYER room list: " + room._roomName + (room._isPasswordProtected ? " (password)" : "") + ", " + room._connectedPlayers.Count + "/" + room._maxPlayerCount);
                // The join is asked once even if refused; the outcome arrives later through the
                // callback.
                server.JoinRoom(room._hostID, _password, (ok, details) => Console.WriteLine(ok ? "MULTIPLAYER joined room " + room._roomName : "MULTIPLAYER join refused: " + details));
            }
            // Only the host starts, once the player count equals capacity; _started keeps later
            // full frames from starting again.
            if (_host != null && !_started && server.IsHost() && server.ActiveRoom._connectedPlayers.Count == server.ActiveRoom._maxPlayerCount)
            {
                _started = true;
                Console.WriteLine("MULTIPLAYER room full, host starts the match");
                server.StartGame();
            }
            // Several entries may share a frame; each is sent to the server and echoed into the
            // local room, skipped when there is no active room.
            foreach ((int _, string text) in _chat.Where(c => c.frame == _frame))
            {
                server.SendRoomChatMessage(text);
                server.ActiveRoom?.AddChatMessage(server.LocalPlayer()._id, text);
            }
            if (_frame == _leave)
            {
                Console.WriteLine("MULTIPLAYER leaving");
                server.DoDisconnect();
            }
        }
    }
}
