/*
 * Fills a row of stat labels for one aircraft, looked up by its airspace ID. Kills and damage
 * totals come from the shared stat tracker, and the status text comes from the aircraft's
 * simulation states. Everything is read once per call, so the row only changes when SetInformation
 * is called again.
 */
using CyreNor;
using TMPro;
using UnityEngine;

public class AircraftStatblockButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI aircraftID;
    [SerializeField] private TextMeshProUGUI player;
    [SerializeField] private TextMeshProUGUI pilot;
    [SerializeField] private TextMeshProUGUI kills;
    [SerializeField] private TextMeshProUGUI aircraftDamaged;
    [SerializeField] private TextMeshProUGUI totalDamageDealt;
    [SerializeField] private TextMeshProUGUI totalDamageReceived;
    [SerializeField] private TextMeshProUGUI componentLosses;
    [SerializeField] private TextMeshProUGUI maxSpeed;
    [SerializeField] private TextMeshProUGUI maxGs;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private TextMeshProUGUI RTBd;

    public void SetInformation(int aircraftID)
    {
        // The same ID is used both to find the aircraft and to query the tracker, so the tracker
        // totals and the airspace lookup must refer to the same aircraft.
        Aircraft aircraft = Airspace.GetPlaneByID(aircraftID);
        AircraftData data = aircraft.info;
        StatTracker tracker = ScrambleEngineManager.StatTracker;
        this.aircraftID.text = $"{data.squadronID} - {data.sectionID}";
        // The player column always shows the main player's name, whichever aircraft the row is
        // for.
        player.text = ScrambleEngineManager.PlayerModel.MainPlayer().PlayerName;
        pilot.text = aircraft._pilot.Name;
        kills.text = tracker.GetTotalKillsDoneByAircraft(aircraftID).ToString();
        totalDamageDealt.text = tracker.GetTotalDamageDoneByAircraft(aircraftID).ToString();
        totalDamageReceived.text = tracker.GetTotalDamageReceivedByAircraft(aircraftID).ToString();
        pilot.text = aircraft._pilot.Name;
        // Escape outranks ejection, and ejection outranks loss of control. An aircraft that fled
        // and was also uncontrolled reads "Fled", not "Destroyed". "In Play" is shown only when
        // none of the three checks match.
        string  statusString = "In Play";
        
        if (aircraft._simStates.DamageStates.IsEscaped)
        {
            statusString = "Fled";
        }else if(aircraft._simStates.EjectionStates.EjectionInitialized)
        {
            statusString = "Bailed";
        }else if(!aircraft._simStates.IsControlled)
        {
            statusString = "Destroyed";
        }

        status.text = statusString;
        // This label reports whether the pilot is alive, separately from the aircraft status
        // above.
        RTBd.text = aircraft._pilot.IsAlive ? "Pilot alive" : "Pilot dead";
        
    }
}
