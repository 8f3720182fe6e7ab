/*
 * Holds one remote player's id, display name, time of last contact and last measured round trip.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Torletro.RoutingServer
{
	[System.Serializable]
	public class NetPlayer
	{
		public int _id;

		protected string _displayName;
		public string DisplayName
		{
			get
			{
				// Falls back to Player_ plus the id, such as Player_7, and caches the result, so a
				// later change of _id keeps the old name.
				if ( string.IsNullOrEmpty(_displayName) )
				{
					_displayName = "Player_" + _id;
				}

				return _displayName;
			}
		}

		protected DateTime _lastHeardFrom = DateTime.UtcNow;
		public DateTime LastHeardFrom
		{
			get
			{
				return _lastHeardFrom;
			}
		}
		public void UpdateLastHeardFrom()
		{
			_lastHeardFrom = DateTime.UtcNow;
		}

		DateTime _pingStartTime;
		private double _lastSpan = 0.0;
		public double PingTime()
		{
			return _lastSpan;
		}

		public void StartPingTimeRecording()
		{
			_pingStartTime = DateTime.UtcNow;
		}
		public void EndPingTimeRecording()
		{
			// Milliseconds since the last StartPingTimeRecording; PingTime returns 0 until this
			// has run once.
			_lastSpan = ( DateTime.UtcNow - _pingStartTime ).TotalMilliseconds;
		}
	}
}
