/*
 * Shows a help prompt that matches the active controller type, and toggles a help object by a
 * double tap of ShowHelp on a joystick or by F1 otherwise. Events that may need new text only set
 * a flag, and LateUpdate rewrites the text once.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using CyreNor.Events;

public class DevCheat_ToggleHelp : MonoBehaviour
{
	public GameObject HelpGob;
	public Text HelpText;

	private bool _allowTextChange = false;

	void Start()
	{
		EventAggregator.Listen(this, EventDef.TurnPlaybackFinished, UpdateHelpText);
	}

	void OnEnable()
	{
		UpdateHelpText();
		// Setting the flag on enable makes the text match the current controller even before any
		// controller change.
		BrInput.ActiveControllerChanged += UpdateHelpText;
	}

	void OnDisable()
	{
		BrInput.ActiveControllerChanged -= UpdateHelpText;
	}

	private void UpdateHelpText()
	{
		_allowTextChange = true;
	}

	private void LateUpdate()
	{
		if (_allowTextChange)
		{
			if (BrInput._currentControllerType == ControllerType.Joystick)
			{
				HelpText.text = "Double Tap Start for Help";
			}
			else
			{
				HelpText.text = "Press F1 for Help";
			}

			_allowTextChange = false;
		}
	}

	void Update ()
	{
		if(BrInput._currentControllerType == ControllerType.Joystick)
		{
			if(BrInput.Player.GetButtonDoublePressDown((int) CyreNor.InputConsts.Actions.ShowHelp))
			{
				ToggleHelp();
			}
		}
		else
		{
			if(BrInput.Player.GetButtonDown((int) CyreNor.InputConsts.Actions.F1))
			{
				ToggleHelp();
			}
		}
	}

	public void ToggleHelp()
	{
		HelpGob.SetActive(!HelpGob.activeSelf);
	}
}
