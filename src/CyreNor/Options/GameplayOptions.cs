/*
 * Serializable gameplay settings: metric units and zeroing controls at turn start.
 */
using System;
using UnityEngine;

namespace CyreNor.Options {
	[Serializable]
	internal struct GameplayOptions {
		public bool useMetric;
		public bool zeroControlsOnTurnStart;
	}
}
