/*
 * Wraps a Rewired player for the rest of the game. The static constructor picks player 0 and picks
 * it again on every active-scene change, and a controller-change callback tracks whether a
 * joystick is in use. Map switching remembers the last map category so it can be re-enabled later,
 * and the cursor rule reads the joystick state. Every member that reaches through Player needs a
 * player to have been found; when _player is null, those calls throw NullReferenceException.
 */
using Rewired;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class BrInput
{
	/// <summary>
	/// -1 means controls were disabled, and then ReapplyCurrentMap does nothing.
	/// </summary>
	private static int _mostRecentMapId = 0;

    public static ControllerType _currentControllerType;
    public static ControllerType _lastControllerType;
	static bool _isMouseVisible;

	static Player _player;

	static BrInput()
	{
        // The lambda ignores both scene arguments and only refreshes the player and callback.
        SceneManager.activeSceneChanged += (s1, s2) => GetCurrentPlayer();
		GetCurrentPlayer();
	}

	static void GetCurrentPlayer()
	{
        if (ReInput.players == null || ReInput.players.allPlayerCount == 0)
        {
            Debug.LogWarning("MfInput did not find ReInput player object. Input will not work!");
            _player = null;
        }
        else
        {
            // Clearing first leaves a single callback registration, however often scenes change.
            ReInput.controllers.ClearLastActiveControllerChangedDelegates();
            ReInput.controllers.AddLastActiveControllerChangedDelegate(OnControllerChange);

            _player = ReInput.players.GetPlayer(0);
        }
    }

    public static event Action ActiveControllerChanged;
    static void OnControllerChange(Controller controller)
    {
        if (_currentControllerType != controller.type)
        {
            // A switch between two non-joystick types, such as keyboard to mouse, is ignored, so
            // the stored types change only when a joystick is entered or left.
            if (_currentControllerType == ControllerType.Joystick || controller.type == ControllerType.Joystick)
            {
                    _lastControllerType = _currentControllerType;
                    _currentControllerType = controller.type;

                // Re-applying the pointer request hides the cursor while a joystick is active and
                // shows it again on leaving, without changing the lock state.
                if (IsMouseVisible)
                {
                    ShowMousePointer(true);
                }

                ActiveControllerChanged?.Invoke();
            }
        }
    }

	public static Player Player
	{
		get { return _player; }
	}

	public static bool IsJoystickActive 
	{
		get
		{
            return (_currentControllerType == ControllerType.Joystick);
		}
	}

	public static void DisableAllControls()
	{
		_mostRecentMapId = -1;
		Player.controllers.maps.SetAllMapsEnabled(false);
	}

    public static void SetActiveControlMap(int mapId)
    {
        // All maps are switched off, then the maps in the given category are switched on.
        DisableAllControls();
        // This must come after DisableAllControls, which writes -1, or ReapplyCurrentMap would
        // find nothing to restore.
        _mostRecentMapId = mapId;
        Player.controllers.maps.SetMapsEnabled(true, mapId);
    }

    public static void ReapplyCurrentMap()
	{
		if (_mostRecentMapId != -1)
			SetActiveControlMap(_mostRecentMapId);
	}
	
	public static float MouseLookSensitivity
	{
		get
		{
			// Both sensitivity properties read and write the input behavior named "Look" on the
			// player's maps.
			return Player.controllers.maps.GetInputBehavior("Look").mouseXYAxisSensitivity;
		}

		set
		{
			Player.controllers.maps.GetInputBehavior("Look").mouseXYAxisSensitivity = value;
		}
	}

	public static float JoystickLookSensitivity
	{
		get
		{
			return Player.controllers.maps.GetInputBehavior("Look").joystickAxisSensitivity;
		}
		
		set
		{
			Player.controllers.maps.GetInputBehavior("Look").joystickAxisSensitivity = value;
		}
	}

	public static void ShowMousePointer(bool active)
	{
		_isMouseVisible = active;

		// Example: asked to show while a joystick is active, the cursor stays hidden yet is
		// unlocked, because the lock depends only on the request.
		Cursor.visible = _isMouseVisible && !IsJoystickActive;
		Cursor.lockState = _isMouseVisible ? CursorLockMode.None : CursorLockMode.Locked;
	}

	public static bool IsMouseVisible
	{
		get { return _isMouseVisible; }
    }
}
