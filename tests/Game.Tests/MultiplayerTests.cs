using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyreNor;
using Torletro.PlayerLogin;
using Torletro.RoutingServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's client (ScrambleServerManager over NetServerManager, in the start's main scene) against the
    // routing-server stand-in on 127.0.0.1. The other player is a RawPeer speaking the wire protocol.
    [Collection("Engine")]
    public class MultiplayerTests : IDisposable
    {
        /// <summary>
        /// One server process per test instance; its Output text is checked by some tests and
        /// appended to every timeout message.
        /// </summary>
        readonly RoutingServerProcess m_Server = new RoutingServerProcess();
        readonly List<RawPeer> m_Peers = new List<RawPeer>();
        readonly ScrambleServerManager m_Client;
        readonly int m_Id;
        /// <summary>
        /// Created during field initialisation, before the constructor body runs, and removed
        /// recursively in Dispose.
        /// </summary>
        readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public MultiplayerTests()
        {
            EngineLoop.Reset();
            // Set before the scene is built, so the scene sees this test's temporary directory as
            // its persistent data path.
            Application.persistentDataPath = m_Dir;
            Example.MainScene.Build();
            // One engine step runs before the singleton instances and the local player id are
            // read.
            EngineLoop.Step();
            m_Client = ScrambleServerManager.Instance;
            m_Id = PlayerIdentityManager.Instance.GetLocalPlayerID();
            // Set before any connect helper is called, so the lobby connection fetches its server
            // list from the local process; the first test checks this in the server output.
            NetServerManager.ServerListUrl = m_Server.ServerListUrl;
        }

        public void Dispose()
        {
            // The engine loop is reset first, then the peers' sockets, then the server process,
            // and last the directory the scene wrote into.
            EngineLoop.Reset();
            m_Peers.ForEach(p => p.Dispose());
            m_Server.Dispose();
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// The peer's id is the local id plus the offset, so Peer(1) and Peer(1, true) are the same
        /// player on the lobby and game ports. For example, with m_Id 5 both get id 6. Each peer is
        /// tracked for disposal.
        /// </summary>
        RawPeer Peer(int offset, bool game = false)
        {
            var peer = new RawPeer(game ? m_Server.GamePort : m_Server.LobbyPort, m_Id + offset);
            m_Peers.Add(peer);
            return peer;
        }

        /// <summary>
        /// The condition is checked before any step, so one that already holds returns without
        /// stepping. Otherwise the engine is stepped with a 2 ms sleep between checks until it
        /// holds.
        /// </summary>
        void Until(Func<bool> done, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // Fails the test after 15 seconds, naming what was awaited and including the
                // server's output so far.
                Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out waiting for " + what + "\n" + m_Server.Output);
                EngineLoop.Step();
                Thread.Sleep(2);
            }
        }

        (int Type, int Sender, string Body) Await(RawPeer peer, int type, Func<string, bool> match = null)
        {
            (int Type, int Sender, string Body)? found = null;
            // The lambda stores each Take result in the captured variable, and a non-null result
            // ends the wait. The optional match filters the message body.
            Until(() => (found = peer.Take(type, match)) != null, "message " + type + " at " + peer.Id);
            return found.Value;
        }

        void ConnectAndHost(string room, string password)
        {
            bool hosted = false;
            // The callback only sets a flag; the single wait covers both the lobby connection and
            // the room becoming hosted.
            m_Client.HostRoomHelper(() => hosted = true, room, password);
            Until(() => hosted, "the lobby connection and the hosted room");
        }

        RawPeer ConnectAndListPeerRoom(string room, bool password, bool quick = false)
        {
            bool connected = false;
            m_Client.ConnectToLobbyHelper(() => connected = true);
            Until(() => connected, "the lobby connection");
            RawPeer host = Peer(1);
            // The peer announces its own room with sender 0, and the wait ends once the client's
            // room list has an entry keyed by the peer's id.
            host.Send((int)NetMessageType.RoomBroadcast, 0, Room(host.Id, room, password, quick));
            Until(() => m_Client.ReceivedRooms.ContainsKey(host.Id), "the room in the list");
            return host;
        }

        /// <summary>
        /// Plays a joiner's three-step handshake: request, then a successful response from the
        /// host, then an acknowledgement. The join counts as done when the host's room holds two
        /// players.
        /// </summary>
        void JoinHostedRoom(RawPeer peer, string password)
        {
            peer.Send((int)NetMessageType.RoomJoinRequest, m_Id, "{\"_netPlayer\":{\"_id\":" + peer.Id + "},\"_password\":\"" + password + "\"}");
            Assert.Contains("\"_joinSuccessful\":true", Await(peer, (int)NetMessageType.RoomJoinResponse).Body);
            peer.Send((int)NetMessageType.RoomJoinAcknowledgement, m_Id, "{\"_id\":" + peer.Id + "}");
            Until(() => m_Client.ActiveRoom._connectedPlayers.Count == 2, "the joiner in the host's room");
        }

        /// <summary>
        /// Builds a room with the host as its only player, the client's own Application.version,
        /// and room for two players. For example, Room(6, "Quick", false, true) lists player 6 as
        /// both member and host, with quick match on and no password.
        /// </summary>
        static string Room(int host, string name, bool password, bool quick = false) => "{\"_connectedPlayers\":[{\"_id\":" + host + "}],\"_appVersion\":\"" + Application.version
            + "\",\"_roomName\":\"" + name + "\",\"_hostID\":" + host + ",\"_isPasswordProtected\":" + (password ? "true" : "false") + ",\"_isQuickMatch\":" + (quick ? "true" : "false") + ",\"_maxPlayerCount\":2}";

        /// <summary>
        /// The client hosts an open room while a lobby peer receives its broadcast, joins it, and
        /// gets the host's chosen scenario. Chat lines then go each way, and leaving sends a
        /// disconnect and a cancellation.
        /// </summary>
        [Fact]
        public void HostedRoomIsListedJoinedGivenTheScenarioAndChatIsRelayed()
        {
            ConnectAndHost("Blue Room", "");
            Assert.Equal(NetServerConnectionStatus.Connected, m_Client.LobbyStatus);
            Assert.Contains("http: GET / HTTP/1.1 -> server list", m_Server.Output);
            ScenarioDefinition scenario = new ScenarioDefinition { ScenarioName = "Picked by the host", Sections = new List<ScenarioSectionDefinition>() };
            // Chosen before anyone joins, so it is what the joiner is sent in
            // HostSelectScenario_Request after the join.
            ScrambleServerManager.MultiplayerScenarioDefinition.SetScenarioForAllPlayers(scenario);

            RawPeer peer = Peer(1);
            (int _, int sender, string broadcast) = Await(peer, (int)NetMessageType.RoomBroadcast);
            Assert.Equal(m_Id, sender);
            Assert.Contains("\"_roomName\":\"Blue Room\"", broadcast);
            Assert.Contains("\"_isPasswordProtected\":false", broadcast);

            JoinHostedRoom(peer, "");
            Assert.Contains("\"ScenarioName\":\"Picked by the host\"", Await(peer, (int)NetMessageType.HostSelectScenario_Request).Body);
            // The peer sends no scenario response here; the test only waits for the client's
            // pending handshake list to empty.
            Until(() => m_Client.HandshakeRequests.Count == 0, "the scenario handshake to end");

            m_Client.SendRoomChatMessage("Tally ho");
            Assert.Equal("Tally ho", Await(peer, (int)NetMessageType.RoomChatMessage).Body);
            peer.Send((int)NetMessageType.RoomChatMessage, m_Id, "Roger");
            Until(() => m_Client.ActiveRoom.ChatMessages.Count == 1, "the chat line at the host");
            // The host shows the sender under the name "Player_" plus its id, for example Player_6
            // for id 6.
            Assert.Equal(("Roger", "Player_" + peer.Id), (m_Client.ActiveRoom.ChatMessages[0].message, m_Client.ActiveRoom.ChatMessages[0].sender.DisplayName));

            m_Client.LeaveRoom();
            // Leaving sends the peer a disconnect naming the host's id, then a room cancellation,
            // and clears the client's active room.
            Assert.Contains("\"_id\":" + m_Id, Await(peer, (int)NetMessageType.RoomDisconnect).Body);
            Await(peer, (int)NetMessageType.RoomCancelled);
            Assert.Null(m_Client.ActiveRoom);
        }

        [Fact]
        public void RefusedJoinsSayWhy()
        {
            // A wrong password is refused with "Password incorrect". A second, open room fills at
            // two players, so a third peer is refused with "Room full".
            ConnectAndHost("Locked", "secret");
            RawPeer peer = Peer(1);
            Assert.Contains("\"_isPasswordProtected\":true", Await(peer, (int)NetMessageType.RoomBroadcast).Body);
            peer.Send((int)NetMessageType.RoomJoinRequest, m_Id, "{\"_netPlayer\":{\"_id\":" + peer.Id + "},\"_password\":\"guess\"}");
            string refusal = Await(peer, (int)NetMessageType.RoomJoinResponse).Body;
            Assert.Contains("\"_joinSuccessful\":false", refusal);
            Assert.Contains("\"_details\":\"Password incorrect\"", refusal);
            m_Client.LeaveRoom();

            // HostRoom is called directly rather than through the helper; JoinHostedRoom's own
            // waits cover the room coming up.
            m_Client.HostRoom("Open", "");
            // The same peer that was refused now joins with the empty password.
            JoinHostedRoom(peer, "");
            // Offset 2 gives a third id. With the host and the first joiner in the room, it is
            // full at the two players Room-style limits allow.
            RawPeer late = Peer(2);
            late.Send((int)NetMessageType.RoomJoinRequest, m_Id, "{\"_netPlayer\":{\"_id\":" + late.Id + "},\"_password\":\"\"}");
            Assert.Contains("\"_details\":\"Room full\"", Await(late, (int)NetMessageType.RoomJoinResponse).Body);
        }

        [Fact]
        public void JoinerListsARoomHearsARefusalJoinsAndChats()
        {
            // The client joins a password-protected room hosted by a peer. A refusal reaches the
            // join callback and leaves no active room; a later acceptance adds the client after
            // the host, and the host's scenario and chat then reach it.
            RawPeer host = ConnectAndListPeerRoom("Peer Room", true);
            Assert.Equal("Peer Room", m_Client.ReceivedRooms[host.Id]._roomName);

            (bool ok, string details)? answer = null;
            m_Client.JoinRoom(host.Id, "guess", (ok, details) => answer = (ok, details));
            Assert.Contains("\"_password\":\"guess\"", Await(host, (int)NetMessageType.RoomJoinRequest).Body);
            // A refusal carries a null room, and the callback receives exactly the flag and
            // details sent.
            host.Send((int)NetMessageType.RoomJoinResponse, m_Id, "{\"_netRoom\":null,\"_joinSuccessful\":false,\"_details\":\"Password incorrect\"}");
            Until(() => answer != null, "the refusal");
            Assert.Equal((false, "Password incorrect"), answer.Value);
            Assert.Null(m_Client.ActiveRoom);

            answer = null;
            m_Client.JoinRoom(host.Id, "secret", (ok, details) => answer = (ok, details));
            // The filter skips to the request carrying the new password.
            Await(host, (int)NetMessageType.RoomJoinRequest, b => b.Contains("secret"));
            host.Send((int)NetMessageType.RoomJoinResponse, m_Id, "{\"_netRoom\":" + Room(host.Id, "Peer Room", true) + ",\"_joinSuccessful\":true,\"_details\":\"\"}");
            Until(() => answer != null, "the acceptance");
            Assert.Equal((true, ""), answer.Value);
            Assert.Contains("\"_id\":" + m_Id, Await(host, (int)NetMessageType.RoomJoinAcknowledgement).Body);
            // Players are listed in the order the host's room gave them, followed by the client
            // that joined.
            Assert.Equal(new[] { host.Id, m_Id }, m_Client.ActiveRoom._connectedPlayers.Select(p => p._id));
            Assert.False(m_Client.IsHost());

            // The client answers the host's scenario pick and takes it as the match scenario.
            host.Send((int)NetMessageType.HostSelectScenario_Request, m_Id, "{\"ScenarioName\":\"Host's pick\"}");
            Await(host, (int)NetMessageType.HostSelectScenario_Response);
            Assert.Equal("Host's pick", ScrambleServerManager.MultiplayerScenarioDefinition.ScenarioDefinition.ScenarioName);

            host.Send((int)NetMessageType.RoomChatMessage, m_Id, "Welcome");
            Until(() => m_Client.ActiveRoom.ChatMessages.Count == 1, "the chat line at the joiner");
            Assert.Equal("Player_" + host.Id, m_Client.ActiveRoom.ChatMessages[0].sender.DisplayName);
        }

        /// <summary>
        /// The host starts the match: the joiner gets the room cancelled and is sent the game
        /// server's address, then reconnects there with the same id. The host resends that address
        /// as StartGameReconnect, and one turn of planning and simulation is played before the host
        /// disconnects.
        /// </summary>
        [Fact]
        public void HostStartsMovesBothToTheGameServerPlaysATurnAndLeaves()
        {
            ConnectAndHost("Match", "");
            RawPeer peer = Peer(1);
            JoinHostedRoom(peer, "");

            m_Client.StartGame();
            Await(peer, (int)NetMessageType.RoomCancelled);
            string gameServer = Await(peer, (int)NetMessageType.RoomStartGame).Body;
            Assert.Contains("\"_port\":\"" + m_Server.GamePort + "\"", gameServer);
            // Opened before the acknowledgement, since the host answers that acknowledgement by
            // sending StartGameReconnect on the game server.
            RawPeer peerInGame = Peer(1, true);
            peer.Send((int)NetMessageType.RoomStartGameAcknowledgement, m_Id, "{\"_id\":" + peer.Id + "}");
            // The reconnect message carries the same address body the lobby sent.
            Assert.Equal(gameServer, Await(peerInGame, (int)NetMessageType.StartGameReconnect).Body);
            Assert.Equal(NetServerConnectionStatus.Connected, m_Client.GameStatus);
            // Sender 0, matching the room broadcasts in ConnectAndListPeerRoom.
            peerInGame.Send((int)NetMessageType.StartGameReconnectAcknowledgement, 0, "{\"_id\":" + peer.Id + "}");
            Until(() => m_Client.IsGameEstablished(), "the host to see everyone on the game server");
            Assert.True(m_Client.IsInMultiplayerMatch());
            Assert.Contains("game: player " + m_Id + " registered", m_Server.Output);
            peerInGame.Send((int)NetMessageType.ScenarioSectionUpdate_Response, m_Id, "RESPONSE");
            Await(peerInGame, (int)NetMessageType.ScenarioSectionUpdate_Acknowledgement);

            // The joiner's side of the turn exchange: loaded, planning started, ready, its controls, simulation.
            Assert.Contains("\"Sections\":[", Await(peerInGame, (int)NetMessageType.SpawnScenario_Request).Body);
            peerInGame.Send((int)NetMessageType.ScenarioLoaded_Request, m_Id, "LOADED");
            // Echoes each planning-start and ready-up body back, answers the control request with
            // an empty control set for the current turn, and counts planning and simulation
            // starts. The second planning start ends the loop: planning for turn 0, one
            // simulation, then planning for turn 1.
            int plannings = 0, simulations = 0;
            Until(() =>
            {
                if (peerInGame.Take((int)NetMessageType.PlanningPhaseStarted_Request) is { } planning)
                {
                    plannings++;
                    peerInGame.Send((int)NetMessageType.PlanningPhaseStarted_Request, m_Id, planning.Body);
                }
                if (peerInGame.Take((int)NetMessageType.LeavePlanningReadyUp_Request) is { } ready)
                {
                    peerInGame.Send((int)NetMessageType.LeavePlanningReadyUp_Request, m_Id, ready.Body);
                }
                if (peerInGame.Take((int)NetMessageType.SubmitControls_Request) is { } controls)
                {
                    Assert.Contains("\"_controlInputs\":{", controls.Body);
                    // The turn id is read when the request arrives, so it matches the turn being
                    // planned.
                    peerInGame.Send((int)NetMessageType.SubmitControls_Request, m_Id, "{\"_turnID\":" + SimulationMaster.CurrentTurnIndex + ",\"_allControls\":[]}");
                }
                if (peerInGame.Take((int)NetMessageType.SimulationPhaseStarted_Request) != null)
                {
                    simulations++;
                    peerInGame.Send((int)NetMessageType.SimulationPhaseStarted_Request, m_Id, "simulation");
                }
                return plannings == 2;
            }, "a turn planned and simulated on both sides");
            // One simulation has run, and the turn index has moved from 0 to 1.
            Assert.Equal((1, 1), (simulations, SimulationMaster.CurrentTurnIndex));

            m_Client.DoDisconnect();
            // The peer receives the leave request with the host's id as its sender.
            Assert.Equal(m_Id, Await(peerInGame, (int)NetMessageType.LeaveMatch_Request).Sender);
            Until(() => m_Client.GameStatus == NetServerConnectionStatus.Disconnected, "the host to leave after the joiner's answer");
        }

        [Fact]
        public void QuickMatchJoinsAnOpenQuickMatchRoomAndReportsTheStart()
        {
            // The client quick-matches into a peer's open quick-match room. Once it has joined it
            // can no longer cancel, and the game-server address from the host reports the start as
            // successful through the callback.
            RawPeer host = ConnectAndListPeerRoom("Quick", false, true);
            (bool ok, string details)? started = null;
            m_Client.QuickMatchHelper((ok, details) => started = (ok, details));
            Await(host, (int)NetMessageType.RoomJoinRequest);
            host.Send((int)NetMessageType.RoomJoinResponse, m_Id, "{\"_netRoom\":" + Room(host.Id, "Quick", false, true) + ",\"_joinSuccessful\":true,\"_details\":\"\"}");
            Await(host, (int)NetMessageType.RoomJoinAcknowledgement);
            Assert.False(m_Client.CanCancelQuickMatch());
            host.Send((int)NetMessageType.RoomStartGame, m_Id, "{\"_ipAddress\":\"127.0.0.1\",\"_port\":\"" + m_Server.GamePort + "\"}");
            Until(() => started != null, "the quick match's start");
            Assert.True(started.Value.ok);
        }

        /// <summary>
        /// The client joins a peer's room and, when told to start, acknowledges and connects to the
        /// game server. It acknowledges the host's StartGameReconnect, and on disconnect its
        /// receive thread ends.
        /// </summary>
        [Fact]
        public void JoinerFollowsTheHostToTheGameServerAndLeaves()
        {
            bool connected = false;
            m_Client.ConnectToLobbyHelper(() => connected = true);
            Until(() => connected, "the lobby connection");
            RawPeer host = Peer(1);
            // No result callback is passed for this join.
            m_Client.JoinRoom(host.Id, "", null);
            Await(host, (int)NetMessageType.RoomJoinRequest);
            host.Send((int)NetMessageType.RoomJoinResponse, m_Id, "{\"_netRoom\":" + Room(host.Id, "Peer Room", false) + ",\"_joinSuccessful\":true,\"_details\":\"\"}");
            Await(host, (int)NetMessageType.RoomJoinAcknowledgement);

            host.Send((int)NetMessageType.RoomStartGame, m_Id, "{\"_ipAddress\":\"127.0.0.1\",\"_port\":\"" + m_Server.GamePort + "\"}");
            Assert.Contains("\"_id\":" + m_Id, Await(host, (int)NetMessageType.RoomStartGameAcknowledgement).Body);
            Until(() => m_Client.GameStatus == NetServerConnectionStatus.Connected, "the joiner on the game server");
            RawPeer hostInGame = Peer(1, true);
            hostInGame.Send((int)NetMessageType.StartGameReconnect, m_Id, "{\"_ipAddress\":\"127.0.0.1\",\"_port\":\"" + m_Server.GamePort + "\"}");
            Assert.Contains("\"_id\":" + m_Id, Await(hostInGame, (int)NetMessageType.StartGameReconnectAcknowledgement).Body);
            Until(() => m_Client.IsGameEstablished(), "the joiner to count itself reconnected");

            // Reads the private _gameConnection from NetServerManager and that connection's
            // private _clientReceiveThread. The thread is captured before the disconnect so it can
            // still be joined afterwards.
            Thread receiver = (Thread)typeof(NetServerConnection).GetField("_clientReceiveThread", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(typeof(NetServerManager).GetField("_gameConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Client));
            m_Client.DoDisconnect();
            Assert.Equal(NetServerConnectionStatus.Disconnected, m_Client.GameStatus);
            // Join returns false if the thread is still running after 5000 ms.
            Assert.True(receiver.Join(5000), "the receive thread ends after the disconnect");
        }
    }
}
