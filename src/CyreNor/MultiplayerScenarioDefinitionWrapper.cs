/*
 * Holds the scenario definition shared by every player in a multiplayer session and spreads
 * changes to it. The host serializes a scenario, sends it to the other players, and then applies
 * it locally through the same JSON path the receiving side uses, which raises a static update
 * event.
 */
using Torletro.RoutingServer;
using UnityEngine;

namespace CyreNor
{
	/// <summary>
	/// Manages keeping/updating synch'd scenario definition
	/// for this instance of the application
	/// </summary>
	public class MultiplayerScenarioDefinitionWrapper : MonoBehaviour
	{
		[SerializeField] ScenarioDefinition _syncedDefinition;
		/// <summary>
		/// With nothing synced, each read generates a new random scenario, and that scenario is not
		/// stored.
		/// </summary>
		public ScenarioDefinition ScenarioDefinition => _syncedDefinition == null ? ScenarioDefinition.GenerateRandomScenario(1, 1) : _syncedDefinition;

		public static event System.Action<ScenarioDefinition> OnScenarioDefinitionUpdated;

		#region interface

		public void SetScenarioFromData(string scenarioJSON)
		{
			_syncedDefinition = JsonUtility.FromJson<ScenarioDefinition>(scenarioJSON);
			// The event is static, so listeners hear updates from any instance of this component.
			OnScenarioDefinitionUpdated?.Invoke(_syncedDefinition);
		}

		/// <summary>
		/// Does nothing unless this instance is hosting.
		/// </summary>
		public void SetScenarioForAllPlayers(ScenarioDefinition scenarioDefinition)
		{
			if (NetServerManager.IsHosting)
			{
				ScrambleServerManager.Instance.DoHandshakeMessage(NetServerManager.MessageContext.Lobby,
																  RequestResponseTriplet.GetTripletForRequest(NetMessageType.HostSelectScenario_Request),
																  NetServerManager.MessageGroup.Others,
																  scenarioDefinition);
				// The JSON round trip gives the host its own deserialized copy and fires
				// OnScenarioDefinitionUpdated, as it does for other players.
				SetScenarioFromData(JsonUtility.ToJson(scenarioDefinition));
			}
		}
	

		/// <summary>
		/// No update event is raised here.
		/// </summary>
		public void Clear()
		{
			_syncedDefinition = null;
		}

		#endregion interface
	}
}
