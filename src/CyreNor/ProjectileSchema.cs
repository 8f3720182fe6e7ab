using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Holds params for how a given projectile handles physics and damage. What visual prefab to spawn. Gets constrained with projectile definitions and states.
    /// </summary>
    [CreateAssetMenu(fileName = "NewProjectileSchema", menuName = "Scramble/Projectile Schema")]
    public class ProjectileSchema : ScriptableObject, IPoolObjSchemaConstraints
    {
        /// <summary>
        /// Lifetime in simulation seconds; DeathTime is SpawnTime plus this value.
        /// </summary>
        public float Lifetime;
        public float InitialAirspeedRatio;
        public float Damage;
        /// <summary>
        /// Drag in g for each unit of the airspeed coefficient; it is multiplied by
        /// FlightModel.AirspeedCoefficient each step.
        /// </summary>
        public float DragGsPerSpdRatio;

        public GameObject VisualPrefab;

        /// <summary>
        /// Returns the prefab to spawn on initialization 
        /// </summary>
        /// <returns>Prefab to spawn at runtime</returns>
        public GameObject GetVisualPrefab() => VisualPrefab;
    }
}
