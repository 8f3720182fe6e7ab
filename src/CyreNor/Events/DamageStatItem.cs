/*
 * Records one damage event between two plane IDs: amount, part hit, buff, and whether it killed.
 */
using System;
using UnityEngine;

namespace CyreNor.Events {
	[Serializable]
	public struct DamageStatItem {
		public int AttackingPlaneID;
		public int DamagedPlaneID;
		public float DamageAmount;
		public DamagePartType PartDamaged;
		public bool KilledPlane;
		public ProjectileBuff ProjectileBuff;
	}
}
