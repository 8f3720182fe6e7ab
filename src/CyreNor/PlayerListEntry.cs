/*
 * Shows one player row that re-reads its player by ID every frame. The name is shown for any
 * player found, while ping, seconds since last contact and match phase are filled only for remote
 * players. The ready check mark follows the server's ready flag even when no player manager is
 * found.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
	public class PlayerListEntry : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI _nameText;
		[SerializeField] TextMeshProUGUI _phaseText;
		[SerializeField] TextMeshProUGUI _pingText;
		[SerializeField] TextMeshProUGUI _lastHeardFromText;
		[SerializeField] GameObject _readyUpCheckMark;

		int _playerManagerID;


		/// <summary>
		/// Must be set before Update can find a player, since the ID is the only link to the player
		/// data.
		/// </summary>
		public void SetPlayerManagerID(int playerManagerID)
		{
			_playerManagerID = playerManagerID;
		}

		void Update()
		{
			PlayerManager playerManager = ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_playerManagerID);
			if (playerManager != null)
			{
				_nameText.text = playerManager.PlayerName;
				if (playerManager is RemotePlayerManager)
				{
					if (_pingText != null)
					{
						_pingText.text = playerManager.Owner.PingTime().ToString("###") + "ms";
					}
					if (_lastHeardFromText != null)
					{
						// For example, 12.34 seconds since the last message shows as "12.3s".
						_lastHeardFromText.text = (System.DateTime.UtcNow - playerManager.Owner.LastHeardFrom).TotalSeconds.ToString("##0.0") + "s";
					}
					if (_phaseText != null)
					{
						_phaseText.text = (playerManager as RemotePlayerManager).MatchState.ToString();
					}
				}
			}
			if (_readyUpCheckMark != null)
			{
				// Sits outside the null check above, so the ready state updates even while the
				// player lookup fails.
				_readyUpCheckMark.SetActive(ScrambleServerManager.Instance.IsPlayerReady(_playerManagerID));
			}
		}
	}
}
