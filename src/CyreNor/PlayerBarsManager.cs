/*
 * Keeps a fixed set of player bars in step with the match's players and phases, driven by events
 * subscribed in Awake. Players are assigned to bars in the order the player model lists them. Each
 * phase change reassigns them before switching every bar to planning or reviewing. Submission
 * events, local or remote, then mark the bar holding that player as ready.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using CyreNor.Events;

namespace CyreNor
{
    public class PlayerBarsManager : MonoBehaviour
    {
        /// <summary>
        /// IDs in the player model's order; index i here feeds bar i.
        /// </summary>
        List<int> _playerIDsList = new List<int>();

        public List<PlayerBar> _barsList;

        void Awake()
        {
            EventAggregator.Listen(this, EventDef.GameReadyToStart, GatherPlayersAsBars);

            // Observing and reviewing share the same bar state.
            EventAggregator.Listen(this, EventDef.ObserveModeStarted, SetPlayerBarsToReviewing);
            EventAggregator.Listen(this, EventDef.ReviewStarted, SetPlayerBarsToReviewing);
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, SetPlayerBarsToPlanning);
            // Local and remote submissions are routed to the same handlers, so a bar reacts
            // identically to either.
            EventAggregator.Listen(this, EventDef.RemoteControlsSubmitted, (PlayerManager t) => SetPlayerSubmittedPlanning(t));
            EventAggregator.Listen(this, EventDef.RemoteReviewSubmitted, (PlayerManager t) => SetPlayerSubmittedReview(t));
            EventAggregator.Listen(this, EventDef.LocalControlsSubmitted, (PlayerManager t) => SetPlayerSubmittedPlanning(t));
            EventAggregator.Listen(this, EventDef.LocalReviewSubmitted, (PlayerManager t) => SetPlayerSubmittedReview(t));
        }

        void GatherPlayersAsBars()
        {
            _playerIDsList = new List<int>();
            foreach(var player in ScrambleEngineManager.PlayerModel.AllPlayers)
            {
                _playerIDsList.Add(player.PlayerID);
            }


            // Bars beyond the player count, and players that are neither local nor remote, get
            // null; players beyond the bar count are not shown. With 3 bars and 2 players, bar 2
            // receives null.
            for(int i = 0; i < _barsList.Count; i++)
            {
                PlayerManager player = null;
                if(i < _playerIDsList.Count)
                {
                    player = ScrambleEngineManager.PlayerModel.GetPlayerManagerByPlayerID(_playerIDsList[i]);
                    bool isLocalPlayer = player is LocalPlayerManager;
                    bool isRemotePlayer = player is RemotePlayerManager;
                    if(isLocalPlayer == false && isRemotePlayer == false)
                    {
                        player = null;
                    }
                }
                _barsList[i].SetPlayerInfo(player);
            }
        }

        void SetPlayerBarsToReviewing()
        {
            // Re-gathering first keeps the player assignment current before the state changes.
            GatherPlayersAsBars();
            for(int i = 0; i < _barsList.Count; i++)
            {
                _barsList[i].SetToReviewing();
            }
        }

        void SetPlayerBarsToPlanning()
        {
            GatherPlayersAsBars();
            for(int i = 0; i < _barsList.Count; i++)
            {
                _barsList[i].SetToPlanning();
            }
        }

        public void SetPlayerSubmittedReview(PlayerManager playerManager)
        {
            for(int i = 0; i < _barsList.Count; i++)
            {
                PlayerBar bar = _barsList[i];
                // Matches by reference: only the first matching bar is marked, and a player with
                // no bar changes nothing.
                if(bar.GetPlayer == playerManager)
                {
                    bar.SetToReadyInReviewing();
                    return;
                }
            }
        }

        public void SetPlayerSubmittedPlanning(PlayerManager playerManager)
        {
            for(int i = 0; i < _barsList.Count; i++)
            {
                PlayerBar bar = _barsList[i];
                if(bar.GetPlayer == playerManager)
                {
                    bar.SetToReadyInPlanning();
                    return;
                }
            }
        }
    }
}
