/*
 * Drives the cinematic camera panel. Every frame it polls three input actions to cycle UI
 * visibility, cycle the camera mode or step to the next hardpoint. It then redraws the labels, the
 * sub-mode icon and the tracking icons from the game camera's state. Pointer enter and exit on the
 * graphics area are tracked through EventTrigger entries added in Start, and together with the
 * base class hide flags they decide whether the panel is shown, hidden or disabled. The camera
 * cycle runs Free, Fixed, Dolly, Hardpoint and back to Free.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using TMPro;

namespace CyreNor {

public class CinematicControls_V2 : UIBaseObject {
	#region public
	[SerializeField] GameObject _ref_MasterContainer;
	[SerializeField] Image _ref_mouseOverImage;
	[SerializeField] Image _ref_theActualMouseOverImage;

	[Header("Reference Objects")]
	[SerializeField] Image _ref_CameraImage;
	[SerializeField] TextMeshProUGUI _ref_CameraLabel;
	[SerializeField] Image _ref_UIImage;
	[SerializeField] TextMeshProUGUI _ref_UILabel;
	[SerializeField] Image _ref_SubModeImage;
	[SerializeField] TextMeshProUGUI _ref_SubModeLabel;
	[SerializeField] EventTrigger _ref_graphicsParentEventTrigger;

	[SerializeField] GameObject _ref_TrackingSelectedObject;
	[SerializeField] GameObject _ref_TrackingTargetObject;

	[Header("Prefabs")]
	[SerializeField] Sprite _prefab_HardpointSprite;
	[SerializeField] Sprite _prefab_AttitudeSprite;
	#endregion



	#region private
	/// <summary>
	/// Taken from ScrambleEngineManager in Start. Update and UpdateRenderers read it without a null
	/// check, so Start must have run first.
	/// </summary>
	private ScrambleCam _ref_gameCam;

	/// <summary>
	/// Set by the pointer enter and exit triggers and read only by the visibility decision in
	/// UpdateRenderers.
	/// </summary>
	private bool _state_mouseOverActive;
	#endregion



	#region UNITY
	protected override void Start() {
		base.Start();
		
		_ref_gameCam = ScrambleEngineManager.ScrambleCam_Game;

		// The entries are appended at runtime, so any triggers already configured on the
		// EventTrigger are kept.
		EventTrigger.Entry entry_pointerEnter = new EventTrigger.Entry();
		entry_pointerEnter.eventID = EventTriggerType.PointerEnter;
		entry_pointerEnter.callback.AddListener((eventData) => { HandlePointerEnter(); });
		_ref_graphicsParentEventTrigger.triggers.Add(entry_pointerEnter);

		EventTrigger.Entry entry_pointerExit = new EventTrigger.Entry();
		entry_pointerExit.eventID = EventTriggerType.PointerExit;
		entry_pointerExit.callback.AddListener((eventData) => { HandlePointerExit(); });
		_ref_graphicsParentEventTrigger.triggers.Add(entry_pointerExit);
	}

	void Update() {
		// The first button cycles the UI visibility, the second cycles the camera mode,
		// and the third steps to the next hardpoint while in hardpoint mode
		bool toggleUIPressed = BrInput.Player.GetButtonDown( InputConsts.Actions.ACTION_CINEMATIC_TOGGLE_UI );
		bool cycleCameraPressed = BrInput.Player.GetButtonDown( InputConsts.Actions.ACTION_CINEMATIC_CYCLE_DOWN );
		bool nextHardpointPressed = BrInput.Player.GetButtonDown( 99 );

		if (toggleUIPressed) { CycleUIVisibility(); }
		if (cycleCameraPressed) { CycleCameraMode(); }
		// The hardpoint step is ignored in every camera mode except Hardpoint.
		if ((nextHardpointPressed) && (_ref_gameCam.CurrentCamMode == CameraMode.Hardpoint)) {
			_ref_gameCam.CinematicModeUI_IncrementHardpoint();
		}

		UpdateRenderers();
	}

	public override void UpdateRenderers() {
		UIVisibilityMode vMode = UIMaster.UIVisibilityMode;
		ControlMode cMode = _ref_gameCam.ControlMode;
		CameraMode camMode = _ref_gameCam.CurrentCamMode;

		// Update the "mouse over" sprite to only show when a camera mode that works with the mouse is in use
		_ref_theActualMouseOverImage.gameObject.SetActive((camMode != CameraMode.Iso) && ((vMode==UIVisibilityMode.None) || (vMode==UIVisibilityMode.WorldOnly) || (vMode==UIVisibilityMode.FlightPathsOnly)) );

		string UILabel = "UI: " + vMode.ToString(); 
		string CamLabel = "Camera: " + camMode.ToString();

		string modeLabelString = "Mode: ";
		bool showModeIcon = false;
		switch (camMode) {
			case CameraMode.Dolly: {
				showModeIcon = true;

				// When RollFixedEnabled is true the label reads "Rolled: with Airplane"; otherwise
				// it reads "Rolled: to Horizon". Fixed repeats the same logic.
				bool rollLocked = _ref_gameCam.RollFixedEnabled;
				modeLabelString = "Rolled: to Horizon";
				if (rollLocked) {
					modeLabelString = "Rolled: with Airplane";
				}

				// Update render state
				_ref_SubModeImage.sprite = _prefab_AttitudeSprite;
				_ref_SubModeLabel.text = modeLabelString;
				break;
				}
			case CameraMode.Fixed: {
				showModeIcon = true;

				bool rollLocked = _ref_gameCam.RollFixedEnabled;
				modeLabelString = "Rolled: to Horizon";
				if (rollLocked) {
					modeLabelString = "Rolled: with Airplane";
				}

				// Update render state
				_ref_SubModeImage.sprite = _prefab_AttitudeSprite;
				_ref_SubModeLabel.text = modeLabelString;
				break;
				}
			case CameraMode.Hardpoint: {
				HardpointDefinition hpDef = _ref_gameCam.ActiveHardpointDefinition;
				modeLabelString = "Hardpoint: " + hpDef.Name;
				showModeIcon = true;

				// Update render state
				_ref_SubModeImage.sprite = _prefab_HardpointSprite;
				_ref_SubModeLabel.text = modeLabelString;
				break;
				}
			// Free, Iso and any other mode leave showModeIcon false, which hides the sub-mode
			// image. Its sprite and label keep their last values.
			default: {
				break;
				}
		}

		// Update our text labels
		_ref_UILabel.text = UILabel;
		_ref_CameraLabel.text = CamLabel;

		// Show the mode UI if we're not in free mode
		_ref_SubModeImage.gameObject.SetActive(showModeIcon);

		// Tracking icons
		bool trackingSelected = _ref_gameCam.IsTrackingSelected;
		bool trackingTarget = _ref_gameCam.IsTrackingTarget;
		_ref_TrackingSelectedObject.SetActive(trackingSelected);
		_ref_TrackingTargetObject.SetActive(trackingTarget);

		// Raycaster Controls:
		//	We only enable the control when the mouse is over the graphics
		//	and nothing (airspace mode, control mode or match state) hides the panel
		bool shouldEnableControlsNow = (_state_mouseOverActive) && !_state_HideForAirspaceMode && !_state_HideForControlMode && !_state_HideForMatchState;

		// Any hide flag disables everything. Otherwise, while hiding and not hovered, the
		// mouse-over image stays enabled but the container is hidden. In every other case the
		// panel is shown.
		if (_state_HideForAirspaceMode || _state_HideForControlMode || _state_HideForMatchState) {
			DisableMe();
		} else if (_state_Hiding && !shouldEnableControlsNow) {
			EnableMe();
			HideMe();
		} else {
			ShowMe();
		}
	}
	#endregion



	#region INTERNAL
	private void EnableMe() {
		_ref_mouseOverImage.enabled = true;
	}

	/// <summary>
	/// Disabling differs from hiding because it also turns off the mouse-over image, not just the
	/// container.
	/// </summary>
	private void DisableMe() {
		_ref_mouseOverImage.enabled = false;
		HideMe();
	}

	private void ShowMe() {
		EnableMe();
		_ref_MasterContainer.SetActive(true);
	}

	private void HideMe() {
		_ref_MasterContainer.SetActive(false);
	}


	private void HandlePointerExit() {
		_state_mouseOverActive = false;
	}

	private void HandlePointerEnter() {
		_state_mouseOverActive = true;
	}
	#endregion



	#region INTERFACE
	public void CycleUIVisibility() {
		UIMaster.IncrementVisibilityMode();
	}

	/// <summary>
	/// Each call advances exactly one step in the Free, Fixed, Dolly, Hardpoint cycle. Modes
	/// outside that cycle, such as Iso, are left unchanged.
	/// </summary>
	public void CycleCameraMode() {
		switch (_ref_gameCam.CurrentCamMode) {
			case CameraMode.Free: {
				_ref_gameCam.CinematicModeUI_SetFixedCam();
				break;
				}
			case CameraMode.Fixed: {
				_ref_gameCam.CinematicModeUI_SetDollyCam();
				break;
				}
			case CameraMode.Dolly: {
				_ref_gameCam.CinematicModeUI_SetupHardpointCam();
				break;
				}
			case CameraMode.Hardpoint: {
				_ref_gameCam.CinematicModeUI_SetFreeCam();
				break;
				}
			default: {
				break;
				}
		}
	}

	/// <summary>
	/// Free has no sub-mode. Fixed and Dolly toggle roll locking, and Hardpoint steps to the next
	/// hardpoint.
	/// </summary>
	public void CycleSubMode() {
		switch (_ref_gameCam.CurrentCamMode) {
			case CameraMode.Free: {
				break;
				}
			case CameraMode.Fixed: {
				_ref_gameCam.ToggleRollMode();
				break;
				}
			case CameraMode.Dolly: {
				_ref_gameCam.ToggleRollMode();
				break;
				}
			case CameraMode.Hardpoint: {
				_ref_gameCam.CinematicModeUI_IncrementHardpoint();
				break;
				}
			default: {
				break;
				}
		 }
	}
	#endregion
}

}
