/*
 * Button handler that asks NetServerManager to start the game, then invokes OnStartMatchEvent so
 * listeners set up in the Inspector run afterwards.
 */
using Torletro.RoutingServer.Integration;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Torletro.RoutingServer.Integration
{
    public class StartMatchButtonModule : MonoBehaviour
    {
        /// <summary>
        /// Serializable subclass so the event can be edited in the Inspector.
        /// </summary>
        [System.Serializable] class StartMatchEvent : UnityEvent { }

        [SerializeField] private Button _startGameButton;

        [SerializeField] private StartMatchEvent OnStartMatchEvent;

        void OnEnable()
        {

        }

        //--------------------------------------------------------------------------

        public void HandleStartButton()
        {
            NetServerManager.Instance.StartGame();

            // Listeners run only after StartGame has returned.
            OnStartMatchEvent.Invoke();
        }
    }
}
