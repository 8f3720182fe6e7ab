/*
 * Shows one row in the match browser list. It holds the NetRoom it displays, fills its three text
 * fields from that room, and switches its background between two colours. Pressing it runs the
 * selection callback given by MultiplayerMenu before highlighting itself.
 */
using System;
using Torletro.RoutingServer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{
    public class MultiplayerMenuRoomEntry : MonoBehaviour
    {
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Color _selectedColor;
        [SerializeField] private Color _normalColor;
        
        [SerializeField] private TextMeshProUGUI _serverNameText;
        [SerializeField] private TextMeshProUGUI _hostNameText;
        [SerializeField] private TextMeshProUGUI _playerCountText;
        
        private Action _roomEntrySelectedCallback;

        public NetRoom _room;
        
        /// <summary>
        /// A null callback leaves any earlier callback in place. The text fields are filled by
        /// UpdateInfo, not here.
        /// </summary>
        public void InitializeInfo(NetRoom netRoom, Action roomSelectedCallback)
        {
            if (roomSelectedCallback != null)
            {
                _roomEntrySelectedCallback = roomSelectedCallback;
            }
            
            _room = netRoom;
        }

        public void Select()
        {
            if (_roomEntrySelectedCallback != null)
            {
                _roomEntrySelectedCallback();
            }
            
            _backgroundImage.color = _selectedColor;
        }

        public void Deselect()
        {
            _backgroundImage.color = _normalColor;
        }

        public void UpdateInfo(NetRoom netRoom)
        {
            _room = netRoom;
            UpdateInfo();
        }

        /// <summary>
        /// Example: a room with 3 connected players and a _maxPlayerCount of 8 shows "Players:
        /// 3/8". The host line shows the raw host ID.
        /// </summary>
        public void UpdateInfo()
        {
            _playerCountText.text = "Players: " + _room._connectedPlayers.Count + "/" + _room._maxPlayerCount;
            _serverNameText.text = _room._roomName;
            _hostNameText.text = "Host: " + _room._hostID;
        }
    }
}
