/*
 * Holds a tracked-stats record for a detail window; SetStats looks up the aircraft by the record's
 * airspace ID and shows its pilot's name.
 */
using CyreNor.Events;
using TMPro;
using UnityEngine;

namespace CyreNor
{
public class AircraftStatDetailWindow : MonoBehaviour
{

    private StatTracker.TrackedStats stats;

    [SerializeField] TextMeshProUGUI pilotNameText;


    public StatTracker.TrackedStats Stats
    {
        get
        {
            return stats;
        }
        set
        {
            this.stats = value;
        }
    }

    void SetStats(StatTracker.TrackedStats newStats)
    {
        this.pilotNameText.text = Airspace.GetPlaneByID(newStats.AircraftAirspaceID)._pilot.Name;
    }



}
}
