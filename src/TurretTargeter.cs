/*
 * Aims a turret at the nearest enemy aircraft within range and in front of it, or marks the turret
 * idle when none qualifies. TrackRotation, ScrubToFrame and ClearTrackedData pass straight through
 * to the turret.
 */
using System.Collections.Generic;
using UnityEngine;

using GT2;
using CyreNor;

public class TurretTargeter : MonoBehaviour
{
    [SerializeField] private TurretAim turret;
    [SerializeField] private float maxDistance = 100f;
    private Aircraft aircraft;
    // Start is called before the first frame update
    void Start()
    {
        aircraft = GetComponentInParent<Aircraft>();
    }

    public void UpdateTurretAimPosition()
    {

        var aircraftsInAir = new List<Aircraft>();
        // Enemies belong to the other air force: Luftwaffe turrets target RAF planes, and every
        // other turret targets Luftwaffe planes.
        if (aircraft.info.airForce == AirForceType.Luftwaffe)
        {
            aircraftsInAir = Airspace.Instance()._RoyalAirForce.AllPlanes();
        }
        else
        {
            aircraftsInAir = Airspace.Instance()._Luftwaffe.AllPlanes();
        }

        int target = -1;
        float shortest = float.MaxValue;

        for (int i = 0; i < aircraftsInAir.Count; i++)
        {
            float dist = Vector3.Distance(
                aircraftsInAir[i].transform.position,
                transform.position
            );
            // A dot below 0.5 on the enemy-to-turret direction means the enemy lies within 120
            // degrees of transform.forward; an enemy straight behind gives a dot of 1 and is
            // skipped.
            float dot = Vector3.Dot(
                (transform.position - aircraftsInAir[i].transform.position).normalized,
                transform.forward
            );
            if (dist < shortest && dot < 0.5f && dist < maxDistance)
            {
                shortest = dist;
                target = i;
            }
        }

        // With no target, only IsIdle changes, and AimPosition keeps its previous value.
        if (target == -1)
        {
            turret.IsIdle = true;
        }
        else
        {
            turret.IsIdle = false;
            var aircraft = aircraftsInAir[target];
            turret.AimPosition = aircraft.transform.position;
        }
        
        turret.UpdatePosition();
    }

    public void TrackRotation()
    {
        turret.TrackFrame();
    }

    public void ScrubToFrame(int frame)
    {
        turret.ScrubToFrame(frame);
    }
    public void ClearTrackedData()
    {
        turret.ClearTrackedData();
    }
}
