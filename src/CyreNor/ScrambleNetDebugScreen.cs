/*
 * Shows a debug panel for the networking layer and refreshes it each frame from the server
 * manager. Log lines are mirrored as cloned text rows. Pending handshake requests and responses
 * each get one row per live key, which is removed once the key leaves the server's table. The
 * panel also shows the match state and the lobby, game and room connection status. lastLogCount
 * links OnEnable's rebuild to UpdateLog's additions, so only lines that arrived since the last
 * check are added.
 */
using Torletro.RoutingServer;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	public class ScrambleNetDebugScreen : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI _lobbyStatus;
		[SerializeField] TextMeshProUGUI _gameStatus;
		[SerializeField] TextMeshProUGUI _roomStatus;

		public TextMeshProUGUI _logTextPrefab;
		public TextMeshProUGUI _requestTextPrefab;
		public TextMeshProUGUI _responseTextPrefab;
		public TextMeshProUGUI _matchStateText;

		/// <summary>
		/// Holds every log row cloned so far, so that OnEnable can destroy them before rebuilding.
		/// </summary>
		List<GameObject> _instantiatedLogs = new List<GameObject>();

		/// <summary>
		/// Each dictionary maps a live handshake key to its row, and is compared every frame
		/// against the server's own table.
		/// </summary>
		Dictionary<NetServerManager.HandshakeCallback, GameObject> _liveRequestTexts = new Dictionary<NetServerManager.HandshakeCallback, GameObject>();
		Dictionary<NetServerManager.HandshakeResponseSignature, GameObject> _liveResponseTexts = new Dictionary<NetServerManager.HandshakeResponseSignature, GameObject>();

		MatchManager _matchManager;
		/// <summary>
		/// Caches the first MatchManager it finds as the active gameplay manager, and returns null
		/// until one exists.
		/// </summary>
		MatchManager MatchManager
		{
			get
			{
				if (_matchManager != null)
				{
					return _matchManager;
				}
				else
				{
					if (ScrambleEngineManager.ActiveGameplayManager is MatchManager)
					{
						_matchManager = ScrambleEngineManager.ActiveGameplayManager as MatchManager;
						return _matchManager;
					}
					{
						return null;
					}
				}
			}
		}

		/// <summary>
		/// The log count as of the last sync, used to tell how many new lines have arrived.
		/// </summary>
		int lastLogCount = 0;

		private void Update()
		{
			UpdateLog();
			UpdateMatchState();
			UpdateRequests();
			UpdateResponses();
			UpdateConnectionStatus();
		}

		private void OnEnable()
		{
				// destroy old
				foreach (GameObject lt in _instantiatedLogs)
				{
					GameObject.Destroy(lt);
				}
				_instantiatedLogs.Clear();
				// build new
				List<string> log = ScrambleServerManager.Instance.Log;
				lastLogCount = log.Count;

				// Reads from index min(Count - 1, 100) down to 0, so at most 101 rows are built.
				// An empty log gives -1, and no rows are made.
				for (int i = (lastLogCount - 1 > 100) ? 100 : lastLogCount - 1; i >= 0; i--)
				{
					GameObject tempEntry = GameObject.Instantiate(_logTextPrefab.gameObject, _logTextPrefab.transform.parent, worldPositionStays: false);
					tempEntry.SetActive(true);
					tempEntry.GetComponent<TextMeshProUGUI>().text = log[i];
					_instantiatedLogs.Add(tempEntry);
			}
		}

		void UpdateLog()
		{
			List<string> log = ScrambleServerManager.Instance.Log;
			// A count that drops below lastLogCount adds nothing here and only resets the count
			// below.
			if (log.Count != lastLogCount)
			{
				// add new messages
				for (int i = (log.Count - lastLogCount) - 1; i >= 0; i--)
				{
					GameObject tempEntry = GameObject.Instantiate(_logTextPrefab.gameObject, _logTextPrefab.transform.parent, worldPositionStays: false);
					tempEntry.SetActive(true);
					tempEntry.GetComponent<TextMeshProUGUI>().text = log[i];
					_instantiatedLogs.Add(tempEntry);
				}
			}
			lastLogCount = log.Count;
		}

		void UpdateRequests()
		{
			// look at current List
			Dictionary<NetServerManager.HandshakeCallback, Coroutine> liveRequests = ScrambleServerManager.Instance.HandshakeRequests;
			// A row is added for each pending request key not yet shown, labelled with its target
			// and request type.
			foreach (NetServerManager.HandshakeCallback hcbs in liveRequests.Keys)
			{
				NetServerManager.HandshakeCallback keyhcbs = hcbs;
				// add new items
				if (!_liveRequestTexts.ContainsKey(keyhcbs))
				{
					GameObject tempEntry = GameObject.Instantiate(_requestTextPrefab.gameObject, _requestTextPrefab.transform.parent, worldPositionStays: false);
					tempEntry.SetActive(true);
					tempEntry.GetComponent<TextMeshProUGUI>().text = "(" + keyhcbs._target.ToString() + ") - " + keyhcbs._messageType._request.ToString();
					_liveRequestTexts.Add(keyhcbs, tempEntry);
				}
			}

			// remove old items
			List<NetServerManager.HandshakeCallback> hkeysToRemove = new List<NetServerManager.HandshakeCallback>();
			// Rows are destroyed right away, but the keys are removed in a second loop because the
			// dictionary cannot change during enumeration.
			foreach (NetServerManager.HandshakeCallback hcbs in _liveRequestTexts.Keys)
			{
				if (!liveRequests.ContainsKey(hcbs))
				{
					GameObject.Destroy(_liveRequestTexts[hcbs]);
					hkeysToRemove.Add(hcbs);
				}
			}
			foreach (NetServerManager.HandshakeCallback hcbs in hkeysToRemove)
			{
				_liveRequestTexts.Remove(hcbs);
			}
		}

		void UpdateResponses()
		{
			// look at current List
			Dictionary<NetServerManager.HandshakeResponseSignature, Coroutine> liveResponses = ScrambleServerManager.Instance.HandshakeResponses;
			// Works like UpdateRequests, but for response signatures, and the label uses the
			// response message type.
			foreach (NetServerManager.HandshakeResponseSignature hrs in liveResponses.Keys)
			{
				NetServerManager.HandshakeResponseSignature keyhrs = hrs;
				// add new items
				if (!_liveResponseTexts.ContainsKey(keyhrs))
				{
					GameObject tempEntry = GameObject.Instantiate(_responseTextPrefab.gameObject, _responseTextPrefab.transform.parent, worldPositionStays: false);
					tempEntry.SetActive(true);
					tempEntry.GetComponent<TextMeshProUGUI>().text = "(" + keyhrs._target.ToString() + ") - " + keyhrs._netMessageType.ToString();
					_liveResponseTexts.Add(keyhrs, tempEntry);
				}
			}

			// remove old items
			List<NetServerManager.HandshakeResponseSignature> hkeysToRemove = new List<NetServerManager.HandshakeResponseSignature>();
			foreach (NetServerManager.HandshakeResponseSignature hrs in _liveResponseTexts.Keys)
			{
				if (!liveResponses.ContainsKey(hrs))
				{
					GameObject.Destroy(_liveResponseTexts[hrs]);
					hkeysToRemove.Add(hrs);
				}
			}
			foreach (NetServerManager.HandshakeResponseSignature hrs in hkeysToRemove)
			{
				_liveResponseTexts.Remove(hrs);
			}
		}

		void UpdateMatchState()
		{
			if (MatchManager != null)
			{
				MatchState matchState = MatchManager.MatchState;
				// Always empty, so the label is just the match state.
				string extraInfo = "";

				_matchStateText.text = "Match State: " + matchState.ToString() + extraInfo;
			}
			else
			{
				_matchStateText.text = "No Match Manager";
			}
		}

		void UpdateConnectionStatus()
		{
			ScrambleServerManager ssm = ScrambleServerManager.Instance;
			// Skips the update while no server manager instance exists.
			if (ssm != null)
			{
				_lobbyStatus.text = "Lobby Server Status: " + ssm.LobbyStatus.ToString();
				_gameStatus.text = " Game Server Status: " + ssm.GameStatus.ToString();
				_roomStatus.text = " Room Status: " + (ssm.ActiveRoom == null ? "null room" : "joined room: " + ssm.ActiveRoom._roomName);
			}
		}

		/// <summary>
		/// Clears the shared server log and then rebuilds through OnEnable, which destroys the old
		/// rows. The log is empty by then, so no new rows are made and lastLogCount becomes 0.
		/// </summary>
		public void ClearLog()
		{
			ScrambleServerManager.Instance.Log.Clear();
			OnEnable();
		}
	}
}
