using UnityEngine;

namespace CyreNor
{
    [System.Serializable]
    public struct GunState
    {
        public Vector3 Position; //Created from GunDefinition position offset, but doesn't need to be on the Definition for sim purposes.
        public Quaternion Orientation; //Created from GunDefinition rotation offset.
        public Vector3 Velocity; //Got from parent in update.

        public bool PullingTrigger;
        
        public int ClipAmmo;
        public int ClipsRemaining;
        
        public float NextReloadTime;
        public float NextShotTime;
        
        /// <summary>
        /// Derived from ammo and trigger, so an empty clip stops the firing effects even while the
        /// trigger is held.
        /// </summary>
        public bool FiringBullets => ClipAmmo > 0 && PullingTrigger;
    }
}
