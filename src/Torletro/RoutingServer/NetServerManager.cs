/*
 * Manages a client's lobby and game server connections, room hosting and joining, and a
 * resend-until-answered handshake layer on top of raw messages. An HTTP server list supplies the
 * lobby address and candidate game servers. Connections queue incoming messages, and Update drains
 * them on the main thread into ReceiveMessage, which unpacks a type id and dispatches in
 * DeserializeMessage. SendNetMessage prefixes the type, adds a header and splits large payloads
 * into chunks that ParseChunk reassembles. Starting a game moves room members from the lobby to a
 * game server, and the host waits for each other player's confirmation before calling
 * OnStartGameReconnect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Torletro.PlayerLogin;

namespace Torletro.RoutingServer
{
	/// <summary>
	/// Centralized network management for Routing Server Client and Game Events.
	/// </summary>
	public abstract class NetServerManager : MonoBehaviour {
		#region Singleton

		/// <summary>
		/// Static so any code can reach the one live manager through Instance; it is set in Awake,
		/// so Instance is null until a manager has woken.
		/// </summary>
		protected static NetServerManager _instance;
		public static NetServerManager Instance {
			get {
				return _instance;
			}
		}


		#endregion
		#region World Routing Server

		private const string SERVER_LIST_URL = "https://servers.example/games_exchange/scramble/servers.php?password=SERVER_LIST_PASSWORD";
		// "-serverlist <url>" on the command line points the client at another server list (e.g. a local routing server).
		public static string ServerListUrl = CommandLineValue("-serverlist") ?? SERVER_LIST_URL;

		/// <summary>
		/// Returns the argument that follows flag, matched case-insensitively, or null when the
		/// flag is absent or is the last argument. For example, with args ["game", "-ServerList",
		/// "X"], FindIndex gives 1 and args[2] = "X" is returned.
		/// </summary>
		private static string CommandLineValue(string flag) {
			string[] args = System.Environment.GetCommandLineArgs();
			int i = System.Array.FindIndex(args, a => a.Equals(flag, System.StringComparison.OrdinalIgnoreCase));
			return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
		}

		/// <summary>
		/// Game servers from the last parsed server list; StartGame picks one of these at random.
		/// </summary>
		private List<IPPortPair> _servers = new List<IPPortPair>();
		/// <summary>
		/// Stays default, with null fields, until a server list has been parsed, which is what
		/// CanConnectToLobby tests.
		/// </summary>
		private IPPortPair _lobby;

		[System.Serializable]
		public struct IPPortPair {
			public string _ipAddress;
			public string _port;

			/// <summary>
			/// Expects "ip;port" text: "H;P" gives _ipAddress "H" and _port "P". Text without a ';'
			/// makes pieces[1] throw IndexOutOfRangeException.
			/// </summary>
			public IPPortPair(string responseText) {
				string[] pieces = responseText.Split(';');
				_ipAddress = pieces[0];
				_port = pieces[1];
			}

			public override string ToString() {
				return _ipAddress + ";" + _port;
			}
		}

		public void SendServersRequest() {
			StartCoroutine(GetServerList());
		}

		/// <summary>
		/// On a network or HTTP error it waits MESSAGE_RESEND_WAIT_TIME and starts a fresh request,
		/// so it keeps retrying with no limit until a list arrives.
		/// </summary>
		private IEnumerator GetServerList() {
			UnityWebRequest www = UnityWebRequest.Get(ServerListUrl);
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error);
				yield return new WaitForSeconds(MESSAGE_RESEND_WAIT_TIME);
				SendServersRequest();
			} else {
				ParseGetServerListResponse(www.downloadHandler.text);
			}
		}

		/// <summary>
		/// Blank lines are dropped by the split, so the indexes below count only non-empty lines;
		/// the response needs at least three of them or pieces[2] throws.
		/// </summary>
		private void ParseGetServerListResponse(string response) {
			string[] pieces = response.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			// The first two non-empty lines are skipped; the third holds the lobby and each line
			// after it holds one game server.
			_lobby = new IPPortPair(pieces[2]);

			_servers = new List<IPPortPair>();
			for (int i = 3; i < pieces.Length; i++) {
				if (!string.IsNullOrEmpty(pieces[i])) {
					_servers.Add(new IPPortPair(pieces[i]));
				}
			}

			string debugMessage = "Lobby: " + _lobby;
			Debug.Log(debugMessage);

			debugMessage = "Found " + _servers.Count + " servers.";
			foreach (IPPortPair server in _servers) {
				debugMessage += "\n" + server;
			}
			Debug.Log(debugMessage);
		}

		/// <summary>
		/// True once a server list has set both lobby fields; the connect helpers poll this each
		/// frame.
		/// </summary>
		public bool CanConnectToLobby() {
			return !string.IsNullOrEmpty(_lobby._ipAddress) && !string.IsNullOrEmpty(_lobby._port);
		}
		#endregion

		#region Unity Stuff

		/// <summary>
		/// A second manager destroys its whole GameObject and leaves the first one as Instance.
		/// </summary>
		private void Awake() {
			if (_instance != null) {
				Debug.LogError("NetServerManager :: More than 1 instance, destroying this to maintain singleton pattern.");
				Destroy(gameObject);
			} else {
				_instance = this;
			}
		}

		protected virtual void Start() {
			
		}

		/// <summary>
		/// Messages arrive on the connections' queues and are handled here on the main thread, one
		/// frame draining every queued message.
		/// </summary>
		protected virtual void Update() {
			if (_lobbyConnection != null) {
				// The null check is repeated in the loop condition because handling a message can
				// kill this connection, for example when ConnectToGame kills a lobby connection on
				// the same server.
				while (_lobbyConnection != null && _lobbyConnection.BeheadedReceivedMessages != null && _lobbyConnection.BeheadedReceivedMessages.Count > 0) {
					_lobbyConnection.BeheadedReceivedMessages.TryDequeue(out NetServerConnection.BeheadedReceivedMessage message);
					ReceiveMessage(message.data, message.sender);
				}
			}
			if (_gameConnection != null) {
				while (_gameConnection != null && _gameConnection.BeheadedReceivedMessages != null && _gameConnection.BeheadedReceivedMessages.Count > 0) {
					_gameConnection.BeheadedReceivedMessages.TryDequeue(out NetServerConnection.BeheadedReceivedMessage message);
					ReceiveMessage(message.data, message.sender);
				}
			}
		}

		/// <summary>
		/// Closes both connections so they do not outlive the manager.
		/// </summary>
		protected virtual void OnDestroy() {
			KillLobbyConnection();
			KillGameConnection();
		}

		#endregion
		#region Connection & Disconnect

		private NetServerConnection _lobbyConnection;
		private NetServerConnection _gameConnection;

		/// <summary>
		/// Reports Disconnected when no connection object exists, so callers need no null check.
		/// </summary>
		public NetServerConnectionStatus LobbyStatus {
			get {
				return _lobbyConnection == null ? NetServerConnectionStatus.Disconnected : _lobbyConnection.Status;
			}
		}

		public NetServerConnectionStatus GameStatus {
			get {
				return _gameConnection == null ? NetServerConnectionStatus.Disconnected : _gameConnection.Status;
			}
		}

		/// <summary>
		/// One server cannot hold both connections here, so when the game connection already
		/// targets the lobby's address and port it is killed first.
		/// </summary>
		public void ConnectToLobby() {
			if (_gameConnection != null && _gameConnection.ServerDetails._ipAddress == _lobby._ipAddress && _gameConnection.ServerDetails._port == _lobby._port) {
				Debug.Log("NetServerManager :: Lobby and Game are the same server, must kill game connection before connecting to lobby.");
				KillGameConnection();
			}
			// The connection is opened with the local player's ID; the failure hook is attached
			// after construction.
			_lobbyConnection = new NetServerConnection(this, _lobby, PlayerIdentityManager.Instance.GetLocalPlayerID());
			_lobbyConnection.OnConnectionFailed = OnLobbyConnectionFailed;
		}

		/// <summary>
		/// Mirror of ConnectToLobby: a game server equal to the lobby replaces the lobby
		/// connection.
		/// </summary>
		public void ConnectToGame(IPPortPair gameServer) {
			if (gameServer._ipAddress == _lobby._ipAddress && gameServer._port == _lobby._port) {
				Debug.Log("NetServerManager :: Lobby and Game are the same server, must kill lobby connection before connecting to game.");
				KillLobbyConnection();
			}
			_gameConnection = new NetServerConnection(this, gameServer, PlayerIdentityManager.Instance.GetLocalPlayerID());
			_gameConnection.OnConnectionFailed = OnGameConnectionFailed;
		}

		/// <summary>
		/// Clears the field after killing so LobbyStatus reports Disconnected and Update stops
		/// draining it.
		/// </summary>
		private void KillLobbyConnection() {
			if (_lobbyConnection != null) {
				_lobbyConnection.KillConnection();
				_lobbyConnection = null;
			}
		}

		private void KillGameConnection() {
			if (_gameConnection != null) {
				_gameConnection.KillConnection();
				_gameConnection = null;
			}
		}

		/// <summary>
		/// Needs a game connection in the Connected or Established state and a room.
		/// </summary>
		public bool IsInMultiplayerMatch() {
			return _gameConnection != null && _activeRoom != null && (_gameConnection.Status == NetServerConnectionStatus.Connected || _gameConnection.Status == NetServerConnectionStatus.Established);
		}

		protected virtual void OnLobbyConnectionFailed() {

		}

		protected virtual void OnGameConnectionFailed() {

		}

		/// <summary>
		/// Kills each connection in its own try so an exception from one still lets the other
		/// close, then resets room, handshake, chunk and migration state. Clearing _activeRoom also
		/// ends BroadcastHostedRoom's loop at its next pass.
		/// </summary>
		public virtual void DoDisconnect() {
			try {
				KillGameConnection();
			} catch (System.Exception ex) {
				Debug.LogError(ex);
			}
			try {
				KillLobbyConnection();
			} catch (System.Exception ex) {
				Debug.LogError(ex);
			}

			_activeRoom = null;
			_receivedRooms = new Dictionary<int, NetRoom>();

			// Running resend coroutines are stopped before their dictionaries are replaced;
			// otherwise they would keep resending with no entry left to stop them.
			foreach (Coroutine instance in _activeHandshakeRequests.Values) {
				StopCoroutine(instance);
			}
			_activeHandshakeRequests = new Dictionary<HandshakeCallback, Coroutine>();

			foreach (Coroutine instance in _activeHandshakeResponses.Values) {
				StopCoroutine(instance);
			}
			_activeHandshakeResponses = new Dictionary<HandshakeResponseSignature, Coroutine>();

			_chunkedMessageIndex = new Dictionary<string, Dictionary<int, MessageChunk>>();

			_reconnectedPlayers = new List<int>();
			_hostSaysAllPlayersConnected = false;
			_migratingPlayers = new List<int>();
		}



		#endregion
		#region Handshakes
		/*
		 * What is a Handshake? Its just handy to think about messages in terms of [REQUEST] -> [RESPONSE] -> [ACKNOWLEDGEMENT]
		 */

		protected const float MESSAGE_RESEND_WAIT_TIME = 1.5f;
		/// <summary>
		/// With a 1.5 s wait and 10 sends, a handshake side gives up about 15 seconds after its
		/// first send.
		/// </summary>
		protected const int MAX_RESEND_RETRIES = 10;

		/// <summary>
		/// When a group of handshake requests are performed, this callback consolidates the response of each individual requests.
		/// </summary>
		public class GroupHandshakeCallback {
			public List<HandshakeCallback> _callbacks;                              //List of individual response callbacks that haven't continued (i.e waiting for those targets to respond).
			public System.Action<GroupHandshakeCallback> _onHandshakesComplete;     //The thing we are doing when all individual callbacks are complete.

			/// <summary>
			/// Invoked as the completion callback of each member handshake. The matching entry is
			/// removed and, when the list becomes empty, _onHandshakesComplete runs once. A member
			/// that fails never calls this, so its entry stays and the group callback does not run.
			/// </summary>
			public void HandleHandshakeCallback(HandshakeCallback callback) {
				if(_callbacks.Count > 0) {
					//Remove the individual response callback if its already in our response list. Iterate backwards to avoid index out of range issues as we clean list.
					for (int i = _callbacks.Count - 1; i >= 0; i--) {
						// Entries are matched by target and message type only, as in
						// HandshakeCallback's == operator.
						if(_callbacks[i]._target == callback._target && _callbacks[i]._messageType == callback._messageType) {
							_callbacks.RemoveAt(i);
							break;
						}
					}
					
					//If this is the last individual callback then we are complete.
					if(_callbacks.Count <= 0 && _onHandshakesComplete != null) {
						_onHandshakesComplete(this);
					}
				}
			}
		}

		/// <summary>
		/// When a request is performed, this callback handles the response or failure of a request.
		/// </summary>
		public struct HandshakeCallback {
			/// <summary>
			/// _target is a player ID and _messageType is the request, response and acknowledgement
			/// set this handshake uses.
			/// </summary>
			public int _target;
			public RequestResponseTriplet _messageType;

			public System.Action<HandshakeCallback> _onHandshakeComplete;
			public System.Action<HandshakeCallback> _onHandshakeFailed;

			/// <summary>
			/// Equality ignores the two delegates, so two callbacks for the same target and message
			/// type count as the same running handshake.
			/// </summary>
			public static bool operator ==(HandshakeCallback a, HandshakeCallback b) {
				return a._target == b._target && a._messageType == b._messageType;
			}
			public static bool operator !=(HandshakeCallback a, HandshakeCallback b) {
				return a._target != b._target || a._messageType != b._messageType;
			}

			public override bool Equals(object obj) {
				if (obj is HandshakeCallback) {
					return (HandshakeCallback)this == ((HandshakeCallback)obj);
				} else {
					return base.Equals(obj);
				}
			}

			public override string ToString() {
				return "Target: " + _target + " " + _messageType?.ToString();
			}
		}

		/// <summary>
		/// Exposes the live dictionary, not a copy; entries are added when a request starts and
		/// removed when it completes or fails.
		/// </summary>
		public Dictionary<HandshakeCallback, Coroutine> HandshakeRequests {
			get {
				return _activeHandshakeRequests;
			}
		}
		private Dictionary<HandshakeCallback, Coroutine> _activeHandshakeRequests = new Dictionary<HandshakeCallback, Coroutine>();
		/// <summary>
		/// Sends one handshake per member of a group in the active room. Host means the room's host
		/// alone, Clients every connected player except the host, Others every connected player
		/// except the local one. It returns a GroupHandshakeCallback, a HandshakeCallback for Host,
		/// or null with no room.
		/// </summary>
		public object DoHandshakeMessage(MessageContext context, RequestResponseTriplet messageType, MessageGroup messageGroup, object message, System.Action<GroupHandshakeCallback> OnHandshakeComplete = null) {
			if(_activeRoom != null) {
				if(messageGroup == MessageGroup.Host) {
					// For Host the single handshake's completion is forwarded with a null group
					// argument.
					return DoHandshakeMessage(context, messageType, _activeRoom._hostID, message, (callback) => {
						if(OnHandshakeComplete != null) {
							OnHandshakeComplete(null);
						}
					});
				} else {
					GroupHandshakeCallback groupCallback = new GroupHandshakeCallback() {
						_callbacks = new List<HandshakeCallback>(),
						_onHandshakesComplete = OnHandshakeComplete
					};

					// Each member handshake reports back through HandleHandshakeCallback, and the
					// returned callback is kept so the group knows whom it is still waiting for.
					foreach (NetPlayer player in _activeRoom._connectedPlayers) {
						if (messageGroup == MessageGroup.Clients && player._id == _activeRoom._hostID) {
							continue;
						} else if(messageGroup == MessageGroup.Others && player._id == PlayerIdentityManager.Instance.GetLocalPlayerID()) {
							continue;
						}
						
						groupCallback._callbacks.Add(DoHandshakeMessage(context, messageType, player._id, message, groupCallback.HandleHandshakeCallback));
					}

					// With no recipients, for example Others in a room holding only the local
					// player, nothing would ever complete, so the callback runs at once.
					if (groupCallback._callbacks.Count <= 0) {
						Debug.Log("NetServerManager :: DoHandshakeMessage sending to empty group, invoke callback success immediately.");
						if (OnHandshakeComplete != null) {
							OnHandshakeComplete(groupCallback);
						}
					}
				

					return groupCallback;
				}
			} else {
				Debug.LogError("NetServerManager :: Can not use message groups ");
				return null;
			}
		}
		/// <summary>
		/// Starts a request that is resent until the target answers with the matching response or
		/// retries run out. The wrapped completion and failure delegates also stop the target's
		/// ping timing, which starts when the request starts.
		/// </summary>
		public HandshakeCallback DoHandshakeMessage(MessageContext context, RequestResponseTriplet messageType, int target, object message, System.Action<HandshakeCallback> OnHandshakeComplete = null, System.Action<HandshakeCallback> OnHandshakeFailed = null) {
			HandshakeCallback callback = new HandshakeCallback() {
				_target = target,
				_messageType = messageType,
				_onHandshakeComplete = (c) => {
					if(OnHandshakeComplete != null) {
						OnHandshakeComplete(c);
					}
					GetPlayerByID(target)?.EndPingTimeRecording();
				},
				_onHandshakeFailed = (c) => {
					// The failure path removes its own entry; the success path is removed in
					// CheckForResponseAndAcknowledge instead.
					if (_activeHandshakeRequests.ContainsKey(c)) {
						_activeHandshakeRequests.Remove(c);
						Debug.LogError("NetServerManager :: Handshake faield for " + c);
					}
					if(OnHandshakeFailed != null) {
						OnHandshakeFailed(c);
					}
					GetPlayerByID(target)?.EndPingTimeRecording();
				}
			};

			Coroutine run = null;
			
			// A handshake with the same target and type already running is not restarted; the new
			// callback is still returned, but the running coroutine keeps its original delegates.
			if (!_activeHandshakeRequests.ContainsKey(callback)) {
				run = StartCoroutine(HandshakeRequestRunner(context, message, callback));
				_activeHandshakeRequests.Add(callback, run);
				Debug.Log("NetServerManager :: Run handshake " + messageType._request + " at target " + target);
				GetPlayerByID(target)?.StartPingTimeRecording();
			} else {
				Debug.Log("NetServerManager :: Already running handshake request for " + callback);
			}

			return callback;
		}
		/// <summary>
		/// Sends the request and waits MAX_RESEND_RETRIES times; CheckForResponseAndAcknowledge
		/// stops the coroutine when the response arrives, so the failure call below is reached only
		/// when no response came.
		/// </summary>
		private IEnumerator HandshakeRequestRunner(MessageContext context, object message, HandshakeCallback callback) {
			for (int i = 0; i < MAX_RESEND_RETRIES; i++) {
				SendNetMessage(context ,callback._messageType._request, callback._target, message);
				yield return new WaitForSeconds(MESSAGE_RESEND_WAIT_TIME);
			}
			
			if(callback._onHandshakeFailed != null) {
				callback._onHandshakeFailed(callback);
			}
		}

		public Dictionary<HandshakeResponseSignature, Coroutine> HandshakeResponses {
			get {
				return _activeHandshakeResponses;
			}
		}
		private Dictionary<HandshakeResponseSignature, Coroutine> _activeHandshakeResponses = new Dictionary<HandshakeResponseSignature, Coroutine>();
		/// <summary>
		/// Identifies a running response resend by the player it goes to and the acknowledgement
		/// type that will stop it.
		/// </summary>
		public struct HandshakeResponseSignature {
			public int _target;
			public NetMessageType _netMessageType;

			public static bool operator ==(HandshakeResponseSignature a, HandshakeResponseSignature b) {
				return a._target == b._target && a._netMessageType == b._netMessageType;
			}
			public static bool operator !=(HandshakeResponseSignature a, HandshakeResponseSignature b) {
				return a._target != b._target || a._netMessageType != b._netMessageType;
			}

			public override bool Equals(object obj) {
				if(obj is HandshakeResponseSignature) {
					return (HandshakeResponseSignature)this == ((HandshakeResponseSignature)obj);
				} else {
					return base.Equals(obj);
				}
			}

			public override int GetHashCode() {
				return base.GetHashCode();
			}

			public override string ToString() {
				return "HandshakeResponseSignature (" + _target + "," + _netMessageType + ")";
			}
		}
		/// <summary>
		/// Looks up the acknowledgement that ends this response; when the lookup gives None no
		/// resend starts, since nothing could stop it.
		/// </summary>
		public void DoHandshakeResponse(MessageContext context, NetMessageType response, int target, object message) {
			NetMessageType ack = RequestResponseTriplet.GetResponseAcknowledgement(response);
			if (ack != NetMessageType.None) {
				DoHandshakeResponse(context, response, ack, target, message);
			} else {
				Debug.LogError("NetServerManager ::Can not find matching acknowledgement for " + response + ", will not run handshake.");
			}
		}
		public void DoHandshakeResponse(MessageContext context, NetMessageType response, NetMessageType acknowledgement, int target, object message) {
			// Keyed by acknowledgement, not response, because CheckForAcknowledgement looks
			// entries up by the acknowledgement type it receives.
			HandshakeResponseSignature signature = new HandshakeResponseSignature() {
				_netMessageType = acknowledgement,
				_target = target
			};

			// A duplicate request from the same player while its response is still being resent
			// does not start a second runner.
			if (!_activeHandshakeResponses.ContainsKey(signature)) {
				Coroutine run = StartCoroutine(HandshakeResponseRunner(context, response, signature, message));
				_activeHandshakeResponses.Add(signature, run);
			} else {
				Debug.Log("NetServerManager :: Already running handshake response for " + response);
			}
		}
		/// <summary>
		/// Resends the response until CheckForAcknowledgement stops it; after the last retry it
		/// only logs and removes its entry, with no callback.
		/// </summary>
		private IEnumerator HandshakeResponseRunner(MessageContext context, NetMessageType response, HandshakeResponseSignature signature, object message) {
			for (int i = 0; i < MAX_RESEND_RETRIES; i++) {
				SendNetMessage(context, response, signature._target, message);
				yield return new WaitForSeconds(MESSAGE_RESEND_WAIT_TIME);
			}
			
			Debug.LogError("NetServerManager :: Failed to receive acknowledgement for " + response);
			if (_activeHandshakeResponses.ContainsKey(signature)) {
				_activeHandshakeResponses.Remove(signature);
			}
		}

		/// <summary>
		/// Stops every response runner waiting for this acknowledgement from this sender.
		/// </summary>
		private void CheckForAcknowledgement(NetMessageType acknowledgment, int sender) {
			Dictionary<HandshakeResponseSignature, Coroutine>.KeyCollection keys = _activeHandshakeResponses.Keys;
			List<HandshakeResponseSignature> signaturesToRemove = new List<HandshakeResponseSignature>();
			foreach (HandshakeResponseSignature signature in keys) {
				if(signature._netMessageType == acknowledgment && signature._target == sender) {
					Debug.Log("NetServerManager :: Received acknowledgement for " + acknowledgment + ", will stop coroutine.");
					StopCoroutine(_activeHandshakeResponses[signature]);
					signaturesToRemove.Add(signature);
				}
			}
			// Removal happens after the loop because a Dictionary cannot be changed while its keys
			// are being enumerated.
			foreach (HandshakeResponseSignature signature in signaturesToRemove) {
				_activeHandshakeResponses.Remove(signature);
			}
		}

		/// <summary>
		/// When the message type is a known request, answers the sender with the matching response
		/// through the resend runner; the payload is the fixed text "RESPONSE".
		/// </summary>
		protected void CheckForRequestAndRespond(NetMessageType possibleRequest, int sender, MessageContext messageContext = MessageContext.Game) {
			NetMessageType response = RequestResponseTriplet.GetRequestResponse(possibleRequest);
			if(response != NetMessageType.None) {
				DoHandshakeResponse(messageContext, response, sender, "RESPONSE");
			}
		}

		/// <summary>
		/// When this is the response to a request we are running, stops its resend, calls the
		/// completion delegate and sends the acknowledgement once.
		/// </summary>
		protected void CheckForResponseAndAcknowledge(NetMessageType possibleResponse, int sender, MessageContext messageContext = MessageContext.Game) {
			foreach (HandshakeCallback callback in _activeHandshakeRequests.Keys) {
				if(callback._target == sender && callback._messageType._response == possibleResponse) {
					StopCoroutine(_activeHandshakeRequests[callback]);
					_activeHandshakeRequests.Remove(callback);

					if(callback._onHandshakeComplete != null) {
						callback._onHandshakeComplete(callback);
					}
					
					SendNetMessage(messageContext, callback._messageType._acknowledgement, sender, "ACK");
					// Returning right after Remove means the key enumeration is never advanced
					// after the dictionary changed.
					return;
				}
			}

			// A response with no running request, for example one resent because our first
			// acknowledgement was lost, is still acknowledged so the responder stops resending.
			NetMessageType acknowledgment = RequestResponseTriplet.GetResponseAcknowledgement(possibleResponse);
			if(acknowledgment != NetMessageType.None) {
				SendNetMessage(MessageContext.Game, acknowledgment, sender, "ACK");//Messages only get acknowledged through game now.
			}
		}

		#endregion

		#region Sending Messages

		public enum MessageContext {
			Lobby,
			Game
		}

		/// <summary>
		/// Values are compared with ==, never tested as bit flags.
		/// </summary>
		public enum MessageGroup {
			Host        = 0b_0001,
			Clients     = 0b_0010,
			Others      = 0b_0011
		}

		/// <summary>
		/// Expands a group to player IDs the same way DoHandshakeMessage does and sends each one a
		/// plain message with no resend.
		/// </summary>
		public void SendNetMessage(MessageContext context, NetMessageType messageType, MessageGroup messageGroup, object message) {
			if(_activeRoom != null) {
				if(messageGroup == MessageGroup.Host) {
					SendNetMessage(context, messageType, _activeRoom._hostID, message);
				} else {
					foreach (NetPlayer player in _activeRoom._connectedPlayers) {
						if (messageGroup == MessageGroup.Clients && player._id == _activeRoom._hostID) {
							continue;
						} else if (messageGroup == MessageGroup.Others && player._id == PlayerIdentityManager.Instance.GetLocalPlayerID()) {
							continue;
						}

						SendNetMessage(context, messageType, player._id, message);
					}
				}
			} else {
				Debug.LogError("NetServerManager :: Can not use message groups ");
			}
		}

		/// <summary>
		/// Wire layout: header, then a four-byte message type, then the serialized payload. The
		/// header is built from the serialized length and the recipient ID.
		/// </summary>
		public void SendNetMessage(MessageContext context, NetMessageType messageType, int target, object message) {
			byte[] serializedMessage = BuildSerializedMessage(messageType, message);
			byte[] netMessage = NetByteUtility.Concat(NetByteUtility.BuildHeader(connectionPhase: NetMessageConnectionPhase.Live, messageLength: serializedMessage.Length, recipient: target), serializedMessage);
			
			// Anything except a chunk that totals 2000 bytes or more is split instead of sent.
			// Chunks are built from the type-plus-payload bytes, so reassembly yields a buffer
			// ReceiveMessage can unpack as usual.
			if (messageType != NetMessageType.ChunkedMessage && netMessage.Length >= SIZE_TO_CHUNK_MESSAGE) {
				_log.Insert(0, "<color=#FFFF55>[" + System.DateTime.UtcNow.ToShortTimeString() + "] " + LocalPlayer()._id + " - " + messageType + "</color>");
				List<MessageChunk> chunks = ChunkifyTheMessage(messageType, target, serializedMessage);
				StartCoroutine(ChunkSender(chunks, context, target));
			} else {
				// Reached here only by a ChunkedMessage, which is never split again.
				if (netMessage.Length >= SIZE_TO_CHUNK_MESSAGE) {
					Debug.LogError("Danger, message " + messageType + " exceeds 2000 characters (" + netMessage.Length + ")");
				}
				// With no connection for the chosen context the message is dropped silently,
				// though it is still logged below.
				switch (context) {
					case MessageContext.Lobby:
						if (_lobbyConnection != null) {
							_lobbyConnection.SendMessage(netMessage);
						}
						break;
					case MessageContext.Game:
						if (_gameConnection != null) {
							_gameConnection.SendMessage(netMessage);
						}
						break;
				}

				_log.Insert(0, "<color=#FFFF00>[" + System.DateTime.UtcNow.ToShortTimeString() + "] " + LocalPlayer()._id + " - " + messageType + "</color>");
			}
		}

		/// <summary>
		/// Sends one chunk per frame rather than all at once; chunks go in index order, but
		/// ParseChunk does not rely on order.
		/// </summary>
		private IEnumerator ChunkSender(List<MessageChunk> chunks, MessageContext context, int target) {
			foreach (MessageChunk chunk in chunks) {
				SendNetMessage(context, NetMessageType.ChunkedMessage, target, chunk);
				yield return null;
			}
		}

		/// <summary>
		/// Puts the four bytes of the message type in front of the payload; UnpackMessage reads
		/// them back from offset 0.
		/// </summary>
		private byte[] BuildSerializedMessage(NetMessageType messageType, object message) {
			byte[] serialObject = SerializeMessageObject(messageType, message);
			return NetByteUtility.Concat(NetByteUtility.GetByteArrayFromInt((int)messageType), serialObject);
		}

		/// <summary>
		/// Chunks become their JSON signature followed directly by raw bytes, strings are sent as
		/// ASCII as they are, and any other object is sent as JsonUtility JSON in ASCII.
		/// </summary>
		protected virtual byte[] SerializeMessageObject(NetMessageType messageType, object message) {

			//if we're serializing chunked message
			if (messageType == NetMessageType.ChunkedMessage) {
				// The signature JSON ends at its only closing brace, which is how ParseChunk
				// separates it from the raw data that follows.
				MessageChunk chunk = ((MessageChunk)message);
				string signature = JsonUtility.ToJson(chunk._signature);
				byte[] sBytes    = System.Text.Encoding.ASCII.GetBytes(signature);
				byte[] cBytes    = chunk._data;
				return NetByteUtility.Concat(sBytes, cBytes);
			} else if (message is string) {
				return System.Text.Encoding.ASCII.GetBytes(message as string);
			} else {
				string msg = JsonUtility.ToJson(message);
				return System.Text.Encoding.ASCII.GetBytes(msg);
			}
		}

		#endregion
		#region Receiving Messages

		[System.Serializable]
		public struct JoinRoomRequest {
			public NetPlayer _netPlayer;
			public string _password;
		}
		[System.Serializable]
		public struct JoinRoomResponse {
			public NetRoom _netRoom;
			public bool _joinSuccessful;
			public string _details;
		}

		/// <summary>
		/// Called once per message from Update and again by ParseChunk with each reassembled
		/// buffer, so a chunked message logs each chunk and then its final type.
		/// </summary>
		public void ReceiveMessage(byte[] data, int sender) {
			/* NOTE: header indicates message identifier, sender and content length are already known by time this is called.
			 * Use class member variables to handle this message if necissary.
			 */
			UnpackMessage(data, out NetMessageType messageType, out byte[] serializedObject);

			DeserializeMessage(messageType, sender, serializedObject);

			_log.Insert(0, "<color=#00FFFF>[" + System.DateTime.UtcNow.ToLongTimeString() + "] " + sender + " - " + messageType + "</color>");
			// Only players in the active room are found, so senders outside it do not update any
			// last-heard time.
			GetPlayerByID(sender)?.UpdateLastHeardFrom();
		}

		/// <summary>
		/// Needs at least four bytes; the payload is everything after the type.
		/// </summary>
		private void UnpackMessage(byte[] message, out NetMessageType messageType, out byte[] serializedObject) {
			messageType = (NetMessageType)System.BitConverter.ToInt32(message, 0);
			serializedObject = NetByteUtility.SubArray(message, 4, message.Length - 4);
		}

		/// <summary>
		/// Handles the lobby and room protocol directly; unlisted types fall to the default branch,
		/// which treats them as possible handshake messages.
		/// </summary>
		protected virtual void DeserializeMessage(NetMessageType messageType, int sender, byte[] serializedObject) {
			switch (messageType) {
				case NetMessageType.ChunkedMessage:
					ParseChunk(serializedObject, sender);
					break;
				case NetMessageType.LobbyMessage:
					string messageToSend = System.Text.Encoding.ASCII.GetString(serializedObject);
					Debug.Log("Player " + sender + " says: " + messageToSend);
					break;
				case NetMessageType.RoomBroadcast:
					// Rooms are keyed by host ID, so a host's repeated broadcasts replace its
					// earlier entry rather than add a new one.
					NetRoom room = JsonUtility.FromJson<NetRoom>(System.Text.Encoding.ASCII.GetString(serializedObject));
					if (room != null) {
						if (_receivedRooms.ContainsKey(room._hostID)) {
							_receivedRooms[room._hostID] = room;
						} else {
							_receivedRooms.Add(room._hostID, room);
						}

						if (ReceivedRoomsUpdated != null) {
							ReceivedRoomsUpdated();
						}
					}
					break;
				// Only the local host of the active room can accept; anyone else answers with a
				// refusal, so the requester is not left waiting.
				case NetMessageType.RoomJoinRequest:
					JoinRoomRequest request = JsonUtility.FromJson<JoinRoomRequest>(System.Text.Encoding.ASCII.GetString(serializedObject));
					NetPlayer netPlayer = request._netPlayer;
					if(_activeRoom != null && _activeRoom._hostID == PlayerIdentityManager.Instance.GetLocalPlayerID()) {
						if (_activeRoom._isPasswordProtected) {
							// Acceptance needs a matching password and a free place: with a
							// maximum of 2 and 2 connected players the join is refused.
							if(_activeRoom.Password == request._password && _activeRoom._connectedPlayers.Count < _activeRoom._maxPlayerCount) {
								SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinResponse, netPlayer._id, new JoinRoomResponse() {
									_netRoom = _activeRoom,
									_joinSuccessful = true,
									_details= ""
								});
							} else {
								// The details tell a wrong password apart from a full room with a
								// correct password.
								SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinResponse, netPlayer._id, new JoinRoomResponse() {
									_netRoom = null,
									_joinSuccessful = false,
									_details = _activeRoom.Password == request._password ? "Room full" : "Password incorrect"
								});
							}
						} else {
							if(_activeRoom._connectedPlayers.Count < _activeRoom._maxPlayerCount) {
								SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinResponse, netPlayer._id, new JoinRoomResponse() {
									_netRoom = _activeRoom,
									_joinSuccessful = true,
									_details = ""
								});
							} else {
								SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinResponse, netPlayer._id, new JoinRoomResponse() {
									_netRoom = null,
									_joinSuccessful = false,
									_details = "Room full"
								});
							}
						}
					} else {
						// The room is not ours or there is no room, for example after the room was
						// left or the request reached the wrong host.
						SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinResponse, netPlayer._id, new JoinRoomResponse() {
							_netRoom = null,
							_joinSuccessful = false,
							_details = "Room details incorrect"
						});
					}
					break;
				case NetMessageType.RoomJoinResponse:
					JoinRoomResponse response = JsonUtility.FromJson<JoinRoomResponse>(System.Text.Encoding.ASCII.GetString(serializedObject));
					// Responses are accepted only from the host we last asked in JoinRoom;
					// CancelJoinRoom resets the ID so later responses are ignored.
					if(_connectingRoomID == sender) {
						_activeRoom = response._joinSuccessful ? response._netRoom : null;
						if (_onJoinResponse != null) {
							_onJoinResponse(response._joinSuccessful, response._details);
							// Cleared after one call so a duplicate response does not notify the
							// caller twice.
							_onJoinResponse = null;
						}

						if(response._joinSuccessful) {
							// The host adds the joiner only when RoomJoinAcknowledgement arrives,
							// so the joiner adds itself to its own copy and then confirms to the
							// host.
							_activeRoom._connectedPlayers.Add(LocalPlayer());
							SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinAcknowledgement, sender, LocalPlayer());
						}

						if (ActiveRoomUpdated != null) {
							ActiveRoomUpdated();
						}
					}
					break;
				case NetMessageType.RoomJoinAcknowledgement:
					NetPlayer otherPlayer = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
					if(_activeRoom != null && IsHosting) {
						// Sent before the new player is added, so the Clients loop does not
						// include the newcomer and it is not told about itself.
						SendNetMessage(MessageContext.Lobby, NetMessageType.RoomPlayerConnected, MessageGroup.Clients, otherPlayer);
						_activeRoom._connectedPlayers.Add(otherPlayer);
						if (ActiveRoomUpdated != null) {
							ActiveRoomUpdated();
						}
					}
					break;
				case NetMessageType.RoomPlayerConnected:
					NetPlayer connectedPlayer = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
					if (_activeRoom != null) {
						_activeRoom._connectedPlayers.Add(connectedPlayer);
						if (ActiveRoomUpdated != null) {
							ActiveRoomUpdated();
						}
					}
					break;
				case NetMessageType.RoomChatMessage:
					string message = System.Text.Encoding.ASCII.GetString(serializedObject);
					if (_activeRoom != null) {
						_activeRoom.AddChatMessage(sender, message);
					}
					break;
				case NetMessageType.RoomDisconnect:
					NetPlayer disconnectedPlayer = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
					if (_activeRoom != null) {
						// A departing host ends the room for everyone; any other departing player
						// is removed by ID, with the first match only.
						if (disconnectedPlayer._id == _activeRoom._hostID) {
							_activeRoom = null;
							if (ActiveRoomUpdated != null) {
								ActiveRoomUpdated();
							}
						} else {
							int indexToRemove = -1;
							for (int i = 0; i < _activeRoom._connectedPlayers.Count; i++) {
								if(_activeRoom._connectedPlayers[i]._id == disconnectedPlayer._id) {
									indexToRemove = i;
									break;
								}
							}
							if(indexToRemove >= 0) {
								_activeRoom._connectedPlayers.RemoveAt(indexToRemove);
								if(ActiveRoomUpdated != null) {
									ActiveRoomUpdated();
								}
							}
						}
					}
					break;
				case NetMessageType.RoomStartGame:
					IPPortPair newGameServer = JsonUtility.FromJson<IPPortPair>(System.Text.Encoding.ASCII.GetString(serializedObject));
					_hostSaysAllPlayersConnected = false;
					
					// The acknowledgement goes out before ConnectToGame, which may kill the lobby
					// connection when both servers are the same and would drop this lobby message.
					SendNetMessage(MessageContext.Lobby, NetMessageType.RoomStartGameAcknowledgement, ActiveRoom._hostID, LocalPlayer());

					Debug.Log("NetServerManager ::Client Respond To room start and migrate");
					ConnectToGame(newGameServer);
					break;
				case NetMessageType.RoomStartGameAcknowledgement:
					NetPlayer respondingPlayer = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));

					// Duplicate acknowledgements from one player are counted once.
					if(!_migratingPlayers.Contains(respondingPlayer._id)) {
						_migratingPlayers.Add(respondingPlayer._id);
						Debug.Log("NetServerManager :: Adding player response to migrating player list");
					}
					// Every player except the host must answer: in a 2-player room one
					// acknowledgement is enough. Only then does the host move itself to the game
					// server and start reconnecting.
					if(_migratingPlayers.Count >= _activeRoom._connectedPlayers.Count - 1) {
						Debug.Log("NetServerManager :: Other players are connect, do own migration");
						ConnectToGame(_gameServerInfo);
						StartCoroutine(HostReestablishConnectionOnStartGame());
					}
					break;
				case NetMessageType.StartGameReconnect:
					NetPlayer desigantedHost = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
					// The reply goes over the game connection because players have already moved
					// off the lobby.
					SendNetMessage(MessageContext.Game, NetMessageType.StartGameReconnectAcknowledgement, desigantedHost._id, LocalPlayer());
					Debug.Log("NetServerManager :: Tell host we know we're reconencted");

					_hostSaysAllPlayersConnected = true;
					// Called with false because this branch handles the host's reconnect request,
					// which only non-host players receive.
					OnStartGameReconnect(false);
					break;
				case NetMessageType.StartGameReconnectAcknowledgement:
					NetPlayer reconnectedAcknowledgedClient = JsonUtility.FromJson<NetPlayer>(System.Text.Encoding.ASCII.GetString(serializedObject));
					if (!_reconnectedPlayers.Contains(reconnectedAcknowledgedClient._id)) {
						Debug.Log("NetServerManager ::Player has let me know they've reconnected");
						_reconnectedPlayers.Add(reconnectedAcknowledgedClient._id);
					}

					// Fires once when every non-host player has confirmed; setting the flag also
					// ends HostReestablishConnectionOnStartGame's resend loop.
					if(_reconnectedPlayers.Count == _activeRoom._connectedPlayers.Count - 1 && _hostSaysAllPlayersConnected == false) {
						_hostSaysAllPlayersConnected = true;
						Debug.Log("NetServerManager ::All players ahve let me know they reconnected, continue...");
						OnStartGameReconnect(IsHosting);
					}
					break;
				case NetMessageType.RoomCancelled:
					// The sender is the room's host, which is the key its room is stored under.
					_receivedRooms.Remove(sender);
					
					if (ReceivedRoomsUpdated != null) {
						ReceivedRoomsUpdated();
					}

					break;
				case NetMessageType.None:
					break;
				default:
					// The context follows whether a game connection exists. The three checks cover
					// both sides of a handshake, since one type can be a request, a response or an
					// acknowledgement.
					CheckForRequestAndRespond(messageType, sender, _gameConnection == null ? MessageContext.Lobby : MessageContext.Game);
					CheckForResponseAndAcknowledge(messageType, sender, _gameConnection == null ? MessageContext.Lobby : MessageContext.Game);
					CheckForAcknowledgement(messageType, sender);
					break;
			}
		}

		/// <summary>
		/// Called once the move to the game server is confirmed, with true on the host side.
		/// </summary>
		protected abstract void OnStartGameReconnect(bool isHost);

		#endregion
		#region Message Chunking

		/// <summary>
		/// Payloads are split into 1000-byte chunks once a whole message reaches 2000 bytes.
		/// </summary>
		private const int MAX_CHUNK_SIZE        = 1000;
		private const int SIZE_TO_CHUNK_MESSAGE = 2000;

		private struct MessageChunk {
			public MessageChunkSignature _signature;
			public byte[] _data;
		}

		/// <summary>
		/// Serializable so JsonUtility can write it in front of each chunk's data.
		/// </summary>
		[System.Serializable]
		private struct MessageChunkSignature {
			public int _index;
			public int _total;
			public int _length;
			public string _identifier;
		}

		/// <summary>
		/// Partly received chunked messages, by identifier and then by chunk index; an entry is
		/// removed once its message is rebuilt.
		/// </summary>
		private Dictionary<string, Dictionary<int, MessageChunk>> _chunkedMessageIndex = new Dictionary<string, Dictionary<int, MessageChunk>>();

		/// <summary>
		/// Splits the type-plus-payload bytes and tags every part with the same identifier and the
		/// total count. For example, 4500 bytes gives chunks of 1000, 1000, 1000, 1000 and 500,
		/// indexes 0 to 4, with a total of 5.
		/// </summary>
		private List<MessageChunk> ChunkifyTheMessage(NetMessageType netMessageType, int target, byte[] message) {
			Debug.Log("Chunkify " + netMessageType + " because length is" + message.Length);
			List<byte[]> chunks                = new List<byte[]>(ChunksUpto(message, MAX_CHUNK_SIZE));
			List<MessageChunk> messageOut      = new List<MessageChunk>();
			// Built from the type, target, sender and length, each padded to eight digits and
			// joined by underscores; for type 42, target 7, sender 3 and length 4500 it is
			// "00000042_00000007_00000003_00004500". Digits and underscores add no brace to the
			// signature JSON.
			string identifier                  = ((int)netMessageType).ToString("00000000") + "_" + target.ToString("00000000") + "_" + LocalPlayer()._id.ToString("00000000") + "_" + message.Length.ToString("00000000");

			for (int i = 0; i < chunks.Count; i++) {
				MessageChunk chunk = new MessageChunk() {
					_signature = new MessageChunkSignature() {
						_index = i,
						_total = chunks.Count,
						_identifier = identifier,
						_length = chunks[i].Length
					},
					_data = chunks[i]
				};
				messageOut.Add(chunk);
			}

			return messageOut;
		}

		/// <summary>
		/// The last piece holds whatever remains: 2500 bytes with a maximum of 1000 gives 1000,
		/// 1000 and 500. An empty message gives no pieces.
		/// </summary>
		private List<byte[]> ChunksUpto(byte[] message, int maxChunkSize) {
			List<byte[]> r = new List<byte[]>();
			for (int i = 0; i < message.Length; i += maxChunkSize) {
				r.Add(NetByteUtility.SubArray(message, i, Mathf.Min(maxChunkSize, message.Length - i)));
			}
			return r;
		}

		/// <summary>
		/// Reads the JSON signature up to the first '}', takes the following bytes as data, files
		/// the chunk under its identifier and, once every index is present, passes the rebuilt
		/// buffer back through ReceiveMessage.
		/// </summary>
		private void ParseChunk(byte[] message, int sender) {
			string dataString           = System.Text.Encoding.ASCII.GetString(message);
			// The first brace is the signature's end even when the data bytes contain braces,
			// because the signature comes first.
			int firstCurly              = dataString.IndexOf('}');
			if (firstCurly < 0) {
				Debug.LogError("NetServerManager :: Parse Chunk : Missing chunk signature.");
				return;
			}
			MessageChunkSignature sig   = JsonUtility.FromJson<MessageChunkSignature>(dataString.Substring(0, firstCurly + 1));
			int dataLength              = message.Length - (firstCurly + 1);
			// Rejects chunks whose index, total or length could not describe a valid part; the
			// length must fit both MAX_CHUNK_SIZE and the bytes actually received.
			if (string.IsNullOrEmpty(sig._identifier) || sig._total <= 0 || sig._index < 0 || sig._index >= sig._total
				|| sig._length < 0 || sig._length > MAX_CHUNK_SIZE || sig._length > dataLength) {
				Debug.LogError("NetServerManager :: Parse Chunk : Invalid chunk signature (index " + sig._index + ", total " + sig._total + ", length " + sig._length + ")");
				return;
			}
			byte[] chunkData            = NetByteUtility.SubArray(message, firstCurly+1, sig._length);

			// These checks only log; the chunk is still stored, using sig._length bytes.
			if (dataLength != sig._length) {
				Debug.LogError("NetServerManager :: Parse Chunk : Remaining length (" + dataLength + ") differs from signature length (" + sig._length + ")");
			}
			if (dataLength != chunkData.Length) {
				Debug.LogError("NetServerManager :: Parse Chunk : Remaining length (" + dataLength + ") differs from data length (" + chunkData.Length + ")");
			}
			if (chunkData.Length != sig._length) {
				Debug.LogError("NetServerManager :: Parse Chunk : data length (" + chunkData.Length + ") differs from signature length (" + sig._length + ")");
			}

			if (!_chunkedMessageIndex.ContainsKey(sig._identifier)) {
				_chunkedMessageIndex.Add(sig._identifier, new Dictionary<int, MessageChunk>());
			}

			Dictionary<int, MessageChunk> chunks = _chunkedMessageIndex[sig._identifier];
			// A repeated chunk index is ignored, so resent or duplicated chunks do not overwrite
			// stored data.
			if(!chunks.ContainsKey(sig._index)) {
				chunks.Add(sig._index, new MessageChunk() {
					_signature = sig,
					_data = chunkData
				});

				// Count reaching the total means every index from 0 to total minus 1 is normally
				// present; the lookup below still checks each one before rebuilding.
				if (chunks.Count >= sig._total) {
					byte[] reconstructed = new byte[0];
					for (int i = 0; i < sig._total; i++) {
						MessageChunk part;
						// A missing index leaves the partial entry in place so later chunks can
						// still complete it.
						if (!chunks.TryGetValue(i, out part)) {
							return;
						}
						reconstructed = NetByteUtility.Concat(reconstructed, part._data);
					}

					// Removed before ReceiveMessage so handling the rebuilt message cannot see or
					// reuse this entry.
					_chunkedMessageIndex.Remove(sig._identifier);
					ReceiveMessage(reconstructed, sender);
				}
			}
		}

		#endregion
		#region Room Management

		/// <summary>
		/// Newest entries are inserted at index 0, so the list reads newest first.
		/// </summary>
		protected List<string> _log = new List<string>();
		private NetRoom _activeRoom;
		private Dictionary<int,NetRoom> _receivedRooms = new Dictionary<int, NetRoom>();

		/// <summary>
		/// -1 means no join is pending; otherwise it holds the host ID whose RoomJoinResponse will
		/// be accepted.
		/// </summary>
		private int _connectingRoomID = -1;
		private System.Action<bool, string> _onJoinResponse;

		public NetRoom ActiveRoom {
			get { 
				return _activeRoom; 
			}
		}

		public Dictionary<int,NetRoom> ReceivedRooms {
			get { 
				return _receivedRooms; 
			}
		}

		public event System.Action		ReceivedRoomsUpdated;   //Invoked when the received rooms list is updated.
		public event System.Action		ActiveRoomUpdated;      //Invoked when the active room is updated with new details.

		/// <summary>
		/// Creates a room with the local player as host and only member and starts announcing it in
		/// the lobby. An empty name becomes "Room_" plus ten random digits, and a quick match room
		/// holds 2 players.
		/// </summary>
		public NetRoom HostRoom(string roomName, string password, bool isQuickMatch = false) {
			_activeRoom = new NetRoom() {
				_appVersion = Application.version,
				_roomName = string.IsNullOrEmpty(roomName) ? "Room_" + Random.Range(0, int.MaxValue).ToString("0000000000") : roomName,
				_hostID = PlayerIdentityManager.Instance.GetLocalPlayerID(),
				_connectedPlayers = new List<NetPlayer>(new NetPlayer[] { LocalPlayer() }),
				_isQuickMatch = isQuickMatch,
				_maxPlayerCount = isQuickMatch ? 2 : MAX_PLAYER_COUNT
			};
			// Password protection is turned on only for a non-empty password.
			if (!string.IsNullOrEmpty(password)) {
				_activeRoom._isPasswordProtected = true;
				_activeRoom.Password = password;
			}
			if (ActiveRoomUpdated != null) {
				ActiveRoomUpdated();
			}

			// The handle is kept so LeaveRoom and StartGame can stop the announcements.
			_hostedRoomBroadcastCoroutine = StartCoroutine(BroadcastHostedRoom());

			return _activeRoom;
		}

		private Coroutine _hostedRoomBroadcastCoroutine;
		/// <summary>
		/// Sends the room to recipient 0 on the lobby every second until _activeRoom becomes null.
		/// </summary>
		private IEnumerator BroadcastHostedRoom() {
			while (_activeRoom != null) {
				SendNetMessage(MessageContext.Lobby, NetMessageType.RoomBroadcast, 0, _activeRoom);
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Sent to recipient 0; receivers drop the room stored under the sender's ID.
		/// </summary>
		public void CancelRoom() {
			SendNetMessage(MessageContext.Lobby, NetMessageType.RoomCancelled, 0, null);
		}

		/// <summary>
		/// Goes over the game connection once one exists, otherwise over the lobby, to every room
		/// member except the local player.
		/// </summary>
		public void SendRoomChatMessage(string message) {
			if (_activeRoom != null) {
				SendNetMessage(_gameConnection == null ? MessageContext.Lobby : MessageContext.Game, NetMessageType.RoomChatMessage, MessageGroup.Others, message);
			}
		}

		/// <summary>
		/// Tells the other members first, then, as host, withdraws the room from the lobby and
		/// stops broadcasting. The LocalPlayer() call above creates _localPlayer before its ID is
		/// read here.
		/// </summary>
		public void LeaveRoom() {
			if (_activeRoom != null) {
				SendNetMessage(MessageContext.Lobby, NetMessageType.RoomDisconnect, MessageGroup.Others, LocalPlayer());
				if(_activeRoom._hostID == _localPlayer._id) {
					_receivedRooms.Remove(_activeRoom._hostID);
					CancelRoom();
					StopCoroutine(_hostedRoomBroadcastCoroutine);
				}
				_activeRoom = null;
			}
		}

		#endregion

		#region Client Matchmaking

		/// <summary>
		/// Calls back at once when the lobby is already Connected, does nothing when a lobby
		/// connection exists in any other state, and otherwise connects, first fetching the server
		/// list when no lobby address is known yet.
		/// </summary>
		public void ConnectToLobbyHelper(System.Action OnConnectionEstablished) {
			if(_lobbyConnection != null) {
				if(_lobbyConnection.Status == NetServerConnectionStatus.Connected) {//Connected already don't do anything.
					Debug.LogError("NetServerManager :: Lobby Connection is already established.");
					if (OnConnectionEstablished != null) {
						OnConnectionEstablished();
					}
					return;
				} else {
					Debug.LogError("NetServerManager :: Lobby Connection is broken, status: " + _lobbyConnection.Status);
					return;//Something's broken
				}
			} else {
				if (CanConnectToLobby()) {
					StartCoroutine(ConnectToLobbyServerHelper(()=> {
						if(OnConnectionEstablished != null) {
							OnConnectionEstablished();
						}
					}));
				} else {
					StartCoroutine(RetrieveServerHelper(() => {
						StartCoroutine(ConnectToLobbyServerHelper(() => {
							if (OnConnectionEstablished != null) {
								OnConnectionEstablished();
							}
						}));
					}));
				}
			}
		}

		/// <summary>
		/// Polls each frame with no timeout: first until a lobby address is known, then until the
		/// new connection reports Connected.
		/// </summary>
		private IEnumerator ConnectToLobbyServerHelper(System.Action OnLobbyServerConnected = null) {
			while (!CanConnectToLobby()) {
				yield return null;
			}
			ConnectToLobby();
			while(LobbyStatus != NetServerConnectionStatus.Connected) {
				yield return null;
			}
			if(OnLobbyServerConnected != null) {
				OnLobbyServerConnected();
			}
		}

		/// <summary>
		/// SendServersRequest retries on its own after errors, so this waits each frame until a
		/// list with a lobby has been parsed.
		/// </summary>
		private IEnumerator RetrieveServerHelper(System.Action OnServersRetrieved = null) {
			SendServersRequest();
			while (!CanConnectToLobby()) {
				yield return null;
			}
			if (OnServersRetrieved != null) {
				OnServersRetrieved();
			}
		}

		/// <summary>
		/// True while the local player could still back out of a quick match, that is before
		/// joining another host's room or starting a game.
		/// </summary>
		private bool _canCancelQuickMatchProcess = true;
		private Coroutine _quickMatchProcessHelper;

		/// <summary>
		/// Joins the first compatible quick match room found with a free place and the same app
		/// version, or hosts one when none exists. When not connected to the lobby it connects
		/// first and then runs again.
		/// </summary>
		public void QuickMatchHelper(System.Action<bool, string> OnMatchStart) {
			_canCancelQuickMatchProcess = true;
			if (IsConnectedToLobby) {
				foreach (KeyValuePair<int,NetRoom> kvp in ReceivedRooms) {
					if (kvp.Value._isQuickMatch && kvp.Value._connectedPlayers.Count < kvp.Value._maxPlayerCount && kvp.Value._appVersion == Application.version) {
						_canCancelQuickMatchProcess = false;//Now we're in a other players room, can't cancel.
						JoinRoom(kvp.Value._hostID, "", (success, message) => {
							if (success) {
								Debug.Log("NetServerManager :: Joined a quick match room, run wait for host to start helper.");
								_quickMatchProcessHelper = StartCoroutine(WaitingForQuickMatchHostStartHelper(OnMatchStart));
							} else {
								_log.Insert(0, "Failed to connect to quick match, attempt to connect to another. Reason: " + message);
								// A refused join starts the search again, so the client keeps
								// trying rooms until one accepts or it ends up hosting.
								QuickMatchHelper(OnMatchStart);
							}
						});
						return;
					}
				}
				_log.Insert(0, "Couldn't find open quick match room, creating one of our own");
				_canCancelQuickMatchProcess = true;
				Debug.Log("NetServerManager :: Could not find open quick match room, run host room helper for my own quick amtch room.");
				// Quick match rooms are named from the local player's display name and have no
				// password.
				HostRoomHelper(() => {
					Debug.Log("NetServerManager :: Hosted a room, start client connection helper.");
					_quickMatchProcessHelper = StartCoroutine(WaitingForQuickMatchClientConnectionHelper(OnMatchStart));
				}, "user-" + LocalPlayer().DisplayName + "-QuickMatchRoom", "", true);

			} else {
				_log.Insert(0, "");
				ConnectToLobbyHelper(() => {
					QuickMatchHelper(OnMatchStart);
				});
			}
		}

		/// <summary>
		/// The client is in a room and waits each frame until the host's RoomStartGame makes it
		/// create a game connection.
		/// </summary>
		private IEnumerator WaitingForQuickMatchHostStartHelper(System.Action<bool, string> OnMatchStart) {
			float timeStart = Time.time;
			while (_gameConnection == null) {
				yield return null;
				Debug.Log("Client wait for host start. (" + (Time.time - timeStart).ToString("0.0") + " s)");
			}
			OnMatchStart(true, "");
		}

		/// <summary>
		/// The host waits each frame until a second player has joined or the room has gone, then
		/// starts the game or reports failure.
		/// </summary>
		private IEnumerator WaitingForQuickMatchClientConnectionHelper(System.Action<bool, string> OnMatchStart) {
			float timeStart = Time.time;
			while (_activeRoom != null && _activeRoom._connectedPlayers.Count <= 1) {//Wait for connected players before countdown is incremented.
				yield return null;
				Debug.Log("Host wait for player connect. (" + (Time.time - timeStart).ToString("0.0") + " s)");
			}

			if(_activeRoom != null) {
				_canCancelQuickMatchProcess = false;
				Debug.Log("NetServerManager :: Other player has connected, start game.");
				StartGame();
				OnMatchStart(true, "");
			} else {
				OnMatchStart(false, "Room null after waiting for players to connect.");
			}
		}

		public bool CanCancelQuickMatch() {
			return _canCancelQuickMatchProcess;
		}

		/// <summary>
		/// A host leaves its room; the waiting coroutine is stopped in either case.
		/// </summary>
		public void CancelQuickMatch() {
			if (IsHosting) {
				LeaveRoom();
			}
			if (_quickMatchProcessHelper != null) {
				StopCoroutine(_quickMatchProcessHelper);
			}
		}

		/// <summary>
		/// Static shortcut that needs Instance to be set, since it reads the singleton.
		/// </summary>
		public static bool IsHosting {
			get {
				return Instance.IsHost();
			}
		}

		public bool IsHost() {
			if(_activeRoom != null && _activeRoom._hostID == PlayerIdentityManager.Instance.GetLocalPlayerID()) {
				return true;
			}
			return false;
		}

		public bool IsConnectedToLobby {
			get {
				if(_lobbyConnection != null && _lobbyConnection.Status == NetServerConnectionStatus.Connected) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Hosts at once when connected to the lobby, otherwise connects and then retries.
		/// </summary>
		public void HostRoomHelper(System.Action OnRoomHosted, string roomName, string password = "", bool isQuickMatch = false) {
			if (IsConnectedToLobby) {
				HostRoom(roomName, password, isQuickMatch);
				if(OnRoomHosted != null) {
					OnRoomHosted();
				}
			} else {
				ConnectToLobbyHelper(() => {
					HostRoomHelper(OnRoomHosted, roomName, password, isQuickMatch);
				});
			}
		}

		/// <summary>
		/// Only one join can be pending: a new call replaces the earlier callback and host ID.
		/// </summary>
		public void JoinRoom(int hostID, string password, System.Action<bool, string> OnJoinResponse) {
			_onJoinResponse = OnJoinResponse;
			_connectingRoomID = hostID;
			SendNetMessage(MessageContext.Lobby, NetMessageType.RoomJoinRequest, hostID, new JoinRoomRequest() {
				_netPlayer = LocalPlayer(),
				_password = password
			});
		}

		public void CancelJoinRoom() {
			_onJoinResponse = null;
			_connectingRoomID = -1;
		}

		#endregion
		#region Multiplayer Match 

		/// <summary>
		/// Room capacity for rooms that are not quick matches.
		/// </summary>
		private const int MAX_PLAYER_COUNT = 2;

		/// <summary>
		/// The game server chosen by StartGame; the host connects to it after its players
		/// acknowledge.
		/// </summary>
		private IPPortPair _gameServerInfo;
		
		/// <summary>
		/// Distinct non-host player IDs that have confirmed they reconnected on the game server.
		/// </summary>
		private List<int> _reconnectedPlayers;
		
		/// <summary>
		/// Distinct non-host player IDs that have acknowledged RoomStartGame.
		/// </summary>
		private List<int> _migratingPlayers;

		/// <summary>
		/// True once the move to the game server has been confirmed: on the host when all players
		/// answered, on a client when the host's reconnect request arrived.
		/// </summary>
		public bool IsGameEstablished() {
			 return _hostSaysAllPlayersConnected;
		}

		private bool _hostSaysAllPlayersConnected = false;

		/// <summary>
		/// Host only. It stops announcing the room, picks a game server, withdraws the room and
		/// tells the other members where to go.
		/// </summary>
		public void StartGame() {
			if (_activeRoom != null && _activeRoom._connectedPlayers.Count >= 1 && _activeRoom._hostID == PlayerIdentityManager.Instance.GetLocalPlayerID()) {
				StopCoroutine(_hostedRoomBroadcastCoroutine);
				// Random.Range with integers excludes the upper bound, so any index from 0 to
				// Count minus 1 can be picked; the server list must not be empty.
				_gameServerInfo = _servers[UnityEngine.Random.Range(0, _servers.Count)];

				_reconnectedPlayers = new List<int>();
				_migratingPlayers = new List<int>();

				CancelRoom();
				Debug.Log("NetServerManager :: Host send start game instructions.");
				SendNetMessage(MessageContext.Lobby, NetMessageType.RoomStartGame, MessageGroup.Others, _gameServerInfo);
				// A lone host gets no acknowledgements, so it moves to the game server straight
				// away.
				if (_activeRoom._connectedPlayers.Count <= 1) {
					ConnectToGame(_gameServerInfo);
					StartCoroutine(HostReestablishConnectionOnStartGame());
				}
			}
		}

		/// <summary>
		/// Waits each frame until the host's game connection is Connected, then sends
		/// StartGameReconnect to the other players every 0.1 s until their acknowledgements set
		/// _hostSaysAllPlayersConnected.
		/// </summary>
		private IEnumerator HostReestablishConnectionOnStartGame() {
			while (_gameConnection == null || _gameConnection.Status != NetServerConnectionStatus.Connected) {
				yield return null;
			}

			// With no other players there is nobody to confirm, so the game counts as established
			// immediately.
			if(_activeRoom._connectedPlayers.Count <= 1) {
				_hostSaysAllPlayersConnected = true;
				OnStartGameReconnect(IsHost());
			}
			while (!_hostSaysAllPlayersConnected) {
				SendNetMessage(MessageContext.Game, NetMessageType.StartGameReconnect, MessageGroup.Others, _gameServerInfo);
				yield return new WaitForSeconds(0.1f);
			}
			Debug.Log("NetServerManager :: Other players have migrated and recconected.");
		}

		#endregion
		#region Misc
		private NetPlayer _localPlayer;

		/// <summary>
		/// Created lazily, holding only the local player ID, and reused for every later call.
		/// </summary>
		public NetPlayer LocalPlayer() {
			if(_localPlayer == null) {
				_localPlayer = new NetPlayer() {
					_id = PlayerIdentityManager.Instance.GetLocalPlayerID()
				};
			}
			return _localPlayer;
		}

		/// <summary>
		/// Looks players up only in the active room, so it returns null whenever there is no room.
		/// </summary>
		public NetPlayer GetPlayerByID(int id) {
			if(_activeRoom != null) {
				return _activeRoom.GetNetPlayerByID(id);
			}
			return null;
		}

		public System.Collections.Generic.List<string> Log {
			get {
				return _log;
			}
		}
		#endregion
	}
}
