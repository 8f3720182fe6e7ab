/*
 * Keeps the waiting-room player list in line with the active network room, with one entry per
 * connected player ID. Enabling it rebuilds the list from scratch and subscribes to room updates,
 * and disabling it unsubscribes. Each update adds entries for newcomers and destroys entries for
 * IDs no longer in the room.
 */
using Torletro.RoutingServer;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
	public class PlayerListModule : MonoBehaviour
	{
		[SerializeField] GameObject _playerNameEntryPrefab;

		/// <summary>
		/// Keys are player IDs, and each value is that player's row cloned from the prefab.
		/// </summary>
		Dictionary<int, GameObject> _spawnedPlayerNameEntries = new Dictionary<int, GameObject>();


		private void OnEnable()
		{
			// Clearing first drops rows left over from a previous enable before rebuilding.
			ClearList();
			UpdateWaitingRoom();
			NetServerManager.Instance.ActiveRoomUpdated += UpdateWaitingRoom;
		}

		void ClearList()
		{
			foreach (KeyValuePair<int, GameObject> playerEntry in _spawnedPlayerNameEntries)
			{
				GameObject.Destroy(playerEntry.Value.gameObject);
			}
			_spawnedPlayerNameEntries.Clear();
		}

		void UpdateWaitingRoom()
		{
			// With no active room, the existing rows stay as they are.
			if (NetServerManager.Instance.ActiveRoom != null)
			{
				NetRoom room = NetServerManager.Instance.ActiveRoom;
				Dictionary<int, GameObject>.KeyCollection listedIDs = _spawnedPlayerNameEntries.Keys;
				List<NetPlayer> roomPlayers = room._connectedPlayers;

				List<int> currentRoomPlayerIDs = new List<int>();

				foreach (NetPlayer roomPlayer in roomPlayers)
				{
					currentRoomPlayerIDs.Add(roomPlayer._id);
					if (!_spawnedPlayerNameEntries.ContainsKey(roomPlayer._id))
					{
						// The prefab works as a template under the list's parent, so clones appear
						// beside it in the same layout.
						GameObject subHUDTextGO = GameObject.Instantiate(_playerNameEntryPrefab.gameObject, _playerNameEntryPrefab.transform.parent, worldPositionStays: false);
						subHUDTextGO.SetActive(true);
						PlayerListEntry subHUDText = subHUDTextGO.GetComponent<PlayerListEntry>();
						if (subHUDText != null)
						{
							subHUDText.SetPlayerManagerID(roomPlayer._id);
						}
						else
						{
							// Falls back to a plain text row showing the display name when the
							// prefab has no PlayerListEntry.
							subHUDTextGO.GetComponent<TMPro.TextMeshProUGUI>().text = roomPlayer.DisplayName;
						}
						_spawnedPlayerNameEntries.Add(roomPlayer._id, subHUDTextGO);
					}
				}

				// Removals are collected first because the dictionary cannot change while its keys
				// are being enumerated.
				List<int> playerEntriesToRemove = new List<int>();
				// remove one that all of the other players have left
				foreach (int playerID in listedIDs)
				{
					if (!currentRoomPlayerIDs.Contains(playerID))
					{
						playerEntriesToRemove.Add(playerID);
					}
				}
				foreach (int playerID in playerEntriesToRemove)
				{
					GameObject.Destroy(_spawnedPlayerNameEntries[playerID]);
					_spawnedPlayerNameEntries.Remove(playerID);
				}
			}
		}

		/// <summary>
		/// Pairs with the subscription in OnEnable so a disabled list gets no room updates.
		/// </summary>
		private void OnDisable()
		{
			NetServerManager.Instance.ActiveRoomUpdated -= UpdateWaitingRoom;
		}
	}
}
