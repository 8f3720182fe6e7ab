/*
 * Spawns one instance of each listed schema's prefab, spaced along the x axis, and gives each a
 * forward velocity derived from AirspeedRatio. Every FixedUpdate it integrates their debris
 * physics but puts the position back, so each piece stays in place while its rotation and velocity
 * evolve.
 */
using System.Collections.Generic;
using UnityEngine;
using CyreNor;

public class DebrisTester : MonoBehaviour
{
	public List<DebrisSchema> SchemasToTest;
	
	[Range(0f,2f)]
	public float AirspeedRatio = 1f;

	public float DebrisSpawnXOffsets = 5f;

	protected List<LiveDebris> DebrisInstances;
	
	public bool ForceAirspeedEveryFrame = false;

	protected float NextDebrisXPos;
	protected int NextDebrisID;
	
    // Start is called before the first frame update
    void Start()
    {
	    DebrisInstances = new List<LiveDebris>();
	    
	    foreach (var schema in SchemasToTest)
	    {
		    // With the default offset of 5, pieces spawn at x = 0, 5, 10 and so on.
		    var spawnPos = Vector3.right * NextDebrisXPos;
		    var spawnRot = Quaternion.identity;
		    
		    var newDebrisObj = Instantiate(schema.VisualPrefab, spawnPos, spawnRot);
		    var debrisComponent = newDebrisObj.AddComponent<LiveDebris>();

		    // Applied to the spawned debris below.
		    DebrisState initialSimState = new DebrisState()
		    {
			    IsActive = true,
			    
			    Position = spawnPos,
			    Rotation = spawnRot,
			    
			    Velocity = Vector3.forward * FlightModel.RatioToAirspeed(AirspeedRatio),
			    AngularVelocity = Vector3.zero
		    };

		    debrisComponent.SetSimState(initialSimState);
		    DebrisInstances.Add(debrisComponent);

		    NextDebrisID++;
		    NextDebrisXPos += DebrisSpawnXOffsets;
	    }
    }

    // Update is called once per frame
    void Update()
    {
	    
    }

    private void FixedUpdate()
    {
	    foreach (var debris in DebrisInstances)
	    {
		    var state = debris.SimulationState;
			
		    if (ForceAirspeedEveryFrame)
		    {
			    // When enabled, this resets the velocity to the chosen airspeed before every step,
			    // so the pieces never slow down.
			    state.Velocity = Vector3.forward * FlightModel.RatioToAirspeed(AirspeedRatio);
		    }

		    var newState = FlightModel.IntegrateDebris(state, debris.AeroDef, Time.fixedDeltaTime);
		    // Position is restored after integration, so only rotation, velocity and angular
		    // velocity advance.
		    newState.Position = state.Position;
		    debris.SetSimState(newState);
	    }
    }
}
