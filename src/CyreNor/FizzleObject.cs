using UnityEngine;

namespace CyreNor
{
	/// <summary>
	/// Pairs a bullet with the emitter that plays its fizz sound, so the sound follows the bullet.
	/// </summary>
	public struct FizzleObject
	{
		#region Bullet Reference
		public LiveProjectile BulletReference;
		#endregion

		#region Audio Reference
		public FMODUnity.StudioEventEmitter FizzleEventEmitter;
		#endregion

		/// <summary>
		/// Updates position of Fizz Event Emitter based on position of BulletReference
		/// </summary>
		public void UpdatePosition()
		{
			// Once the bullet is gone the emitter stays at its last position.
			if (BulletReference != null)
			{
				FizzleEventEmitter.gameObject.transform.position = BulletReference.transform.position;
			}
		}
	}
}
