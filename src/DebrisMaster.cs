/*
 * A singleton pooling system that spawns debris carrying part of a reference plane's velocity and
 * gives each piece its own materials. Each simulation frame it integrates every active debris
 * piece and tests it against each live plane other than the one it came from. Hitting a live
 * damage bit sends 50 collision damage to that plane, spawns an impact effect and kills the
 * debris. PredictDebrisStates runs the same integration ahead without changing the debris.
 */
using UnityEngine;
using CyreNor;


/// <summary>
/// Instantiates and simulates LiveDebris instances
/// </summary>
public class DebrisMaster : PoolingSimulationSystem<LiveDebris, DebrisState, DebrisDefinition, DebrisSchema, DebrisSpawnDetails>
{
	public static int LifetimeFrames = 200;

	#region Singleton

	private static DebrisMaster _instance; 

	void Awake()
	{
		// A second instance destroys its own GameObject, so the first one stays registered.
		if (_instance != null)
			Destroy(gameObject);
		else
			_instance = this;
		
		ResetStates();
	}

	public static DebrisMaster Instance
	{
		// This creates a GameObject with the component on first access if none exists, so callers
		// such as RequestDebris never need one placed in the scene.
		get
		{
			// create new instance if one doesn't already exist.
			if (_instance == null)
			{
				// need to create a new game object to attach the singleton to.
				var singletonObject = new GameObject("Debris Master");
				_instance = singletonObject.AddComponent<DebrisMaster>();
			}

			return _instance;
		}
	}

	#endregion

	#region Debris Requests

	public static LiveDebris RequestDebris(GameObject objectToInstantiate, DebrisSchema schema, Aircraft refPlane, Vector3 position, Quaternion rotation)
	{
		// For example, a plane velocity of (100, 0, 0) with the default retention ratio of 0.9
		// gives debris velocity (90, 0, 0).
		var velocity = refPlane._simStates.PhysicsStates.Velocity * schema.VelocityRetentionRatio;
		
		var initialState = new DebrisState
		{
			Position = position,
			Velocity = velocity,
			Rotation = rotation,
			AngularVelocity = Vector3.zero,
			IsActive = true
		};

		var spawnDeets = new DebrisSpawnDetails
		{
			RefPlaneID = refPlane.info.AirspaceID,
			InitialState = initialState
		};

		// The schema is a shared ScriptableObject asset, so a given prefab goes on a copy of it
		// and later requests still get the asset's own visual.
		var modifiedSchema = schema;
		if (objectToInstantiate != null)
		{
			modifiedSchema = Instantiate(schema);
			modifiedSchema.VisualPrefab = objectToInstantiate;
		}

		var createdLiveDebris = Instance.SpawnNewObject(modifiedSchema, spawnDeets);

		// This runs after spawning because it edits the renderers of the spawned object.
		CreateInstancedMaterialCopy(refPlane, createdLiveDebris.gameObject);

		return createdLiveDebris;
	}

	public override DebrisDefinition GenerateDefinition(DebrisSchema schema, DebrisSpawnDetails spawnDetails)
	{
		DebrisDefinition def = default(DebrisDefinition);
		def.Schema = schema;
		def.SpawnDetails = spawnDetails;
		
		// Each definition takes the next ID from the pool, so no two definitions share one.
		var debrisID = GetNextID();
		def._ID = debrisID;

		return def;
	}
	
    private static void CreateInstancedMaterialCopy(Aircraft refPlane, GameObject spawnedPiece)
    {
        var planeTemplateMat = refPlane.fuselageRenderer.GetComponent<Renderer>().material;
		var debrisRenderers = spawnedPiece.GetComponentsInChildren<Renderer>(true);

		for (int i = 0; i < debrisRenderers.Length; i++)
		{
			// Each renderer gets its own material clone, so the later property writes touch only
			// this piece.
			var instancedMat = debrisRenderers[i].material = Instantiate(debrisRenderers[i].material);
			if (instancedMat.HasProperty("_IsWreckage"))
			{
				// CopyPropertiesFromMaterial overwrites every property, including _IsWreckage.
				// That is why _IsWreckage is set to 1 only after the copy.
				instancedMat.CopyPropertiesFromMaterial(planeTemplateMat);
			}
			instancedMat.SetFloat("_IsWreckage", 1f);
		}
    }

	#endregion

	public override void SimulateFrame(float timestep)
	{
		var planes = Airspace.LivePlanes_CurrentSimFrame();
		
		//run physics for each debris
		for (var i = _liveObjects.Count - 1; i > -1 ; i--)
		{
			// The loop runs from the last entry down, so if an entry is removed during the loop,
			// the entries not yet visited keep their indices.
			var debris = _liveObjects[i];
			var prevSimState = debris.SimulationState;

			// A piece spawned this frame is not integrated or collided until the next frame, and
			// the branch below clears its flag.
			if (prevSimState.IsActive && !debris._spawnedThisFrame)
			{
				var newState = FlightModel.IntegrateDebris(prevSimState, debris.AeroDef, timestep);
				debris.SetSimState(newState);

				var pos = newState.Position;
				var vel = newState.Velocity;
				var rot = newState.Rotation;

				for (int planeIndex = 0; planeIndex < planes.Count; planeIndex++)
				{
					var p = planes[planeIndex];
					// Debris never collides with the plane it was spawned from.
					if (p.info.AirspaceID != debris.Definition.SpawnDetails.RefPlaneID)
					{
						var pPhys = p._simStates.PhysicsStates;
						var pDmgBody = p._damageBody;

						// The damage body's local offset is rotated by the plane's aerodynamic
						// orientation and added to its position to get the world check point.
						var bodyToCheckAgainst = pPhys.AerodynamicQuaternion * pDmgBody.transform.localPosition;
						var checkpos = pPhys.Position + bodyToCheckAgainst;
						
						var d = pos - checkpos;
						// This is a coarse sphere test on squared values. For example, a damage
						// body of size 5 admits debris within a squared distance of 25.
						if (d.sqrMagnitude < pDmgBody._size * pDmgBody._size)
						{
							//get in plane relative pos
							var pLocalPos = Quaternion.Inverse(pPhys.AerodynamicQuaternion) * d;
							
							//find the closest bit hit
							var bits = pDmgBody._DamageBits;
							var locations = pDmgBody._BitLocations_local;
							// A large sentinel, so the first qualifying bit always becomes the
							// closest.
							var minDistance = 10000000f;

							var closestBitIdx = -1;

							for (int j = 0; j < bits.Count; j++)
							{
								var bit = bits[j];
								if (bit.Alive)
								{
									var offset = pLocalPos - locations[j];
									var sqrMag = offset.sqrMagnitude;
									// A live bit qualifies if the squared offset is below either
									// the bit's threshold or the schema's distanceToDamage, and
									// the nearest qualifying bit wins.
									if (sqrMag < bit._distanceToDamage || sqrMag < debris.Schema.distanceToDamage)
									{
										if (sqrMag < minDistance)
										{
											closestBitIdx = j;
											minDistance = sqrMag;
										}
									}
								}
							}


							if (closestBitIdx > -1)
							{
								// Damage is a fixed 50 points with the attacking plane and
								// projectile IDs both set to -1.
								var damageInfo = new DamageInfo
								{
									PartType = bits[closestBitIdx].PartType,
									DamagePoints = 50,
									SimTime = SimulationMaster.CurrentSimTime,
									AttackingPlaneID = -1,
									ProjectileID = -1,
									EventType = DamageEventType.Collision,
								};
								
								pDmgBody.BitDamagedEvent(damageInfo);
								
								// spawn smol boom
								FxMaster.SpawnFxLive(PrefabLibrary.SmallImpact(), pos, vel, rot);

								debris.KillMe();
								
								Debug.Log("Debris Collision: \n" + damageInfo);
							}
						}
					}
				}
				
			}
			//clear the spawn flag once the first frame is over
			else if (prevSimState.IsActive && debris._spawnedThisFrame)
			{
				debris._spawnedThisFrame = false;
			}
		}
	}

	/// <summary>
	/// This returns the pool's live list itself, not a copy.
	/// </summary>
	public System.Collections.Generic.List<LiveDebris> AllLiveDebris { get => _liveObjects; }

	//Quickly predict debris states
	public DebrisState[] PredictDebrisStates(LiveDebris debris, int turns)
	{
		// Entry i holds the state after i + 1 physics timesteps. For example, turns = 3 yields the
		// states after one, two and three steps. The debris's own state is not changed.
		var predictedStates = new DebrisState[turns];
		
		var timeStep = FlightModel.Instance().PhysicsTimestep;
		var prevSimState = debris.SimulationState;
		for (var i = 0 ; i < turns ; i++)
		{
			var newState = FlightModel.IntegrateDebris(prevSimState, debris.AeroDef, timeStep);
			predictedStates[i] = newState;

			prevSimState = newState;
		}

		return predictedStates;
	}
}
