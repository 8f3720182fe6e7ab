/*
 * Keeps one scene-wide instance that forwards login calls to a PBEMLoginHelper and derives a
 * stable local player number from the device identifier.
 */
using System;
using UnityEngine;

namespace Torletro.PlayerLogin
{
	public class PlayerIdentityManager : MonoBehaviour
	{
		private const bool REQUIRE_PBEM_LOGIN = false;

		private static PlayerIdentityManager _instance;
		public static PlayerIdentityManager Instance { get { return _instance; } }
		[SerializeField] private PBEMLoginHelper _loginHelper;

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
			else
			{
				// A second copy destroys its whole game object, not just this component.
				Destroy(this.gameObject);
				return;
			}
		}

		public bool HasLoggedIn
		{
			get { return true; }
		}

		public void DoLogin(string username, string password, Action OnLoginSuccess, Action OnLoginFailure)
		{
			_loginHelper.DoSerialFreeLogin(username, password, delegate ()
			{
				OnLoginSuccess?.Invoke();
			}, OnLoginFailure);
		}

		public int GetLocalPlayerID()
		{
			return GetDebugPlayerID();
		}

		private static int localDebugPlayerID = 0;
		private int GetDebugPlayerID()
		{
			// Zero means not yet computed, so a device whose hash comes out as zero recomputes it
			// on every call.
			if (localDebugPlayerID == 0)
			{
				string device_id = SystemInfo.deviceUniqueIdentifier;
				int val = 0;
				foreach (char ch in device_id)
				{
					// Multiply-by-31 string hash, masked to stay non-negative; for "ab" it gives
					// 97, then 97*31+98 = 3105.
					val = unchecked(val * 31 + (int)ch) & 0x7FFFFFFF;
				}
				localDebugPlayerID = val;
			}
			return localDebugPlayerID;
		}
	}
}
