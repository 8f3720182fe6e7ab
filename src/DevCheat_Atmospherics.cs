/*
 * Developer panel whose sliders drive skybox shader properties: the light-colour slider samples a
 * gradient for the sky tint, and the sun-size slider sets the sun size directly. F4 shows or hides
 * the panel's canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevCheat_Atmospherics : MonoBehaviour
{
	public Slider TimeOfDay, LightColour, SunSize;
	public Canvas AtmosCheatsCanvas;

	public Gradient sunColGradient, horizonColGradient, cloudColGradient;

	void Start ()
	{
		if(TimeOfDay)
		{
			// Each listener ignores the value passed in and reads the slider itself, so
			// SetStartValues goes through the same handlers.
			TimeOfDay.onValueChanged.AddListener(delegate{
				RotateTheSun(TimeOfDay);
				});
		}
		if(LightColour)
		{
			LightColour.onValueChanged.AddListener(delegate{
				ChangeLightColor(LightColour);
				});
		}
		if(SunSize)
		{
			SunSize.onValueChanged.AddListener(delegate{
				ChangeSunSize(SunSize);
			});
		}
	}
	void SetStartValues()
	{
		// Defaults come from a fresh MatchSettings and are replaced by the live instance's values
		// when one exists; entries 0 to 2 must be present.
		float[] atmosSettings = new DataObject.MatchSettings().matchTimeOptions;

		if(DataObject.instance != null)
			atmosSettings = DataObject.instance.matchSettings.matchTimeOptions;

		TimeOfDay.value = atmosSettings[0];
		LightColour.value = atmosSettings[1];
		SunSize.value = atmosSettings[2];

		RotateTheSun(TimeOfDay);
		ChangeLightColor(LightColour);
		ChangeSunSize(SunSize);
	}
	void Update ()
	{
		if(BrInput.Player.GetButtonDown((int) CyreNor.InputConsts.Actions.F4))
		{
			AtmosCheatsCanvas.enabled = !AtmosCheatsCanvas.enabled;
		}
	}

	void RotateTheSun (Slider timeOfDaySlider)
	{
	}

	void ChangeLightColor (Slider lightColorSlider)
	{
		RenderSettings.skybox.SetColor("_SkyTint", horizonColGradient.Evaluate(lightColorSlider.value));
	}

	void ChangeSunSize (Slider sunSizeSlider)
	{
		RenderSettings.skybox.SetFloat("_SunSize", sunSizeSlider.value);
	}
}
