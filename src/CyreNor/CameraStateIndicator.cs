/*
 * HUD badge that mirrors the game camera's control mode each frame: it shows one of three mode
 * images and the mode name as text, plus a roll-fixed label only in aircraft mode while roll
 * fixing is on. Hiding goes through the base class's hide state.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
public class CameraStateIndicator : UIBaseObject
{
	[Header("References")]
	[SerializeField] private GameObject _ref_masterHideObject;
	[SerializeField] private GameObject _ref_aircraftImage;
	[SerializeField] private TextMeshProUGUI _ref_cameraModeLabel;
	[SerializeField] private GameObject _ref_rollFixedLabel;
	[SerializeField] private GameObject _ref_cinematicImage;
	[SerializeField] private GameObject _ref_tacticalImage;
	private ScrambleCam _ref_scrambleCam;

	protected override void Start()
	{
		base.Start();

		// The camera is fetched from the engine manager when it is not yet set, and Update relies
		// on it being found.
		if(_ref_scrambleCam == null)
		{
			_ref_scrambleCam = ScrambleEngineManager.ScrambleCam_Game;
		}
	}

	private void Update()
	{
		ControlMode mode = _ref_scrambleCam.ControlMode;

		// A mode outside these three leaves the images as they were, but the label below still
		// updates.
		switch(mode)
		{
			case ControlMode.Aircraft:
				_ref_aircraftImage.SetActive(true);
				_ref_cinematicImage.SetActive(false);
				_ref_tacticalImage.SetActive(false);
				_ref_rollFixedLabel.SetActive(_ref_scrambleCam.RollFixedEnabled);
				break;
			case ControlMode.Cinematic:
				_ref_aircraftImage.SetActive(false);
				_ref_cinematicImage.SetActive(true);
				_ref_tacticalImage.SetActive(false);
				_ref_rollFixedLabel.SetActive(false);
				break;
			case ControlMode.Tactical:
				_ref_aircraftImage.SetActive(false);
				_ref_cinematicImage.SetActive(false);
				_ref_tacticalImage.SetActive(true);
				_ref_rollFixedLabel.SetActive(false);
				break;
		}

		_ref_cameraModeLabel.text = mode.ToString();
	}

	public override void UpdateRenderers()
	{
		bool show = !_state_Hiding;

		_ref_masterHideObject.SetActive(show);
	}

}

}
