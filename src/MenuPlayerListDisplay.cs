/*
 * Builds one MenuPlayerDisplay per connected player in the server manager's active room. It
 * rebuilds the whole list each time the room-updated event fires while this component is enabled.
 * A ready map keyed by player id outlives those rebuilds, so each player keeps their ready flag
 * across room updates. TogglePlayerReady flips one entry and pushes every flag into the existing
 * displays, and pressing G logs each entry in the map.
 */
using CyreNor;
using System.Collections.Generic;
using UnityEngine;

public class MenuPlayerListDisplay : MonoBehaviour
{
    [SerializeField]
    private MenuPlayerDisplay playerDisplayPrefab;
    private List<MenuPlayerDisplay> playerList = new List<MenuPlayerDisplay>();
    /// <summary>
    /// Entries are added as false the first time an id is seen and are never removed here, so ids
    /// of players who have left stay in the map.
    /// </summary>
    private Dictionary<int, bool> readyPlayers = new Dictionary<int, bool>();

    void OnEnable()
    {
        ScrambleServerManager.Instance.ActiveRoomUpdated += PopulateFromRoom;
        // Calling once after subscribing fills the list right away instead of waiting for the next
        // room update.
        PopulateFromRoom();
    }

    private void OnDisable()
    {
        ScrambleServerManager.Instance.ActiveRoomUpdated -= PopulateFromRoom;
    }

    void PopulateFromRoom()
    {
        // Old displays are destroyed before new ones are made, so repeated room updates don't
        // stack duplicate entries.
        ClearPlayerList();

        if (ScrambleServerManager.Instance.ActiveRoom != null)
        {
            var players = ScrambleServerManager.Instance.ActiveRoom._connectedPlayers;
            for (int i = 0; i < players.Count; i++)
            {
                MenuPlayerDisplay displayObj = Instantiate(playerDisplayPrefab, transform);

                // Only unseen ids get a false entry, so a rebuild keeps any ready state already
                // toggled for a player.
                if (!readyPlayers.ContainsKey(players[i]._id))
                {
                    readyPlayers.Add(players[i]._id, false);
                } 
                playerList.Add(displayObj);
                displayObj.Initialize(players[i], readyPlayers[players[i]._id]);
            }
        }
    }

    void ClearPlayerList()
    {
        foreach(var player in playerList)
        {
            Destroy(player.gameObject);
        }
        playerList.Clear();
    }

    public void TogglePlayerReady(int player)
    {
        // An unknown id flips nothing, but the displays are still refreshed below.
        if (readyPlayers.ContainsKey(player))
        {
            readyPlayers[player] = !readyPlayers[player];
        }

        UpdatePlayerListInfo();
    }

    void UpdatePlayerListInfo()
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            // Indexing by id relies on PopulateFromRoom having added an entry for every displayed
            // player.
            playerList[i].isReady = readyPlayers[playerList[i].player._id];
            playerList[i].UpdateInfo();
        }   
    }


    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            foreach (var keyValuePair in readyPlayers)
            {
                Debug.LogError("Player " + keyValuePair.Key + "is " + keyValuePair.Value);
            }
        }
    }
}
