using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Holds information needed to determine what ammount of damage a given bullet does to a given component
    /// </summary>
    public struct DamageInfo
    {
        public DamagePartType PartType;
        public float DamagePoints;
        public float SimTime;
        public int AttackingPlaneID;
        public int HurtPlaneID;
        public int ProjectileID;
        /// <summary>
        /// Sum of the DamagePercent buff values on the bullet, starting from 0, so it is an
        /// additive bonus rather than a product.
        /// </summary>
        public float BaseDamageMultiplier;
        public float CriticalDamageMultiplier;
        public Vector3 Position;

        /// <summary>
        /// Hits from the projectile system always set this to DamageEventType.Bullet and leave
        /// Position unset.
        /// </summary>
        public DamageEventType EventType;

        /// <summary>
        /// Position is left out of the text.
        /// </summary>
        public override string ToString()
        {
            return "Part Type: " + PartType.ToString() + "\n" +
                "Event Type: " + EventType.ToString() + "\n" +
                "Damage Points: " + DamagePoints.ToString() + "\n" +
                "Sim Time: " + SimTime.ToString("0.00") + "\n" +
                "Attaker ID: " + AttackingPlaneID.ToString() + "\n" +
                "Defender ID: " + HurtPlaneID.ToString() + "\n" +
                "Bullet ID: " + ProjectileID.ToString() + "\n" +
                "BaseMultiplier: " + BaseDamageMultiplier.ToString("0.0") + "\n" +
                "CritMultiplier: " + CriticalDamageMultiplier.ToString("0.0") + "\n";
        }
    }//end of class
}//end of namespace
