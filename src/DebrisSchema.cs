using UnityEngine;
using CyreNor;

/// <summary>
/// Stores data needed to render a piece of debris and simulate its physics
/// </summary>
[CreateAssetMenu(fileName = "NewDebrisSchema", menuName = "Scramble/Debris Schema")]
public class DebrisSchema : ScriptableObject, IPoolObjSchemaConstraints {

	public float Lifetime;
	public GameObject VisualPrefab;

	public DebrisAeroDefinition AeroDefinition;

	public float VelocityRetentionRatio = 0.9f;

	/// <summary>
	/// Used as a squared distance in the collision test, so 1 means 1 unit, while 2 would mean
	/// about 1.41 units.
	/// </summary>
	public float distanceToDamage = 1f;
	
	public GameObject GetVisualPrefab()
	{
		return VisualPrefab;
	}
}
