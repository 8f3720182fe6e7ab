using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyreNor
{
	/// <summary>
	/// Loads setup screens from additive scenes and switches between them, so that exactly one
	/// screen is active at a time.
	/// </summary>
	public class SetUpScreensManager : MonoBehaviour
	{
		[SerializeField] private List<string> _supportSceneStack = new List<string>();
		private Dictionary<ScrambleMenuType, ScrambleMenuBase> _setUpScreenDictionary = new Dictionary<ScrambleMenuType, ScrambleMenuBase>();

		[Serializable] private struct MenuTypeToSceneNamePair
		{
			public ScrambleMenuType _menuType;
			public string _sceneName;
		}
		[SerializeField] private List<MenuTypeToSceneNamePair> _menuSceneIndex = new List<MenuTypeToSceneNamePair>();

		private ScrambleMenuBase _activeSetUpScreen;
		public ScrambleMenuBase ActiveMenu => _activeSetUpScreen;

		private ScrambleMenuType _lastMenuType = default;
		/// <summary>
		/// The lobby room is reported as the server browser, so returning to the last menu goes
		/// back to the browser rather than the room.
		/// </summary>
		public ScrambleMenuType LastMenu {  get { return _lastMenuType == ScrambleMenuType.MultiplayerLobbyRoom ? ScrambleMenuType.MultiplayerServerBrowser : _lastMenuType; } }

		public void LoadSetUpScreenByType(ScrambleMenuType menuTypeToLoad)
		{
			// Check for dictionary entry and load a new screen if it's not there
			if (!_setUpScreenDictionary.ContainsKey(menuTypeToLoad))
			{
				// Load scene associated with menu type before trying to re-push set up screen
				Debug.Log("SetUpScreensManager :: Load set up screen by type: " + menuTypeToLoad.ToString());

				// Load supporting scenes
				LoadSupportingScenes();
				// The loaded scene is expected to call RegisterSetUpScreen while it starts up. The
				// recursive call then finds the dictionary entry and activates the screen. If the
				// scene never registers, the next call loads the scene again.
				LoadSceneAsync(menuTypeToLoad, (success) =>
				{
					if (success)
					{
						LoadSetUpScreenByType(menuTypeToLoad);
					}
				});
			}
			// If we found the dictionary entry but we aren't currently on that menu, activate it and take charge!
			else if (_activeSetUpScreen == null || _activeSetUpScreen.MenuType != menuTypeToLoad)
			{
				Debug.Log("SetUpScreensManager :: Reinitialize set up screen: " + menuTypeToLoad.ToString());
				ScrambleMenuBase menuToReload = _setUpScreenDictionary[menuTypeToLoad];
				InitializeSetUpScreen(menuToReload);
			}   
			else
			{
				Debug.Log("SetUpScreensManager :: " + menuTypeToLoad.ToString() + " is already the active screen");
			}
		}

		private void LoadSceneAsync(ScrambleMenuType menuTypeToLoad, Action<bool> OnLoadComplete = null )
		{
			foreach (MenuTypeToSceneNamePair entry in _menuSceneIndex)
			{
				if (menuTypeToLoad == entry._menuType)
				{
					// Only the first index entry for a menu type is used.
					StartCoroutine(AsyncSceneLoader(entry._sceneName, OnLoadComplete));
					return;
				}
			}

			Debug.LogError("SetUpScreensManager :: Couldn't find menu type: " + menuTypeToLoad.ToString() + " in menu scene index");
			if (OnLoadComplete != null)
			{
				// Callers still get a result when no scene is mapped to the type, so nothing waits
				// forever.
				OnLoadComplete(false);
			}
		}

		private IEnumerator AsyncSceneLoader(string sceneName, Action<bool> OnLoadComplete = null)
		{
			AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

			while (!asyncLoad.isDone)
			{
				yield return null;
			}

			if (OnLoadComplete != null)
			{
				// This always reports success once the operation is done; load failures are not
				// detected here.
				OnLoadComplete(true);
			}
		}

		// Core menu functionality - deactivates the current menu, then activates the given one and makes it the active menu
		private void InitializeSetUpScreen(ScrambleMenuBase menuToLoad)
		{
			Debug.Log("SetUpScreensManager :: Load set up screen: " + menuToLoad.MenuType.ToString() + " (" + menuToLoad.name + ")");

			// Put in dictionary for re-usability
			if (!_setUpScreenDictionary.ContainsKey(menuToLoad.MenuType))
			{
				_setUpScreenDictionary.Add(menuToLoad.MenuType, menuToLoad);
			}

			// Close out active menu
			if (_activeSetUpScreen != null)
			{
				// The old screen is deactivated before the new one activates, so two screens are
				// never active together.
				_activeSetUpScreen.Deactivate(null);
			}

			// Initialize/reset menu
			menuToLoad.Activate(() =>
			{
				// Focus is restored only for keyboard or gamepad users, so the mouse does not
				// leave a highlighted button.
				if (UIFocusManager.IsNotUsingMouse())
				{
					UIFocusManager.SetSelectedUIObject(menuToLoad.GetCurrentSelectedUIGameObject());
				}
			});
			_activeSetUpScreen = menuToLoad;

			_lastMenuType = _activeSetUpScreen.MenuType;
		}

		// Self-registering callback function for scenes starting up - to allow direct scene loading without the load menu button or load process
		public void RegisterSetUpScreen(ScrambleMenuBase menuToRegister)
		{
			ScrambleMenuType menuType = menuToRegister.MenuType;
			if (_setUpScreenDictionary.ContainsKey(menuType))
			{
				ScrambleMenuBase otherMenu = _setUpScreenDictionary[menuType];
				Debug.LogError(menuToRegister.name + " cannot register as " + menuType.ToString() + " because it shares types with " + otherMenu.name);
				return;
			}
			// The first registration for a type wins, and later duplicates are rejected with an
			// error.
			_setUpScreenDictionary.Add(menuType, menuToRegister);
		}

		#region Unloading & Loading Memory
		public void LoadSupportingScenes()
		{
			foreach(string sceneName in _supportSceneStack)
			{
				if (!SceneManager.GetSceneByName(sceneName).isLoaded)
				{
					// This is a synchronous load, so the support scenes exist before the
					// asynchronous menu scene finishes loading.
					SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
				}
			}
		}

		public void UnloadSetUpScreens()
		{
			// The loop runs backwards because unloading can change scene indices.
			for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				// Unload support scenes
				if (_supportSceneStack.Contains(scene.name))
				{
					SceneManager.UnloadSceneAsync(scene);
					continue;
				}
				// Unload specific menu types
				else if (_menuSceneIndex.Where(entry => entry._sceneName == scene.name).Count() > 0)
				{
					SceneManager.UnloadSceneAsync(scene);
				}
			}
			_activeSetUpScreen = null;
			// Clearing the dictionary forces later requests to reload their scenes, because the
			// screen objects go away with the unloaded scenes.
			_setUpScreenDictionary.Clear();
		}
		#endregion
	}
}
