/*
 * Maps each request message type to the response it expects and the acknowledgement that answers
 * that response, using one shared static table of triplets. Every lookup scans the table in order
 * and returns the first match, falling back to null or NetMessageType.None when nothing matches.
 * IsRequest and IsResponse do not scan themselves; they call the two mapping lookups and test the
 * result against None, so these methods share one matching rule.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Torletro.RoutingServer
{
	public class RequestResponseTriplet
	{
		/// <summary>
		/// Shared, mutable static table that every lookup reads. Adding a protocol exchange means
		/// adding one entry here. If two entries share a request or a response, only the earlier
		/// one is ever found.
		/// </summary>
		public static List<RequestResponseTriplet> _entries = new List<RequestResponseTriplet>()
		{
			new RequestResponseTriplet() { _request = NetMessageType.SpawnScenario_Request, _response = NetMessageType.SpawnScenario_Response, _acknowledgement = NetMessageType.SpawnScenario_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.PlanningPhaseStarted_Request, _response = NetMessageType.PlanningPhaseStarted_Response, _acknowledgement = NetMessageType.PlanningPhaseStarted_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.LeavePlanningReadyUp_Request, _response = NetMessageType.LeavePlanningReadyUp_Response, _acknowledgement = NetMessageType.LeavePlanningReadyUp_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.PostMatchStarted_Request, _response = NetMessageType.PostMatchStarted_Response, _acknowledgement = NetMessageType.PostMatchStarted_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.SubmitControls_Request, _response = NetMessageType.SubmitControls_Response, _acknowledgement = NetMessageType.SubmitControls_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.ScenarioLoaded_Request, _response = NetMessageType.ScenarioLoaded_Response, _acknowledgement = NetMessageType.ScenarioLoaded_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.ScenarioSectionUpdate_Request, _response = NetMessageType.ScenarioSectionUpdate_Response, _acknowledgement = NetMessageType.ScenarioSectionUpdate_Acknowledgement },

			new RequestResponseTriplet() { _request = NetMessageType.RoomScrambleSquadrons_Request, _response = NetMessageType.RoomScrambleSquadrons_Response, _acknowledgement = NetMessageType.RoomScrambleSquadrons_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.RoomScrambleSquadronsPlayerReadyState_Request, _response = NetMessageType.RoomScrambleSquadronsPlayerReadyState_Response, _acknowledgement = NetMessageType.RoomScrambleSquadronsPlayerReadyState_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.RoomScrambleSquadronsStartGame_Request, _response = NetMessageType.RoomScrambleSquadronsStartGame_Response, _acknowledgement = NetMessageType.RoomScrambleSquadronsStartGame_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.RoomScrambleSquadronsMatchRules_Request, _response = NetMessageType.RoomScrambleSquadronsMatchRules_Response, _acknowledgement = NetMessageType.RoomScrambleSquadronsMatchRules_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.RoomScrambleSquadronsChangeScenario_Request, _response = NetMessageType.RoomScrambleSquadronsChangeScenario_Response, _acknowledgement = NetMessageType.RoomScrambleSquadronsChangeScenario_Acknowledgement },

			new RequestResponseTriplet() { _request = NetMessageType.SimulationPhaseStarted_Request, _response = NetMessageType.SimulationPhaseStarted_Response, _acknowledgement = NetMessageType.SimulationPhaseStarted_Acknowledgement },

			new RequestResponseTriplet() { _request = NetMessageType.HostSelectScenario_Request, _response = NetMessageType.HostSelectScenario_Response, _acknowledgement = NetMessageType.HostSelectScenario_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.HostStartMatch_Request, _response = NetMessageType.HostStartMatch_Response, _acknowledgement = NetMessageType.HostStartMatch_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.ClientControlSection_Request, _response = NetMessageType.ClientControlSection_Response, _acknowledgement = NetMessageType.ClientControlSection_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.HostSetSectionControl_Request, _response = NetMessageType.HostSetSectionControl_Response, _acknowledgement = NetMessageType.HostSetSectionControl_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.SetBotPlaneControls_Request, _response = NetMessageType.SetBotPlaneControls_Response, _acknowledgement = NetMessageType.SetBotPlaneControls_Acknowledgement },
			new RequestResponseTriplet() { _request = NetMessageType.LeaveMatch_Request, _response = NetMessageType.LeaveMatch_Response, _acknowledgement = NetMessageType.LeaveMatch_Acknowledgement },
		};

		/// <summary>
		/// Key for GetTripletForRequest and GetRequestResponse.
		/// </summary>
		public NetMessageType _request;
		/// <summary>
		/// Key for GetResponseAcknowledgement, and also the value that GetRequestResponse returns.
		/// </summary>
		public NetMessageType _response;
		public NetMessageType _acknowledgement;

		/// <summary>
		/// Compares the three message types field by field, not by reference. Two separately built
		/// triplets with the same values are therefore equal.
		/// </summary>
		public static bool operator ==( RequestResponseTriplet a, RequestResponseTriplet b )
		{
			return ( a._request == b._request && a._response == b._response && a._acknowledgement == b._acknowledgement );
		}

		/// <summary>
		/// True when any one of the three fields differs, so it is the exact negation of ==.
		/// </summary>
		public static bool operator !=( RequestResponseTriplet a, RequestResponseTriplet b )
		{
			return ( a._request != b._request || a._response != b._response || a._acknowledgement != b._acknowledgement );
		}

		public override string ToString()
		{
			// For the first table entry this gives "(SpawnScenario_Request,
			// SpawnScenario_Response, SpawnScenario_Acknowledgement)".
			return "(" + _request.ToString() + ", " + _response.ToString() + ", " + _acknowledgement.ToString() + ")";
		}

		/// <summary>
		/// Returns the shared table instance itself. Changing its public fields changes what every
		/// later lookup sees.
		/// </summary>
		public static RequestResponseTriplet GetTripletForRequest( NetMessageType request )
		{
			foreach ( RequestResponseTriplet triplet in _entries)
			{
				if ( triplet._request == request )
				{
					return triplet;
				}
			}

			// Null means the message type is not the request field of any entry.
			return null;
		}

		/// <summary>
		/// Asks GetRequestResponse rather than scanning again. For example, SpawnScenario_Request
		/// finds SpawnScenario_Response and so returns true. A type that no entry lists as its
		/// request falls through to None and returns false.
		/// </summary>
		public static bool IsRequest( NetMessageType request )
		{
			NetMessageType response = GetRequestResponse( request );

			// An entry whose response field were None would also read as "not a request" here.
			return ( response != NetMessageType.None );
		}

		/// <summary>
		/// Scans only the request fields. Passing a response or acknowledgement type returns None
		/// unless some entry also uses that type as its request.
		/// </summary>
		public static NetMessageType GetRequestResponse( NetMessageType request )
		{
			foreach ( RequestResponseTriplet triplet in _entries )
			{
				if ( triplet._request == request )
				{
					return triplet._response;
				}
			}

			return NetMessageType.None;
		}

		/// <summary>
		/// Decides by whether an acknowledgement can be found for the type. For example,
		/// SpawnScenario_Response maps to SpawnScenario_Acknowledgement, so the result is true.
		/// </summary>
		public static bool IsResponse( NetMessageType response )
		{
			NetMessageType request = GetResponseAcknowledgement( response );

			return ( request != NetMessageType.None );
		}

		/// <summary>
		/// Same first-match scan as GetRequestResponse, but keyed on the response field and
		/// returning the acknowledgement.
		/// </summary>
		public static NetMessageType GetResponseAcknowledgement( NetMessageType response )
		{
			foreach ( RequestResponseTriplet triplet in _entries )
			{
				if ( triplet._response == response )
				{
					return triplet._acknowledgement;
				}
			}

			// None is the "not found" sentinel that IsResponse tests against.
			return NetMessageType.None;
		}
	}
}
