/*
 * Serializable video settings: resolution, Unity full-screen mode and vSync count.
 */
using System;
using UnityEngine;

namespace CyreNor.Options {
	[Serializable]
	internal struct VideoOptions {
		public int screenWidth;
		public int screenHeight;
		public FullScreenMode fullScreenMode;
		public int vSyncCount;
	}
}
