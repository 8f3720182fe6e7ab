/*
 * Serializable control settings: camera and control axis inversion flags plus joystick
 * sensitivity.
 */
using System;
using UnityEngine;

namespace CyreNor.Options {
	[Serializable]
	internal struct ControlOptions {
		public bool invertCameraY;
		public bool invertCameraX;
		public bool invertControlY;
		public bool invertControlX;
		public float joystickSensitivity;
	}
}
