/*
 * Serializable paint setup for one aircraft: camo settings, placed decals, and a wear level and
 * offset that one call rolls together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AircraftLivery
{
    public CamoData camoData;
    public float wearAndTear;
    public Vector3 offset;
    public List<DecalDefinition> aircraftDecals;


    /// <summary>
    /// Creates the list on first use, so a livery loaded without decals can still take one.
    /// </summary>
    public void AddDecal(Vector3 position, Vector3 rotation, int id)
    {
        if (aircraftDecals == null)
        {
            aircraftDecals = new List<DecalDefinition>();
        }

        DecalDefinition newDecal = new DecalDefinition
        {
            decalLocation = position, decalRotation = rotation, decalID = id
        };

        aircraftDecals.Add(newDecal);
    }

    /// <summary>
    /// Wear falls in 0 to 1 and each offset axis in -200 to 200, both ends inclusive.
    /// </summary>
    public void GenerateRandomWearValueAndOffset()
    {
        wearAndTear = UnityEngine.Random.value;
        float range = 200f;
        offset = new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range),
            UnityEngine.Random.Range(-range, range));
    }
}
