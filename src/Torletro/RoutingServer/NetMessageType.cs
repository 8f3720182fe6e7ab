/*
 * Gives each network message kind a fixed integer code. The numbers are written out, so reordering
 * members keeps them, but the compiler accepts duplicate values silently, so a new member needs a
 * number not yet in use.
 */
namespace Torletro.RoutingServer {
	public enum NetMessageType {
		/// <summary>
		/// None is 0, the value an unassigned field of this enum holds by default.
		/// </summary>
		None = 0,
		LobbyMessage = 1,

		/// <summary>
		/// Room codes run 2 to 12 in order; joining takes request, response and acknowledgement.
		/// </summary>
		RoomBroadcast = 2,
		RoomJoinRequest = 3,
		RoomJoinResponse = 4,
		RoomJoinAcknowledgement = 5,

		RoomPlayerConnected = 6,
		RoomChatMessage = 7,
		RoomDisconnect = 8,

		RoomStartGame = 9,
		RoomStartGameAcknowledgement = 10,

		StartGameReconnect = 11,
		StartGameReconnectAcknowledgement = 12,

		/// <summary>
		/// ChunkedMessage and RoomCancelled take 25 and 26, leaving 13 to 24 unused.
		/// </summary>
		ChunkedMessage = 25,

		RoomCancelled = 26,

		/// <summary>
		/// From 101 on, operations come as request, response, acknowledgement triples with
		/// consecutive codes; 104 to 106 are unused.
		/// </summary>
		SpawnScenario_Request = 101,
		SpawnScenario_Response = 102,
		SpawnScenario_Acknowledgement = 103,

		PlanningPhaseStarted_Request = 107,
		PlanningPhaseStarted_Response = 108,
		PlanningPhaseStarted_Acknowledgement = 109,

		LeavePlanningReadyUp_Request = 110,
		LeavePlanningReadyUp_Response = 111,
		LeavePlanningReadyUp_Acknowledgement = 112,

		PostMatchStarted_Request = 116,
		PostMatchStarted_Response = 117,
		PostMatchStarted_Acknowledgement = 118,

		SubmitControls_Request = 119,
		SubmitControls_Response = 120,
		SubmitControls_Acknowledgement = 121,

		ScenarioLoaded_Request = 122,
		ScenarioLoaded_Response = 123,
		ScenarioLoaded_Acknowledgement = 124,

		/// <summary>
		/// Listed here but numbered 146 to 148, after the scramble triples; 125 to 127 stay free.
		/// </summary>
		SimulationPhaseStarted_Request = 146,
		SimulationPhaseStarted_Response = 147,
		SimulationPhaseStarted_Acknowledgement = 148,

		ScenarioSectionUpdate_Request = 128,
		ScenarioSectionUpdate_Response = 129,
		ScenarioSectionUpdate_Acknowledgement = 130,

		RoomScrambleSquadrons_Request = 131,
		RoomScrambleSquadrons_Response = 132,
		RoomScrambleSquadrons_Acknowledgement = 133,

		RoomScrambleSquadronsPlayerReadyState_Request = 134,
		RoomScrambleSquadronsPlayerReadyState_Response = 135,
		RoomScrambleSquadronsPlayerReadyState_Acknowledgement = 136,

		RoomScrambleSquadronsStartGame_Request = 137,
		RoomScrambleSquadronsStartGame_Response = 138,
		RoomScrambleSquadronsStartGame_Acknowledgement = 139,

		RoomScrambleSquadronsMatchRules_Request = 140,
		RoomScrambleSquadronsMatchRules_Response = 141,
		RoomScrambleSquadronsMatchRules_Acknowledgement = 142,

		RoomScrambleSquadronsChangeScenario_Request = 143,
		RoomScrambleSquadronsChangeScenario_Response = 144,
		RoomScrambleSquadronsChangeScenario_Acknowledgement = 145,

		HostSelectScenario_Request = 149,
		HostSelectScenario_Response = 150,
		HostSelectScenario_Acknowledgement = 151,

		HostStartMatch_Request = 152,
		HostStartMatch_Response = 153,
		HostStartMatch_Acknowledgement = 154,

		ClientControlSection_Request = 155,
		ClientControlSection_Response = 156,
		ClientControlSection_Acknowledgement = 157,

		HostSetSectionControl_Request = 158,
		HostSetSectionControl_Response = 159,
		HostSetSectionControl_Acknowledgement = 160,

		SetBotPlaneControls_Request = 161,
		SetBotPlaneControls_Response = 162,
		SetBotPlaneControls_Acknowledgement = 163,

		/// <summary>
		/// LeaveMatch holds the highest codes, 164 to 166, so the next free triple starts at 167.
		/// </summary>
		LeaveMatch_Request = 164,
		LeaveMatch_Response = 165,
		LeaveMatch_Acknowledgement = 166,
	}
}
