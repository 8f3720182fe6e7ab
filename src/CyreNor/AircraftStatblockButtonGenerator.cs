/*
 * Builds one button per aircraft of the serialized air force and gives each that aircraft's
 * airspace ID. Buttons are created the first time the object is enabled and refreshed on later
 * enables. The game-ready event destroys them and empties the list, so the next enable rebuilds
 * them for the new match.
 */
using CyreNor.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyreNor
{
/// <summary>
/// Quick and hacky way to create pilot statblock buttons
/// </summary>
public class AircraftStatblockButtonGenerator : MonoBehaviour
{
    [SerializeField] private AircraftStatblockButton buttonPrefab;

    private List<AircraftStatblockButton> generatedButtonsList;

    [SerializeField] private AirForceType airforce;

    void Start()
    {
        Events.EventAggregator.Listen(this, EventDef.GameReadyToStart, ClearButtons);
    }

    private void ClearButtons()
    {
        for (int i = 0; i < generatedButtonsList.Count; i++)
        {
            if (generatedButtonsList[i] != null)
            {
                Destroy(generatedButtonsList[i].gameObject);
            }
            else //remove nulls
            {
                // A destroyed button compares equal to null in Unity, so it is dropped and i steps
                // back so the element that shifted into slot i is not skipped.
                generatedButtonsList.RemoveAt(i);
                i--;
            }
        }

        generatedButtonsList.Clear();

    }

    private void OnEnable()
    {
        // An empty list, whether never built or cleared by the game-ready event, means buttons
        // must be created rather than refreshed.
        if (generatedButtonsList == null || generatedButtonsList.Count == 0)
        {
            CreateButtons();
        }
        else
        {
            UpdateButtonsInfo();
        }
    }

    private void CreateButtons()
    {
        var thisAFplanes = Airspace.AllPlanes().Where(aircraft => aircraft.info.airForce == airforce).ToList();

        if (generatedButtonsList == null)
        {
            generatedButtonsList = new List<AircraftStatblockButton>();
        }

        for (int i = 0; i < thisAFplanes.Count; i++)
        {
            AircraftStatblockButton newButton = Instantiate(buttonPrefab, transform);
            generatedButtonsList.Add(newButton);
            newButton.SetInformation(thisAFplanes[i].info.AirspaceID);
        }

    }

    private void UpdateButtonsInfo()
    {
        var thisAFplanes = Airspace.AllPlanes().Where(aircraft => aircraft.info.airForce == airforce).ToList();
        // Buttons are matched to aircraft by position, which works only while both lists have the
        // same length; on a mismatch everything is rebuilt.
        if (thisAFplanes.Count == generatedButtonsList.Count)
        {
            for (int i = 0; i < generatedButtonsList.Count; i++)
            {
                generatedButtonsList[i].SetInformation(thisAFplanes[i].info.AirspaceID);
            }
        }
        else
        {
            ClearButtons();
            CreateButtons();
            // The list has just been rebuilt from the same plane query, so the counts now agree
            // and this call takes the per-index branch.
            UpdateButtonsInfo();
            
        }
    }
}
}
