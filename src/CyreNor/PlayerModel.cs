/*
 * Keeps the list of player managers for the running game and offers typed views of it. Local,
 * remote and bot managers are made through factory methods that return an existing entry when one
 * matches. Each frame, every bot manager is asked to check and send its AI data. Static helpers
 * work out the local side's air force from the main player's first plane, reaching the model
 * through the engine's shared PlayerModel.
 */
using System.Collections.Generic;
using System.Linq;
using Torletro.RoutingServer;
using UnityEngine;

namespace CyreNor
{
    public class PlayerModel : MonoBehaviour
    {
        List<PlayerManager> _allPlayers = new List<PlayerManager>();

        /// <summary>
        /// Used by certain things like building labels for Scramble cards. Makes it easy to find the "main pov".
        /// </summary>
        public static int LocalPlayerID => Torletro.PlayerLogin.PlayerIdentityManager.Instance != null ? Torletro.PlayerLogin.PlayerIdentityManager.Instance.GetLocalPlayerID() : 1;
        

        /// <summary>
        /// Wraps the server manager's local network player and appends it. It is called from
        /// MainPlayer when no local manager exists yet, and from ResetPlayerModel after clearing.
        /// </summary>
        LocalPlayerManager CreateLocalPlayer()
        {
            LocalPlayerManager player = new LocalPlayerManager(ScrambleServerManager.Instance.LocalPlayer());
            _allPlayers.Add(player);
            return player;
        }

        public List<PlayerManager> AllPlayers { get => _allPlayers; }

        public LocalPlayerManager MainPlayer()
        {
            // Creates the local manager on first call, so this never returns null. If several
            // local managers exist, the earliest one added wins.
            List<LocalPlayerManager> LocalPlayerList = _allPlayers.OfType<LocalPlayerManager>().ToList();
            return LocalPlayerList.Count > 0 ? LocalPlayerList[0] : CreateLocalPlayer();
        }

        public List<LocalPlayerManager> LocalPlayers
        {
            get
            {
                // Each typed view builds a new list on every read, so adding to or removing from
                // the result does not change the model.
                return
                    (from section
                     in _allPlayers
                     where section is LocalPlayerManager
                     select section as LocalPlayerManager).ToList();
            }
        }

        public List<RemotePlayerManager> RemotePlayers
        {
            get
            {
                return
                    (from section
                     in _allPlayers
                     where section is RemotePlayerManager
                     select section as RemotePlayerManager).ToList();
            }
        }

        public List<BotPlayerManager> BotPlayers
        {
            get
            {
                return
                    (from section
                     in _allPlayers
                     where section is BotPlayerManager
                     select section as BotPlayerManager).ToList();
            }
        }

        /// <summary>
        /// Creates a new Bot player in the game. Finds if there is an existing bot locally controlled.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="botName"></param>
        /// <param name="botID"></param>
        /// <returns></returns>
        public BotPlayerManager CreateBotPlayer(NetPlayer owner, string botName, int botID)
        {
            // Matching is by BotID, not by owner, so a bot can change its controlling player. The
            // existing manager keeps its sections and turn data while only its owner and name are
            // replaced.
            foreach (BotPlayerManager player in BotPlayers)
            {
                if (player.BotID == botID)
                {
                    player.Owner = owner;
                    player.BotName = botName;
                    Debug.Log("PlayerModel :: Updating existing bot player, owner: " + owner.DisplayName + "(" + owner._id + "), botID: " + botID);
                    return player;
                }
            }

            BotPlayerManager newPlayer = new BotPlayerManager(owner, botName, botID);
            _allPlayers.Add(newPlayer);

            Debug.Log("PlayerModel :: Creating bot player, owner: " + owner.DisplayName + "(" + owner._id + "), botID: " + botID);
            return newPlayer;
        }

        public RemotePlayerManager CreateRemotePlayer(NetPlayer owner)
        {
            // Owners are compared with ==, so an owner already known gets back the same manager
            // and its state.
            foreach (RemotePlayerManager player in RemotePlayers)
            {
                if (player.Owner == owner)
                {
                    return player;
                }
            }

            RemotePlayerManager newPlayer = new RemotePlayerManager(owner);
            _allPlayers.Add(newPlayer);

            return newPlayer;
        }

        public PlayerManager GetPlayerManagerByPlayerID(int id)
        {
            // Zero short-circuits the search and means no player.
            if(id == 0)
            {
                // Only seen when our our scramble plane is AI controlled
                return null;
            }

            foreach(PlayerManager player in _allPlayers)
            {
                // Bots match on BotID and every other manager on PlayerID, and the first match in
                // list order wins. For example, id 5 returns a bot with BotID 5 even if a later
                // human manager also has PlayerID 5.
                if(player is BotPlayerManager)
                {
                    if (id != ((BotPlayerManager)player).BotID)
                        continue;

                    return player;
                }
                else
                {
                    if(id == player.PlayerID)
                        return player;
                }
            }

            return null;
        }

        private void Update()
        {
            // BotPlayers returns a new list, so the loop walks a snapshot of the bots taken at the
            // start of the frame.
            foreach(BotPlayerManager bot in BotPlayers)
            {
                bot.CheckAndSendAIData();
            }
        }

        public static AirForceType GetFriendlyAirforce()
        {
            AirForceType pAF = GetPlayerAirforce();

            // Unknown, which GetPlayerAirforce returns when the main player has no planes, falls
            // back to the Royal Air Force.
            if(pAF != AirForceType.Unknown)
            {
                return pAF;
            }

            return AirForceType.RoyalAirForce;
        }

        public static AirForceType GetEnemyAirforce()
        {
            // Only a Luftwaffe player faces the RAF. RAF and Unknown both map to Luftwaffe, which
            // fits GetFriendlyAirforce's RAF default.
            if (GetPlayerAirforce() == AirForceType.Luftwaffe)
                return AirForceType.RoyalAirForce;

            return AirForceType.Luftwaffe;
        }

        public static AirForceType GetPlayerAirforce()
        {
            // determines player airforce using the first plane
            LocalPlayerManager localPlayer = ScrambleEngineManager.PlayerModel.MainPlayer();

            // MainPlayer creates a local manager if none exists, so this call can add to the
            // model. MyPlanes builds a new list each time it is called. The first plane in section
            // order decides the air force.
            if (localPlayer != null && localPlayer.MyPlanes() != null && localPlayer.MyPlanes().Count > 0)
            {
                return localPlayer.MyPlanes()[0].info.airForce;
            }

            return AirForceType.Unknown;
        }

        /// <summary>
        /// Clears out the old player model and sets new players. Used by remote players that join in late and are loading the game with initial data.
        /// </summary>
        public void ResetPlayerModel()
        {
            // Clearing drops remote and bot managers too, leaving one new local manager with no
            // sections or turn data.
            _allPlayers.Clear();
            CreateLocalPlayer();
        }
    }
}
