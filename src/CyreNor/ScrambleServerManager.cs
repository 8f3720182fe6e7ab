/*
 * Turns game and lobby events into handshake messages sent through the routing-server base class,
 * and applies incoming messages to local match, lobby menu and player state. Outgoing calls wrap a
 * payload with a request triplet and a target group. Incoming payloads reach DeserializeMessage as
 * ASCII text, are parsed as JSON, bool, int or scenario data, and are mostly answered through
 * CheckForRequestAndRespond or DoHandshakeResponse. _lastLoadedScenario stops a repeated scenario
 * from loading twice, _loadedPlayers tracks peers still loading, and _playerReadyStatus holds
 * lobby readiness and is reseeded on each room update. At game start the host assigns sections and
 * sends SpawnScenario then ScenarioLoaded, while clients load on SpawnScenario and reply
 * ScenarioLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Crest;
using Enviro;
using Rewired;
using Torletro.RoutingServer;
using UnityEngine;

namespace CyreNor
{
    // This class handles all the messages and stuff routed from the routing server.
    // Mainly, this wraps the network code and simplifies sending key information for the game.
    public class ScrambleServerManager : NetServerManager {

        /// <summary>
        /// The base singleton is cast with "as", so this yields null when _instance is not a
        /// ScrambleServerManager.
        /// </summary>
        public static ScrambleServerManager Instance => _instance as ScrambleServerManager;
        /// <summary>
        /// IDs of remote peers that have not yet reported ScenarioLoaded. OnStartGameReconnect
        /// fills it and DeserializeMessage removes entries, so an empty list means every peer has
        /// loaded.
        /// </summary>
        private List<int> _loadedPlayers;
        /// <summary>
        /// Backing cache for the MatchManager property; it is cleared on disconnect so the next
        /// match resolves its own manager.
        /// </summary>
        private MatchManager _matchManager;
        /// <summary>
        /// Passed to Ticker.AddItem with every message written by WriteMessageToTicker.
        /// </summary>
        private const float TICKER_MESSAGE_TIME = 10f;
        /// <summary>
        /// Created on the first ToggleDebugWindow call and only shown or hidden after that.
        /// </summary>
        private GameObject _debugScreen;
        /// <summary>
        /// Created lazily by CreateMyLogFile the first time controls are sent or received.
        /// </summary>
        private OutputLogger _myLogger;
        /// <summary>
        /// Lobby ready flag per player ID. UpdateReadyStatesWhenRoomUpdated seeds new room members
        /// with false and sets this to null when there is no active room.
        /// </summary>
        private Dictionary<int, bool> _playerReadyStatus;

        // Scenario stuffs
        [SerializeField] MultiplayerScenarioDefinitionWrapper _multiplayerScenarioDefinitionWrapper = null;
        /// <summary>
        /// Exposed read-only through MultiplayerScenarios.
        /// </summary>
        [SerializeField] protected MissionPack _multiplayerScenarios = null;
        /// <summary>
        /// The scenario this instance last started. The SpawnScenario and StartGame handlers
        /// compare ScenarioName against it, so a repeated request for the same scenario does not
        /// load it again. It is reset on disconnect.
        /// </summary>
        ScenarioDefinition _lastLoadedScenario;
        /// <summary>
        /// When true, the host assigns sections automatically and loading goes straight to the
        /// MatchManager. When false, loading goes to the AirspaceDeploymentManager, where players
        /// claim sections through ClientControlSection messages.
        /// </summary>
        bool IS_AUTO_ASSIGNMENT = true;
        /// <summary>
        /// File name handed to OutputLogger when the controls log is first created.
        /// </summary>
        string _logFilename = "ScrambleServerLogger.txt";

        /// <summary>
        /// Subscribes so that the ready table follows room membership changes.
        /// </summary>
        protected override void Start() {
            base.Start();
            ActiveRoomUpdated += UpdateReadyStatesWhenRoomUpdated;
        }
        /// <summary>
        /// Unsubscribes the handler added in Start so the event no longer calls into a destroyed
        /// object.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            ActiveRoomUpdated -= UpdateReadyStatesWhenRoomUpdated;
        }

        /// <summary>
        /// Only forwards to the base update.
        /// </summary>
        protected override void Update() {
            base.Update();
        }
      
        /// <summary>
        /// A player leaving a multiplayer match that is not yet in Postmatch first sends LeaveMatch
        /// to the others, so they can mark this player conceded. The real disconnect then waits for
        /// the handshake. In every other case the disconnect happens at once. Local scenario and
        /// match state are reset immediately in both branches.
        /// </summary>
        public override void DoDisconnect() {
            GameplayManager gameplayManager = ScrambleEngineManager.ActiveGameplayManager;
            
            if (gameplayManager != null && gameplayManager is MatchManager && !((gameplayManager as MatchManager).MatchState == MatchState.Postmatch)
            && (gameplayManager as MatchManager).IsMultiplayer()) 
            {
                // base.DoDisconnect runs inside the completion callback, so the leave message goes
                // out before the connection closes.
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.LeaveMatch_Request),
                                   MessageGroup.Others, LocalPlayer()._id,
                                   (callback)=>
                                   {
                                       base.DoDisconnect();
                                       Debug.LogError("ScrambleServerManager :: completed leave match handshake on my end. ");
                                   });
            }
            else
            {
                // just proceed with the disconnect!
                base.DoDisconnect();
            }
            
            // This reset does not wait for the handshake callback above; it runs as soon as the
            // message is queued.
            _multiplayerScenarioDefinitionWrapper.Clear();
            _lastLoadedScenario = null;

            // Fresh empty collections are used instead of null. After a disconnect,
            // HaveAllPlayersLoadedAirspace reports true and IsPlayerReady reports false for
            // everyone.
            _loadedPlayers = new List<int>();
            _matchManager = null;
            _playerReadyStatus = new Dictionary<int, bool>();
        }  

        /// <summary>
        /// Pure pass-through to the base serializer.
        /// </summary>
        protected override byte[] SerializeMessageObject(NetMessageType messageType, object message) {
            return base.SerializeMessageObject(messageType, message);
        }

        /// <summary>
        /// Dispatches on message type. Game-context requests are answered with
        /// CheckForRequestAndRespond and lobby requests with DoHandshakeResponse. Lobby cases
        /// return early while the engine is in Gameplay, so they send no response then. Types not
        /// listed here go to the base implementation.
        /// </summary>
        protected override void DeserializeMessage(NetMessageType messageType, int sender, byte[] serializedObject) {
            switch (messageType) {
                case NetMessageType.SpawnScenario_Request:
                    // The payload is scenario data in ASCII. The wrapper parses it, and the parsed
                    // ScenarioDefinition is read back on the next line.
                    _multiplayerScenarioDefinitionWrapper.SetScenarioFromData(System.Text.Encoding.ASCII.GetString(serializedObject));
                    ScenarioDefinition receivedScenarioDefinition = _multiplayerScenarioDefinitionWrapper.ScenarioDefinition;
                    Debug.Log("ScrambleServerManager :: Client spawn scenario, atmosperic setting: " + receivedScenarioDefinition.AtmosphericsPresetName);

                    // The acknowledgement comes before the load check, so the host's handshake
                    // completes even when the scenario is skipped below.
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);

                    // Loads only when the name changed. For example, if the last scenario was "A",
                    // a second "A" is acknowledged but not reloaded, while "B" is loaded.
                    if (_lastLoadedScenario == null || (_lastLoadedScenario != null && _lastLoadedScenario.ScenarioName != receivedScenarioDefinition.ScenarioName)) {
                        _lastLoadedScenario = receivedScenarioDefinition;
                        LoadAndRunMultiplayerScenario(receivedScenarioDefinition);
                        Debug.Log("ScrambleServerManager :: Client respond to scenario");
                        // Tells the others this client has loaded, which removes it from their
                        // _loadedPlayers lists.
                        DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.ScenarioLoaded_Request), MessageGroup.Others, "LOADED");
                    }
                    break;

                case NetMessageType.ScenarioLoaded_Request:
                    // List.Remove does nothing when the sender is absent, so a duplicate LOADED
                    // message leaves the list unchanged.
                    _loadedPlayers.Remove(sender);
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    break;

                case NetMessageType.LeavePlanningReadyUp_Request:
                    PlayerManager player = ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender);
                    if (player != null) {
                        // The payload is the sender's turn index as decimal text, written by
                        // MarkControlsSubmission. int.Parse throws if the text is not numeric.
                        int turnIndex = int.Parse(System.Text.Encoding.ASCII.GetString(serializedObject));
                        (player as RemotePlayerManager).MarkReadyToLeavePlanning(turnIndex);
                        WriteMessageToTicker($"{player.PlayerName} ready.", Color.yellow);
                    }
                    else {
                        Debug.LogError($"ScrambleServerManager :: Does not have a local copy of player {sender}, can not mark ready to leave Planning.");
                    }

                    // The request is acknowledged whether or not a local copy of the player was
                    // found.
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    break;

                case NetMessageType.PlanningPhaseStarted_Request:
                    // PhaseTime carries tick counts, so DateTime and TimeSpan read them directly.
                    // For example, a gap of 300,000,000 ticks at 100 ns each logs as 30 seconds.
                    PhaseTime phaseTimes = JsonUtility.FromJson<PhaseTime>(System.Text.Encoding.ASCII.GetString(serializedObject));
                    Debug.Log("ScrambleServerManager :: Planning phase started, started at " + new DateTime(phaseTimes._timeNow).ToShortTimeString() + " and will end in " + new TimeSpan(phaseTimes._phaseEndTime - phaseTimes._timeNow).TotalSeconds + " seconds");

                    ((ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender)) as RemotePlayerManager).MatchState = MatchState.Planning;
                    // Mirrors the remote player's phase change onto its RemotePlayerManager before
                    // acknowledging.
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    break;

                case NetMessageType.SimulationPhaseStarted_Request:
                    ((ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender)) as RemotePlayerManager).MatchState = MatchState.Simulation;
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    break;

                // The payload is the JSON of a SerializedSectionControls built by SendControls on
                // the sending peer.
                case NetMessageType.SubmitControls_Request:
                    var jsonOfControls = System.Text.Encoding.ASCII.GetString(serializedObject);
                    SerializedSectionControls controls = JsonUtility.FromJson<SerializedSectionControls>(jsonOfControls);
                    Debug.Log("ScrambleServerManager :: Received controls for " + controls._allControls.Count + " remote aircraft.");

                    // The sender's RemotePlayerManager receives the controls, and they are applied
                    // before the acknowledgement goes back.
                    RemotePlayerManager playerManager = (ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender)) as RemotePlayerManager;
                    playerManager.SetControlsFromNetwork(controls);

                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    
                    // The log header uses the local CurrentTurnIndex at the moment of receipt, not
                    // the _turnID carried in the payload.
                    var log = new List<string>();
                    var turnNumber = SimulationMaster.CurrentTurnIndex;
                    var startingLine = $"-- Controls For Remote Player: {playerManager.PlayerID} for Turn {turnNumber} --";
                    log.Add(startingLine);
                    log.Add(jsonOfControls);
                    if (_myLogger == null) CreateMyLogFile();
                    _myLogger.LogLines(log);
                    break;

                // The bot is looked up by the _botID inside the payload rather than by sender,
                // because the sending peer's ID is not the bot's ID. SendBotControls puts BotID
                // there.
                case NetMessageType.SetBotPlaneControls_Request:
                    var jsonOfBotControls = System.Text.Encoding.ASCII.GetString(serializedObject);
                    SerializedBotControls botControls = JsonUtility.FromJson<SerializedBotControls>(jsonOfBotControls);
                    Debug.Log("ScrambleServerManager :: Received controls for bot " + botControls._botID + "'s aircraft.");

                    BotPlayerManager botPlayerManager = (ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(botControls._botID) as BotPlayerManager);
                    botPlayerManager.SetControlsFromNetwork(botControls._controls);
                    
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    
                    var botlog = new List<string>();
                    var botturnNumber = SimulationMaster.CurrentTurnIndex;
                    var botstartingLine = $"-- Controls For Bot Player: {botPlayerManager.PlayerID} for Turn {botturnNumber} --";
                    botlog.Add(botstartingLine);
                    botlog.Add(jsonOfBotControls);
                    if (_myLogger == null) CreateMyLogFile();
                    _myLogger.LogLines(botlog);
                    break;

                // Records that the remote player has reached Postmatch.
                case NetMessageType.PostMatchStarted_Request:
                    ((ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender)) as RemotePlayerManager).MatchState = MatchState.Postmatch;
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Game);
                    break;

                // The payload is a JSON SectionMessage from NotifySectionUpdated. The response is
                // sent before the menu applies the change.
                case NetMessageType.ScenarioSectionUpdate_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    SectionMessage sectionMessage = JsonUtility.FromJson<SectionMessage>(System.Text.Encoding.ASCII.GetString(serializedObject));

                    DoHandshakeResponse(MessageContext.Lobby, NetMessageType.ScenarioSectionUpdate_Response, NetMessageType.ScenarioSectionUpdate_Acknowledgement, sender, "RESPONSE");
                    MenuScrambledSquadronsManager.Instance.UpdateSection(sectionMessage);
                    break;

                // The host pushes its scenario so clients open the ScrambleSquadrons screen with
                // it. If parsing yields no scenario, nothing is answered and the screen does not
                // change.
                case NetMessageType.RoomScrambleSquadrons_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    _multiplayerScenarioDefinitionWrapper.SetScenarioFromData(System.Text.Encoding.ASCII.GetString(serializedObject));
                    ScenarioDefinition updatedScenarioDefinition = _multiplayerScenarioDefinitionWrapper.ScenarioDefinition;
                    if (updatedScenarioDefinition != null) {
                        Debug.Log("ScrambleServerManager :: Client send load match response."); 
                        DoHandshakeResponse(MessageContext.Lobby, NetMessageType.RoomScrambleSquadrons_Response, NetMessageType.RoomScrambleSquadrons_Acknowledgement, sender, "RESPONSE");
                        ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.ScrambleSquadrons);
                        MenuScrambledSquadronsManager.Instance.Scenario = updatedScenarioDefinition;
                    }
                    break;

                // The flag is stored only for players already in the table. The response and the
                // menu toggle happen for every sender.
                case NetMessageType.RoomScrambleSquadronsPlayerReadyState_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    if (_playerReadyStatus.ContainsKey(sender)) {
                        // Boolean.Parse accepts "True" and "False" in any case, which matches the
                        // bool.ToString text sent by SendTogglePlayerReadyStatus.
                        bool receivedReadyState = Boolean.Parse(System.Text.Encoding.ASCII.GetString(serializedObject));
                        _playerReadyStatus[sender] = receivedReadyState;
                    }
                    
                    DoHandshakeResponse(MessageContext.Lobby, NetMessageType.RoomScrambleSquadronsPlayerReadyState_Response, NetMessageType.RoomScrambleSquadronsPlayerReadyState_Acknowledgement, sender, "RESPONSE");
                    MenuScrambledSquadronsManager.Instance.TogglePlayerReadyStatus(sender);
                    break;

                // Only the host sends this. Clients set the scenario, mark it as loaded and move
                // into gameplay, unless the same scenario name was already started.
                case NetMessageType.RoomScrambleSquadronsStartGame_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    _multiplayerScenarioDefinitionWrapper.SetScenarioFromData(System.Text.Encoding.ASCII.GetString(serializedObject));
                    ScenarioDefinition scenarioDefinition = _multiplayerScenarioDefinitionWrapper.ScenarioDefinition;
                    DoHandshakeResponse(MessageContext.Lobby, NetMessageType.RoomScrambleSquadronsStartGame_Response, NetMessageType.RoomScrambleSquadronsStartGame_Acknowledgement, sender, "RESPONSE");

                    if (_lastLoadedScenario == null || (_lastLoadedScenario != null && _lastLoadedScenario.ScenarioName != scenarioDefinition.ScenarioName)) {

                        // Only host sends a request to start game, so here we can switch to director mode for the latest "friend" game.
                        // This means that if the host clicks "play" on another room then any original rooms will start to independently simulate.
                        MenuScrambledSquadronsManager.Instance.Scenario = scenarioDefinition;
                        // _lastLoadedScenario is set before the transition, so a repeated
                        // StartGame for the same scenario matches the guard above.
                        ScrambleEngineManager.CurrentScenario = scenarioDefinition;
                        _lastLoadedScenario = scenarioDefinition;
                        ScrambleEngineManager.TransitionToGameplayFromMenu(scenarioDefinition, true);
                        StartGame();
                    }  
                    break;

                // The payload is a JSON MatchRules object sent by SendMatchRules. It is applied to
                // the menu after responding.
                case NetMessageType.RoomScrambleSquadronsMatchRules_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    MatchRules receivedMatchRules = JsonUtility.FromJson<MatchRules>(System.Text.Encoding.ASCII.GetString(serializedObject));
                    DoHandshakeResponse(MessageContext.Lobby, NetMessageType.RoomScrambleSquadronsMatchRules_Response, NetMessageType.RoomScrambleSquadronsMatchRules_Acknowledgement, sender, "RESPONSE");
                    MenuScrambledSquadronsManager.Instance.SetMatchRules(receivedMatchRules);
                    break;

                // The host changed the selected scenario. A payload that does not parse to a
                // scenario is dropped without a response.
                case NetMessageType.RoomScrambleSquadronsChangeScenario_Request:
                    if (ScrambleEngineManager.GetMasterEngineState() == ScrambleEngineState.Gameplay) return;
                    
                    _multiplayerScenarioDefinitionWrapper.SetScenarioFromData(System.Text.Encoding.ASCII.GetString(serializedObject));
                    ScenarioDefinition updatedSelectedScenarioDefinition = _multiplayerScenarioDefinitionWrapper.ScenarioDefinition;
                    if (updatedSelectedScenarioDefinition != null) {
                        DoHandshakeResponse(MessageContext.Lobby, NetMessageType.RoomScrambleSquadronsChangeScenario_Response, NetMessageType.RoomScrambleSquadronsChangeScenario_Acknowledgement, sender, "RESPONSE");
                        MenuScrambledSquadronsManager.Instance.SetScenarioDefinition(updatedSelectedScenarioDefinition);
                    }
                    break;
                // Stores the host's current scenario in the wrapper without touching the menu. The
                // host sends this to players as they join.
                case NetMessageType.HostSelectScenario_Request:
                    _multiplayerScenarioDefinitionWrapper.SetScenarioFromData(System.Text.Encoding.ASCII.GetString(serializedObject));
                    CheckForRequestAndRespond(messageType, sender, MessageContext.Lobby);
                    break;

                // The payload describes the joining player. A hosting peer with a scenario
                // selected sends it straight to that player so late joiners share the selection.
                case NetMessageType.RoomJoinAcknowledgement:
                    NetPlayer joiningPlayer = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
                    if (ActiveRoom != null && IsHosting) {
                        if(_multiplayerScenarioDefinitionWrapper.ScenarioDefinition != null)
                            Instance.DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.HostSelectScenario_Request), joiningPlayer._id, _multiplayerScenarioDefinitionWrapper.ScenarioDefinition);
                    }

                    // The base class still processes the join after the scenario is sent.
                    base.DeserializeMessage(messageType, sender, serializedObject);
                    break;

                #region ClientControlSection
                // Only the host decides section claims. A claim succeeds when the section is free
                // (_ControllingPlayerID 0) or already held by the requester. For example, if
                // player 7 asks for a free section, the section is assigned to 7, the answer is
                // true, and the assignment is broadcast. If the section is held by player 3, the
                // answer is false.
                case NetMessageType.ClientControlSection_Request:
                    var sectionID = System.Text.Encoding.ASCII.GetString(serializedObject);
                    if (IsHosting) {
                        List<AirSection> sections = Airspace.AllSections();
                        bool found = false ;
                        foreach (var s in sections) { 
                            if (s._SquadronID == sectionID) {
                                if (s._ControllingPlayerID == 0) {
                                    s.AssignPlayer(sender);
                                    found = true;
                                    DoHandshakeResponse(MessageContext.Game, RequestResponseTriplet.GetRequestResponse(NetMessageType.ClientControlSection_Request), sender, true.ToString());
                                    // Broadcasts the new owner to the other peers. This assigns
                                    // the section locally a second time, which is harmless because
                                    // it is the same player.
                                    HostSetControllingPlayerForSection(sender, s);
                                } else if (s._ControllingPlayerID == sender) {
                                    found = true;
                                    DoHandshakeResponse(MessageContext.Game, RequestResponseTriplet.GetRequestResponse(NetMessageType.ClientControlSection_Request), sender, true.ToString());
                                }
                            }
                        }
                        // Reached when no section has that ID or when another player holds it. A
                        // non-hosting peer ignores the request and sends no reply.
                        if (!found) {
                            DoHandshakeResponse(MessageContext.Game, RequestResponseTriplet.GetRequestResponse(NetMessageType.ClientControlSection_Request), sender, false.ToString());
                        }
                    }
                    break;

                case NetMessageType.ClientControlSection_Response:
                    var responseText = System.Text.Encoding.ASCII.GetString(serializedObject);
                    // The host's answer is "True" or "False" text. It is passed to the deployment
                    // manager only while that manager is active, and is always acknowledged.
                    var response = Boolean.Parse(responseText);
                    
                    if ((ScrambleEngineManager.ActiveGameplayManager is AirspaceDeploymentManager)) {
                        (ScrambleEngineManager.ActiveGameplayManager as AirspaceDeploymentManager).HandleUserSelectedSectionResponse(response);
                    }
                    CheckForResponseAndAcknowledge(NetMessageType.ClientControlSection_Response, sender, MessageContext.Game);
                    break;
                #endregion
                #region HostSetSectionControl
                // Non-host peers apply the host's section assignment. Every matching section also
                // asks the deployment manager whether the match can start.
                case NetMessageType.HostSetSectionControl_Request:
                    {
                        // Get info to update airspace and move the match into Planning state.
                        HostSetSectionPlayerData playerData = JsonUtility.FromJson<HostSetSectionPlayerData>(System.Text.Encoding.ASCII.GetString(serializedObject));

                        // Acknowledged before the assignment is applied.
                        CheckForRequestAndRespond(NetMessageType.HostSetSectionControl_Request, sender, MessageContext.Game);

                        var allSections = Airspace.AllSections();
                        foreach (var s in allSections) {
                            if (s._SquadronID == playerData._sectionID) {
                                s.AssignPlayer(playerData._playerID);
                                if ((ScrambleEngineManager.ActiveGameplayManager is AirspaceDeploymentManager)) {
                                    (ScrambleEngineManager.ActiveGameplayManager as AirspaceDeploymentManager).CheckAndSwitchToMatch();
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #region LeaveMatch_Request

                // The response completes the leaving player's DoDisconnect handshake, which then
                // closes that player's connection. Locally the sender is marked as conceded.
                case NetMessageType.LeaveMatch_Request:
                    CheckForRequestAndRespond(NetMessageType.LeaveMatch_Request, sender, MessageContext.Game);
                    (ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(sender) as RemotePlayerManager).MarkConceded();
                    Debug.LogError($"ScrambleServerManager :: Received leave match from {sender}");
                    break;

                #endregion
                default:
                    base.DeserializeMessage(messageType, sender, serializedObject);
                    break;
            }

        }
        /// <summary>
        /// Sends the section's squadron ID to the host; hosts never call this path. A true result
        /// comes back as ClientControlSection_Response in DeserializeMessage. The callback here
        /// reports false to the active deployment manager.
        /// </summary>
        public void ClientRequestControlSection(AirSection section) {
            if (!IsHosting) {
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.ClientControlSection_Request), ActiveRoom._hostID, section._SquadronID, null, (callback)=> {
                    if ((ScrambleEngineManager.ActiveGameplayManager is AirspaceDeploymentManager)) {
                        (ScrambleEngineManager.ActiveGameplayManager as AirspaceDeploymentManager).HandleUserSelectedSectionResponse(false);
                    }
                    // we exit out of this section now.
                    });
            }
        }
        /// <summary>
        /// The section is always assigned locally, but the assignment is broadcast only when
        /// hosting. When the handshake completes, the host also checks whether the deployment phase
        /// can switch to the match.
        /// </summary>
        public void HostSetControllingPlayerForSection(int playerID, AirSection section) {
            section.AssignPlayer(playerID);

            if (IsHosting) {
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.HostSetSectionControl_Request), MessageGroup.Others, new HostSetSectionPlayerData() { _playerID = playerID, _sectionID = section._SquadronID },
                    (callback)=> {
                        if ((ScrambleEngineManager.ActiveGameplayManager is AirspaceDeploymentManager)) {
                            (ScrambleEngineManager.ActiveGameplayManager as AirspaceDeploymentManager).CheckAndSwitchToMatch();
                }
            });
            }
        }

        /// <summary>
        /// JSON payload of HostSetSectionControl_Request, naming which player now controls which
        /// squadron.
        /// </summary>
        [Serializable]
        public struct HostSetSectionPlayerData {
            public string _sectionID;
            public int _playerID;
        }

        /// <summary>
        /// True only when the pending list exists and is empty. Before any game start it is null
        /// and this returns false. For example, with two peers and one LOADED received, Count is 1,
        /// so the result is false.
        /// </summary>
        public bool HaveAllPlayersLoadedAirspace() {
            return (_loadedPlayers != null) && _loadedPlayers.Count <= 0 ? true : false;
        }

        /// <summary>
        /// Rebuilds the pending-load list and the remote player models from the room. If this peer
        /// is host, it then assigns sections and sends the scenario out.
        /// </summary>
        protected override void OnStartGameReconnect(bool isHost)
        {
            Debug.Log("ScrambleServerManager :: OnStartGameReconnect : Is host? " + isHost +
                      " (sanity check: " + (IsHost() == isHost) + ")");

            // Rebuilt on every game start, so earlier IDs do not carry over.
            _loadedPlayers = new List<int>();

            foreach (NetPlayer player in ActiveRoom._connectedPlayers)
            {
                if (player._id != LocalPlayer()._id)
                {
                    _loadedPlayers.Add(player._id);
                }
            }

            // Creates a remote player model for each connected player other than the local one.
            foreach (NetPlayer player in ActiveRoom._connectedPlayers) {
                if (player._id != LocalPlayer()._id)
                {
                    ScrambleEngineManager.PlayerModel.CreateRemotePlayer(player);
                }
            }

            if (IsHost())
            {
                // The scenario comes from the shared wrapper, which lobby and HostSelectScenario
                // messages keep current.
                ScenarioDefinition scenarioDefnition = Instance._multiplayerScenarioDefinitionWrapper.ScenarioDefinition;

                // Assign the sections.
                if (IS_AUTO_ASSIGNMENT) {

                    // Section i goes to player i while players remain. Later sections get a
                    // negative controlling ID of -(i+1) and an owner chosen round-robin. For
                    // example, with 2 players and 5 sections: sections 0 and 1 go to players 0 and
                    // 1; section 2 gets -3 owned by player 0, section 3 gets -4 owned by player 1,
                    // and section 4 gets -5 owned by player 0.
                    for (int index = 0; index < scenarioDefnition.Sections.Count; ++index) {
                        if (index < ActiveRoom._connectedPlayers.Count) {
                            var section = scenarioDefnition.Sections[index];
                            section.ControllingPlayerID = ActiveRoom._connectedPlayers[index]._id;
                            // The element is written back to the list, so the change holds even if
                            // the section type is a value type.
                            scenarioDefnition.Sections[index] = section;
                        }
                        else {
                            var section = scenarioDefnition.Sections[index];
                            section.ControllingPlayerID = - (index + 1);
                            section.OwningPlayerID = ActiveRoom._connectedPlayers[index % ActiveRoom._connectedPlayers.Count]._id;
                            scenarioDefnition.Sections[index] = section;
                        }
                    }
                }


                Debug.Log("ScrambleServerManager :: Host dispatching scenario, atmosperic setting: " + scenarioDefnition.AtmosphericsPresetName);
                // The scenario is sent before loading locally, and ScenarioLoaded is announced
                // only after the local load, which is the same order clients follow.
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.SpawnScenario_Request), MessageGroup.Others, scenarioDefnition);
                LoadAndRunMultiplayerScenario(scenarioDefnition);

                // Announce that we've loaded the scenario.
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.ScenarioLoaded_Request), MessageGroup.Others, "LOADED");
            }
        }

        /// <summary>
        /// Spawns the airspace first, then picks the gameplay manager by assignment mode. The match
        /// rules are read from the shared wrapper, and every caller has just set the wrapper to
        /// this scenario.
        /// </summary>
        void LoadAndRunMultiplayerScenario( ScenarioDefinition scenarioDefinition) {
            // do this after the players are connected!
            ScrambleEngineManager.SpawnAirspaceFromScenarioDefinition(scenarioDefinition);

            if (IS_AUTO_ASSIGNMENT) {
                ScrambleEngineManager.SwitchToMatchManager(MultiplayerScenarioDefinition.ScenarioDefinition.MatchRules);

            }
            else {
                ScrambleEngineManager.SwitchToAirspaceDeploymentManager();
            }

        }

        /// <summary>
        /// Only in a multiplayer match, announces that this player's planning is done for the
        /// current turn. Peers show the same announcement in yellow; locally it shows in cyan.
        /// </summary>
        public void MarkControlsSubmission(LocalPlayerManager localPlayerManager) {
            if (IsInMultiplayerMatch()) {
                Debug.Log($"ScrambleServerManager :: Local player has submitted planning controls.");
                DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.LeavePlanningReadyUp_Request), MessageGroup.Others, SimulationMaster.CurrentTurnIndex.ToString());
                WriteMessageToTicker($"{LocalPlayer().DisplayName} ready.", Color.cyan);
            }
        }

        /// <summary>
        /// Collects the main player's controls, stamps them with the current turn index, sends them
        /// to all other peers, and appends the same JSON to the local controls log.
        /// </summary>
        public void SendControls() {
            SerializedSectionControls messageToSend = new SerializedSectionControls();
            
            messageToSend._turnID = SimulationMaster.CurrentTurnIndex;
            messageToSend._allControls = ScrambleEngineManager.PlayerModel.MainPlayer().GetControlsToSendOverNetwork();
            DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.SubmitControls_Request), MessageGroup.Others, messageToSend);

            if (_myLogger == null) {
                CreateMyLogFile();
            }
            var log = new List<string>();
            log.Add($"-My Sent Controls: Turn {SimulationMaster.CurrentTurnIndex}-");
            log.Add(JsonUtility.ToJson(messageToSend));
            _myLogger.LogLines(log);
            Debug.Log($"ScrambleEngineManager :: Send controls for {messageToSend._allControls.Count} aircrafts.");
        }

        /// <summary>
        /// Returns at once outside a multiplayer match. The bot's ID travels with the controls
        /// because receivers look the bot up by that ID.
        /// </summary>
        public void SendBotControls(BotPlayerManager sender, SerializedSectionControls controls) {
            if (!IsInMultiplayerMatch()) return;

            SerializedBotControls messageToSend = new SerializedBotControls();

            messageToSend._botID = sender.BotID;
            messageToSend._controls = controls;

            DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.SetBotPlaneControls_Request), MessageGroup.Others, messageToSend);

            if (_myLogger == null) {
                CreateMyLogFile();
            }
            var log = new List<string>();
            log.Add($"-Sent Bot {sender.BotName} Controls: Turn {SimulationMaster.CurrentTurnIndex}-");
            log.Add(JsonUtility.ToJson(messageToSend));
            _myLogger.LogLines(log);
            Debug.Log("Send bot controls for " + controls._allControls.Count + " aircrafts.");
        }

        /// <summary>
        /// Times are DateTime tick counts. Receivers subtract _timeNow from _phaseEndTime to get
        /// the phase length.
        /// </summary>
        [Serializable] 
        public struct PhaseTime {
            public long _timeNow;
            public long _phaseEndTime;
        }

        /// <summary>
        /// The receiving peers set this peer's RemotePlayerManager to Planning.
        /// </summary>
        public void SendStartPlanningPhase(long timeNow, long phaseEndTime) {
            PhaseTime phaseTimes = new PhaseTime();
            phaseTimes._timeNow = timeNow;
            phaseTimes._phaseEndTime = phaseEndTime;
            DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.PlanningPhaseStarted_Request), MessageGroup.Others, phaseTimes);
        }
        /// <summary>
        /// The string payload is only a label, since the receiving case reads just the message
        /// type.
        /// </summary>
        public void SendStartSimulationPhase() {
            DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.SimulationPhaseStarted_Request), MessageGroup.Others, "simulation");
        }
        /// <summary>
        /// As with the simulation message, receivers ignore the payload text.
        /// </summary>
        public void SendStartPostMatch() {
            DoHandshakeMessage(MessageContext.Game, RequestResponseTriplet.GetTripletForRequest(NetMessageType.PostMatchStarted_Request), MessageGroup.Others, "POST MATCH");
        }

        /// <summary>
        /// One plane's input for a turn, with the ID of the plane it is tracking.
        /// </summary>
        [Serializable] 
        public struct SerializableControls {
            public int _planeID;
            public ControlInputs _controlInputs;
            public int _trackedPlaneID;
        }

        /// <summary>
        /// All of a player's plane inputs for one turn, tagged with that turn's index.
        /// </summary>
        [Serializable] 
        public struct SerializedSectionControls {
            public int _turnID;
            public List<SerializableControls> _allControls;
        }

        /// <summary>
        /// Wraps a bot's section controls with its bot ID for relaying.
        /// </summary>
        [Serializable] 
        public struct SerializedBotControls {
            public int _botID;
            public SerializedSectionControls _controls;
        }

        /// <summary>
        /// A snapshot of every plane's position and the damage events from the last full turn. It
        /// is used to compare two peers' simulations after a turn.
        /// </summary>
        [Serializable]
        protected class StateSyncData {
            public PhaseTime _endReviewPhaseTime;
            public List<int> _planeIDs;
            public List<Vector3> _positions;
            public List<StatTracker.DamageTrack> _damagesReceived;

            public override string ToString() {
                return $"Planes: {_positions.Count}/{_planeIDs.Count}, Damages: {_damagesReceived.Count}";
            }

            /// <summary>
            /// Captures the live airspace at the moment of construction, so when it is built
            /// decides which state it records.
            /// </summary>
            public StateSyncData() {
                _planeIDs = new List<int>();
                _positions = new List<Vector3>();
                TurnInfo turn;

                foreach (var plane in Airspace.AllPlanes()) {
                    _planeIDs.Add(plane.info.AirspaceID);
                    _positions.Add(plane._simStates.PhysicsStates.Position);
                }

                _damagesReceived = new List<StatTracker.DamageTrack>();
                List<StatTracker.TrackedStats> allTracks = ScrambleEngineManager.StatTracker.TrackedStatsList;

                // Damage entries are kept when their Frame falls inside the turn's inclusive
                // range. For example, with a turn covering frames 100 to 199, frames 100 and 199
                // are kept and frame 200 is not.
                turn = SimulationMaster.LastFullTurnInfo();

                foreach (var destroyTrack in allTracks) {
                    foreach (var damageReceived in destroyTrack.damageReceivedInstances) {
                        if (damageReceived.Frame >= turn.StartFrame && damageReceived.Frame <= turn.EndFrame) {
                            _damagesReceived.Add(damageReceived);
                        }
                    }
                }
            }

            /// <summary>
            /// When the damage counts match, entries are paired by list position and each differing
            /// field is reported in red; otherwise only the count mismatch is reported. Both sides
            /// therefore need the same entry order.
            /// </summary>
            public void RunComparison(StateSyncData remoteSyncData) {
                if (_damagesReceived.Count == remoteSyncData._damagesReceived.Count) {
                    for (int damageIndex = 0; damageIndex < _damagesReceived.Count; damageIndex++) {
                        StatTracker.DamageTrack localTrack = _damagesReceived[damageIndex];
                        StatTracker.DamageTrack remoteTrack = remoteSyncData._damagesReceived[damageIndex];

                        if (localTrack.Frame != remoteTrack.Frame)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local damage Frame ({localTrack.Frame}) differs from remote damage Frame ({remoteTrack.Frame})", Color.red);
                        if (localTrack.DamageStats.AttackingPlaneID != remoteTrack.DamageStats.AttackingPlaneID)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local DamageStats.AttackingPlaneID  ({localTrack.DamageStats.AttackingPlaneID}) differs from remote DamageStats.AttackingPlaneID  ({remoteTrack.DamageStats.AttackingPlaneID})", Color.red);
                        if (localTrack.DamageStats.DamageAmount != remoteTrack.DamageStats.DamageAmount)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local DamageStats.DamageAmount  ({localTrack.DamageStats.DamageAmount}) differs from remote DamageStats.DamageAmount  ({remoteTrack.DamageStats.DamageAmount})", Color.red);
                        if (localTrack.DamageStats.DamagedPlaneID != remoteTrack.DamageStats.DamagedPlaneID)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local DamageStats.DamagedPlaneID  ({localTrack.DamageStats.DamagedPlaneID}) differs from remote DamageStats.DamagedPlaneID  ({remoteTrack.DamageStats.DamagedPlaneID})", Color.red);
                        if (localTrack.DamageStats.PartDamaged != remoteTrack.DamageStats.PartDamaged)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local DamageStats.PartDamaged  ({localTrack.DamageStats.PartDamaged}) differs from remote DamageStats.PartDamaged  ({remoteTrack.DamageStats.PartDamaged})", Color.red);
                        if (localTrack.DamageStats.KilledPlane != remoteTrack.DamageStats.KilledPlane)
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Damage desync  local DamageStats.KilledPlane  ({localTrack.DamageStats.KilledPlane}) differs from remote DamageStats.KilledPlane  ({remoteTrack.DamageStats.KilledPlane})", Color.red);
                    }
                }
                else {
                    ScrambleServerManager.Instance.WriteMessageToTicker($"local damages count {_damagesReceived.Count} differs from remote damages count {remoteSyncData._damagesReceived.Count}", Color.red);
                }

                // Positions are paired by plane ID through IndexOf, so the two plane lists may be
                // in different orders. Unity's Vector3 inequality ignores differences within a
                // very small tolerance.
                if (_planeIDs.Count == remoteSyncData._planeIDs.Count && _positions.Count == remoteSyncData._positions.Count) {
                    for (int index = 0; index < _planeIDs.Count; index++) {
                        int id = _planeIDs[index];
                        int remoteIndex = remoteSyncData._planeIDs.IndexOf(id);
                        Vector3 localPosition = _positions[index];
                        Vector3 remotePosition = remoteSyncData._positions[remoteIndex];
                        float difference = (localPosition - remotePosition).magnitude;
                        Aircraft plane = Airspace.GetPlaneByID(id);

                        if (localPosition != remotePosition) {
                            ScrambleServerManager.Instance.WriteMessageToTicker($"Plane {plane.info.Name} local position {localPosition} differs from remote position {remotePosition}, magnitude: {difference}", Color.red);
                        }
                    }
                }
                else {
                    if (_planeIDs.Count != remoteSyncData._planeIDs.Count) {
                        ScrambleServerManager.Instance.WriteMessageToTicker($"local plane count {_planeIDs.Count} differs from remote plane count {remoteSyncData._planeIDs.Count}", Color.red);
                    }
                    if (_positions.Count != remoteSyncData._positions.Count) {
                        ScrambleServerManager.Instance.WriteMessageToTicker($"local plane count {_positions.Count} differs from remote plane count {remoteSyncData._positions.Count}", Color.red);
                    }
                }
            }
        }

        /// <summary>
        /// Prepends a colour-tagged rich-text line, so the newest message is first in _log. The
        /// same text also goes to the on-screen ticker and the console.
        /// </summary>
        public void WriteMessageToTicker(string message, Color color) {
            _log.Insert(0, "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + message + "</color>");

            Ticker.Ticker.AddItem(message, TICKER_MESSAGE_TIME, color);
            Debug.Log("Ticker: " + message);
        }

        /// <summary>
        /// The first call loads and instantiates the debug window prefab from Resources. Later
        /// calls only flip whether it is active.
        /// </summary>
        private void ToggleDebugWindow() {
            if (_debugScreen == null) {
                _debugScreen = Instantiate(Resources.Load("ScrambleNetworking/NetServerManagerDebugWindow")) as GameObject;
            }
            else if (_debugScreen != null) {
                if (_debugScreen.activeInHierarchy)
                    _debugScreen.SetActive(false);
                else
                    _debugScreen.SetActive(true);
            }
        }

        /// <summary>
        /// The manager is resolved lazily from the active gameplay manager and cached. Null is
        /// returned without caching while the active manager is not a MatchManager, so a later call
        /// can still find it.
        /// </summary>
        MatchManager MatchManager {
            get {
                if (_matchManager != null) return _matchManager;

                if (ScrambleEngineManager.ActiveGameplayManager is MatchManager) {
                    _matchManager = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
                    return _matchManager;
                }

                return (null);
            }
        }

        /// <summary>
        /// Static route to the singleton's scenario wrapper, read by LoadAndRunMultiplayerScenario.
        /// </summary>
        public static MultiplayerScenarioDefinitionWrapper MultiplayerScenarioDefinition => Instance._multiplayerScenarioDefinitionWrapper;

        /// <summary>
        /// A coroutine that polls once per frame until the match reaches Planning, then takes a
        /// local snapshot. It compares the snapshot with the remote one and logs both snapshots
        /// under the current turn.
        /// </summary>
        IEnumerator WaitAndCompareRemoteState(StateSyncData remoteState, string remoteStateString) {
            while (MatchManager.MatchState != MatchState.Planning) {
                yield return null;
            }
            StateSyncData sync = new StateSyncData();

            Debug.Log("Compare state " + sync);
            sync.RunComparison(remoteState);
            string syncJson = JsonUtility.ToJson(sync);
            var log = new List<string>();
            var startingLine = $"-- My States Turn {SimulationMaster.CurrentTurnIndex} --";
            log.Add(startingLine);
            log.Add(syncJson);
            var startingLineRemote = $"-- Remote States Turn {SimulationMaster.CurrentTurnIndex} --";
            log.Add(startingLineRemote);
            log.Add(remoteStateString);
            _myLogger.LogLines(log);
        }

        public MissionPack MultiplayerScenarios => _multiplayerScenarios;

        /// <summary>
        /// Sets the error text for the multiplayer menu to show, then leaves the airspace for the
        /// setup screens.
        /// </summary>
        protected override void OnGameConnectionFailed() {
            base.OnGameConnectionFailed();
            MultiplayerMenu.ErrorMessageOnEnable = "Game connection has failed.";
            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(true);
        }

        /// <summary>
        /// Unlike a game failure, this also disconnects before returning to the main menu.
        /// </summary>
        protected override void OnLobbyConnectionFailed() {
            base.OnLobbyConnectionFailed();
            MultiplayerMenu.ErrorMessageOnEnable = "Lobby connection has failed.";
            DoDisconnect();
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MainMenu);
        }

        /// <summary>
        /// Pairs a section's index with its data. It is sent by NotifySectionUpdated and parsed
        /// with JsonUtility by the ScenarioSectionUpdate handler.
        /// </summary>
        public class SectionMessage {
            public int sectionIndex;
            public ScenarioSectionDefinition sectionData;
            public SectionMessage(int index, ScenarioSectionDefinition data) {
                sectionIndex = index;
                sectionData = data;
            }
        }
        void CreateMyLogFile() { 
            _myLogger = new OutputLogger(_logFilename);
        }

        /// <summary>
        /// Returns false when there is no table or the player has no entry.
        /// </summary>
        public bool IsPlayerReady(int playerID) {
            if (_playerReadyStatus == null) return false;
            if (_playerReadyStatus.ContainsKey(playerID)) {
                return _playerReadyStatus[playerID];
            }
            return false;
        }
        
        /// <summary>
        /// With no room the table becomes null. Otherwise missing players are added as not ready,
        /// existing flags are kept, and players who left are not removed.
        /// </summary>
        void UpdateReadyStatesWhenRoomUpdated() {
            if (ActiveRoom == null) {
                _playerReadyStatus = null;
                return;
            }
            if (_playerReadyStatus == null) {
                _playerReadyStatus = new Dictionary<int, bool>();
            }
            foreach (var p in ActiveRoom._connectedPlayers) {
                if (!_playerReadyStatus.ContainsKey(p._id)) {
                    _playerReadyStatus.Add(p._id, false);
                }
            }
        }

        /// <summary>
        /// Flips the local flag and sends the new value as "True" or "False". It expects the local
        /// player's entry to exist, which the room-update handler adds.
        /// </summary>
        public void SendTogglePlayerReadyStatus() {
            _playerReadyStatus[LocalPlayer()._id] = !_playerReadyStatus[LocalPlayer()._id];
            DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.RoomScrambleSquadronsPlayerReadyState_Request), MessageGroup.Others, _playerReadyStatus[LocalPlayer()._id].ToString());
        }

        /// <summary>
        /// Receivers apply the change only while outside gameplay.
        /// </summary>
        public void NotifySectionUpdated(SectionMessage updatedSectionMessage) {
            DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.ScenarioSectionUpdate_Request), MessageGroup.Others, updatedSectionMessage);
        }

        /// <summary>
        /// Only switches to the lobby room screen; no message is sent.
        /// </summary>
        public void TransitionFromMatchBrowserToScrambleSquadrons() {
            ScrambleEngineManager.SetUpScreensManager.LoadSetUpScreenByType(ScrambleMenuType.MultiplayerLobbyRoom);
        }

        /// <summary>
        /// Host only. Sets the current scenario, sends StartGame to the clients, and enters
        /// gameplay locally. Clients skip the load if they already started a scenario with the same
        /// name.
        /// </summary>
        public void ScrambleSquadronsStartGame() {
            // if not any section has no playerID (we should change here if other scenario type will be used for multiplayer)
            if (IsHost()) {
                ScenarioDefinition selectedScenario = MenuScrambledSquadronsManager.Instance.Scenario;
                ScrambleEngineManager.CurrentScenario = selectedScenario;
                DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.RoomScrambleSquadronsStartGame_Request), MessageGroup.Clients, selectedScenario);
                ScrambleEngineManager.TransitionToGameplayFromMenu(selectedScenario, true);
            }
        }

        /// <summary>
        /// Not limited to the host; the rules go to every other peer.
        /// </summary>
        public void SendMatchRules(MatchRules rulesToSend) {
            DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.RoomScrambleSquadronsMatchRules_Request), MessageGroup.Others, rulesToSend);
        }

        /// <summary>
        /// Host only. The selection goes to the clients, which update their menus when outside
        /// gameplay.
        /// </summary>
        public void SendNewScenario(ScenarioDefinition newScenario) {
            if (IsHost()) {
                DoHandshakeMessage(MessageContext.Lobby, RequestResponseTriplet.GetTripletForRequest(NetMessageType.RoomScrambleSquadronsChangeScenario_Request), MessageGroup.Clients, newScenario);
            }
        }
    } // class ScrambleServerManager
} // namespace CyreNor
