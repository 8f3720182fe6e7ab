/*
 * Enumerates AI strategies numbered 0 to 6, with Dead set apart at 99.
 */
using UnityEngine;

namespace CyreNor.AISystem {
	public enum AIStrategy {
		None = 0,
		AdvanceToTarget,
		Evade,
		Escape,
		ShootTarget,
		Escort,
		Bail,

		Dead = 99
	}
}
