/*
 * Describes one room on the routing server: its settings, its connected players and a chat log.
 * AddChatMessage resolves the sender through GetNetPlayerByID, appends the message, then notifies
 * this room's listener and the static hook shared by all rooms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Torletro.RoutingServer
{
	[System.Serializable]
	public class NetRoom
	{
		private List<ChatMessage> _chatMessages = new List<ChatMessage>();
		public List<ChatMessage> ChatMessages
		{
			get { return _chatMessages; }
		}
		public Action<ChatMessage> ChatMessageAdded;
		public static Action<ChatMessage> OnChatMessageAdded;

		public struct ChatMessage
		{
			public NetPlayer sender;
			public string message;
			public DateTime timeStamp;
		}

		[SerializeField] public List<NetPlayer> _connectedPlayers = new List<NetPlayer>();
		private string _password = "";
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}
		[SerializeField] public string _appVersion;
		[SerializeField] public string _roomName;
		[SerializeField] public int _hostID;
		[SerializeField] public bool _isPasswordProtected;
		[SerializeField] public bool _isQuickMatch;
		[SerializeField] public int _maxPlayerCount;

		public void AddChatMessage( int sender, string chatMessage )
		{
			// An id not found in _connectedPlayers gives a null sender, but the message is still
			// stored and announced.
			NetPlayer senderPlayer = GetNetPlayerByID( sender );
			ChatMessage msg = new ChatMessage()
			{
				sender = senderPlayer,
				message = chatMessage,
				timeStamp = DateTime.UtcNow,
			};

			_chatMessages.Add(msg);

			// The per-room listener fires before the static one.
			if ( ChatMessageAdded != null )
			{
				ChatMessageAdded( msg );
			}
			if ( OnChatMessageAdded != null )
			{
				OnChatMessageAdded( msg );
			}
		}

		public NetPlayer GetNetPlayerByID( int id )
		{
			// Linear scan that returns the first player with a matching id, or null when none
			// matches.
			foreach ( NetPlayer player in _connectedPlayers )
			{
				if ( id == player._id )
				{
					return player;
				}
			}

			return null;
		}
	}
}
