/*
 * Button handler that asks NetServerManager to leave the room, then invokes OnLeaveEvent so
 * listeners wired in the Inspector can react.
 */
using Torletro.RoutingServer.Integration;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Torletro.RoutingServer.Integration
{
    public class LeaveRoomButtonModule : MonoBehaviour
    {
        /// <summary>
        /// Serializable subclass so the event appears in the Inspector.
        /// </summary>
        [System.Serializable] class LeaveRoomEvent : UnityEvent { }

        [SerializeField] private LeaveRoomEvent OnLeaveEvent;

        public void LeaveRoom()
        {
            NetServerManager.Instance.LeaveRoom();

            OnLeaveEvent.Invoke();
        }
    }
}
