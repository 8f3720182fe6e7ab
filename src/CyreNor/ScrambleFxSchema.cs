/*
 * An editor-creatable asset for one particle effect type: its prefab, the velocity damping ratio
 * per frame, a lifetime that FxMaster converts to physics frames, and how many instances FxMaster
 * prespawns.
 */
using System;
using UnityEngine;

namespace CyreNor
{
	[CreateAssetMenu(fileName = "NewFxSchema", menuName = "Scramble/Fx Schema")]
	public class ScrambleFxSchema : ScriptableObject, IPoolObjSchemaConstraints
	{
		public GameObject Prefab;

		[Range(0f, 1f)]
		public float VelocityRatio = 0.7f;

		public float Lifetime;

		[Range(0, 128)]
		public int PreloadCount = 5;

		public GameObject GetVisualPrefab()
		{
			return Prefab;
		}
	}
}
