/*
 * Holds a serializable snapshot of one aircraft's tactical conditions, such as speed band,
 * incoming fire, targeting range, nearby wingmen, friendlies, enemies and bombers, kill and damage
 * outcomes and health. StringOfActiveStates turns the snapshot into readable text.
 */
using System;
using UnityEngine;

namespace CyreNor
{
    [Serializable]
    public struct BuffConstraintsState
    {
        public bool HighSpeed;
        public bool LowSpeed;
        public bool UnderFire;
        public bool CloseRangeTargeting;
        public bool LongRangeTargeting;
        public bool NearWingman;
        public bool DeadWingman;
        public int NearWingmanCount;
        public int NearFriendlyCount;
        public int NearEnemyCount;

        /// <summary>
        /// Derived at read time rather than stored, so it always matches the two counts: 3 enemies
        /// against 2 friendlies gives true, and equal counts such as 2 and 2 give false.
        /// </summary>
        public bool Outnumbered => NearEnemyCount > NearFriendlyCount;
        public bool AllFriendliesDead;
        public bool AllSectionDead;
        public bool WingmanSharingTarget;
        public int HealthValue;
        public bool NearFriendlyBombers;
        public bool NearEnemyBombers;
        public bool SameTargetAsLastTurn;
        public bool KilledEnemy;
        public bool HasDealtDamageToTarget;
        public bool CriticalComponentDestroyed;

        public float DamageDealt;
        public bool ValidFiringSolution;

        /// <summary>
        /// Builds one newline-terminated line per entry in a fixed order that differs from field
        /// order. Flags appear only when true, but the three counts, DamageDealt and HealthValue
        /// are always printed. An all-default state therefore still yields five lines, such as
        /// "Near Enemy Count: 0".
        /// </summary>
        public string StringOfActiveStates()
        {
            // Each += creates a new string. The cost is one allocation per appended line.
            var s = "";
            if (NearWingman)
            {
                s += "Near Wingman\n";
            }
            if (DeadWingman)
            {
                s += "Dead Wingman\n";
            }
            if (UnderFire)
            {
                s += "Under Fire\n";
            }
            if (LowSpeed)
            {
                s += "Low Speed\n";
            }
            if (HighSpeed)
            {
                s += "High Speed\n";
            }
            if (CloseRangeTargeting)
            {
                s += "Close Range Targeting\n";
            }
            if (LongRangeTargeting)
            {
                s += "Long Range Targeting\n";
            }
            // These lines are unconditional, so zero counts and zero damage are shown rather than
            // omitted.
            s += $"Near Wingman Count: {NearWingmanCount}\n";
            s += $"Near Friendly Count: {NearFriendlyCount}\n";
            s += $"Near Enemy Count: {NearEnemyCount}\n";
            s += $"Damage Dealt: {DamageDealt}\n";
            // Re-evaluates the derived property from the current counts.
            if (Outnumbered)
            {
                s += "Outnumbered\n";
            }
            if (AllFriendliesDead)
            {
                s += "All Friendlies Dead\n";
            }
            if (AllSectionDead)
            {
                s += "All Section Dead\n";
            }
            if (WingmanSharingTarget)
            {
                s += "Wingman Sharing Target\n";
            }
            if (NearFriendlyBombers)
            {
                s += "Near Friendly Bombers\n";
            }
            if (NearEnemyBombers)
            {
                s += "Near Enemy Bombers\n";
            }
            if (SameTargetAsLastTurn)
            {
                s += "Same Target As Last Turn\n";
            }
            if (KilledEnemy)
            {
                s += "Killed Enemy\n";
            }
            if (HasDealtDamageToTarget)
            {
                s += "Has Dealt Damage To Target\n";
            }
            if (CriticalComponentDestroyed)
            {
                s += "Critical Component Destroyed\n";
            }
            // Health is printed last and unconditionally, even when it is zero.
            s += $"Health Value: {HealthValue}\n";
            return s;
        }
    }
}
