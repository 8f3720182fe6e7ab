using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// A projectile definition. Used to determine its overall spawn time, death time, id, etc. 
    /// </summary>
    [System.Serializable]
    public struct ProjectileDefinition : IPoolObjDefConstraints<ProjectileSchema>
    {
        /// <summary>
        /// Get the ID of this defintion in the rrenderer it was spawned into.
        /// </summary>
        public int ID => _ID;

        public int _ID;
        public float SpawnTime;
        public float DeathTime;

        public ProjectileSchema Schema;

        /// <summary>
        /// Set once a visual has been sent to a hit; SetupVisuals uses it to rebuild that visual
        /// when the definition is reused.
        /// </summary>
        public FakeBulletDefinition FakeBulletOptions;

        public ProjectileSpawnDetails SpawnDetails;

        public ProjectileSchema GetSchema() => Schema;

        /// <summary>
        /// Both values come from the spawn details, so a default definition reports plane ID 0 and
        /// the default air force.
        /// </summary>
        public int AircraftID => SpawnDetails.RefPlaneID;
        public AirForceType AirforceFiredMe => SpawnDetails.RefAirforce;

        public override string ToString()
        {
            return string.Format("ID: {0}\n", ID) +
                string.Format("SpawnTime: {0}\n", SpawnTime) +
                string.Format("DeathTime: {0}\n", DeathTime) +
                "Schema: " + Schema.name + "\n" +
                string.Format("AircraftID: {0}\n", AircraftID);            
        }
    }//end of class
}//end of namespace
