/*
 * Serializable audio settings, holding only a single overall volume value.
 */
using System;
using UnityEngine;

namespace CyreNor.Options {
	[Serializable]
	internal struct AudioOptions {
		public float overallVolume;
	}
}
