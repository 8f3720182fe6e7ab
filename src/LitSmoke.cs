/*
 * Drives a smoke particle system and its material. On enable it can take a per-renderer material
 * instance and push the inspector smoke values into shader properties, and event listeners pause
 * or resume the particles. Update polls two keypad keys, one to toggle pause by hand and one to
 * reapply the material values. While not paused, it flickers an optional light from a moving
 * average of random values. The isPaused flag is shared by the toggle, the material's
 * _AnimateSmoke property and the flicker.
 */
using UnityEngine;
using CyreNor;
using CyreNor.Events;

public class LitSmoke : MonoBehaviour
{
	[Space]
	[Header("Smoke Settings")]
	public bool useInstanceMaterial;
	public float smokeNormalScale = 0.1f;
	public float smokeBillow = -0.75f;
	public float smokeBillow2 = -0.5f;
	public float smokeBillow3 = -0.1f;
	public Color smokeShadowColor = Color.black;
	public float smokeTranslucencyScale = 0.33f;
	public float smokeTranslucencyOffset = 0.13f;
	public float smokeLightBalance = 1.15f;
	public Light smokeOnlyLight;
	public float smokeOnlyLightIntensity;
	[Space]
	public EventDef PauseEvent;
	public EventDef PlayEvent;
	[Space]
	public GradientToTexture fireGradientSetter;
	
	[Space] public ParticleSystem smokeParticleSystem;
	private Material smokeMaterial;
	private bool isPaused;
	
	private void Start()
	{
	}

	private void SetSmokeMaterialValues()
	{
		// smokeMaterial is only assigned in OnEnable, when useInstanceMaterial is set and a
		// particle system exists. Otherwise this returns without touching any material.
		if (!smokeMaterial) return;

		smokeMaterial.SetFloat("_NormalScale", smokeNormalScale);
		smokeMaterial.SetFloat("_SmokeBillow", smokeBillow);
		smokeMaterial.SetFloat("_SmokeBillow2", smokeBillow2);
		smokeMaterial.SetFloat("_SmokeBillow3", smokeBillow3);
		smokeMaterial.SetColor("_ShadowColor", smokeShadowColor);
		smokeMaterial.SetFloat("_TranslucencyScale", smokeTranslucencyScale);
		smokeMaterial.SetFloat("_TranslucencyOffset", smokeTranslucencyOffset);
		smokeMaterial.SetFloat("_LightBalance", smokeLightBalance);
		// The material's _AnimateSmoke is set to 1 while playing. It reads the current pause state,
		// which is why TogglePause calls this again after changing isPaused.
		smokeMaterial.SetFloat("_AnimateSmoke", isPaused ? 0f : 1f);
	}

	private void Awake()
	{
		// GameReadyToStart and PauseEvent both pause the particles. None of these three handlers
		// changes isPaused, so the light flicker and _AnimateSmoke keep their current state.
		EventAggregator.Listen(this, EventDef.GameReadyToStart, () =>
		{
			smokeParticleSystem.Pause();
		});
		
		EventAggregator.Listen(this, PauseEvent, () =>
		{
			smokeParticleSystem.Pause();
		});
		
		EventAggregator.Listen(this, PlayEvent, () =>
		{
			smokeParticleSystem.Play();
		});
	}

	/// <summary>
	/// Holds the last 20 random samples; its length sets how strongly the flicker is smoothed.
	/// </summary>
	[Space]
	private float[] smoothing = new float[20];

	private void OnEnable()
	{
		if (smokeParticleSystem)
		{
			var particleRenderer = smokeParticleSystem.gameObject.GetComponent<ParticleSystemRenderer>();
			
			if (useInstanceMaterial)
			{
				// In Unity, reading renderer.material gives this renderer its own material
				// instance, so the values set below affect only this smoke and not the shared
				// asset.
				smokeMaterial = particleRenderer.material;
				SetSmokeMaterialValues();
			}

		}

		if (smokeOnlyLight)
		{
			// Resetting the window to zeros makes the light start dim after each enable and ramp
			// up as random samples fill the 20 slots.
			for (int i = 0; i < smoothing.Length; i++)
			{
				smoothing[i] = 0;
			}
		}

		if (fireGradientSetter)
		{
			fireGradientSetter.GenNewTex = true;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Keypad9 pushes the current inspector values into the material again, so values edited at
		// runtime take effect.
		if (Input.GetKeyDown(KeyCode.Keypad8)) TogglePause();
		if (Input.GetKeyDown(KeyCode.Keypad9)) SetSmokeMaterialValues();
		if (smokeOnlyLight && isPaused == false) FlickerLight();
	}

	/// <summary>
	/// Exactly one of the two branches runs, because both test isPaused before the flip at the end.
	/// </summary>
	private void TogglePause()
	{
		if (isPaused)
		{
			smokeParticleSystem.Play();
			SetSmokeMaterialValues();
		}

		if (isPaused == false)
		{
			smokeParticleSystem.Pause();
			SetSmokeMaterialValues();
		}

		isPaused = !isPaused;
		SetSmokeMaterialValues();
	}

	private void FlickerLight()
	{
		if (smokeOnlyLight.isActiveAndEnabled == false) return;
		
		float newValue = 0;
		// Shifts the window left by one slot while summing the 19 shifted values, then stores a
		// new random value in the last slot. For example, with every slot and the new value at
		// 0.5, the sum is 10 and the mean is 0.5, giving half of smokeOnlyLightIntensity.
		for (int i = 1; i < smoothing.Length; i++)
		{
			smoothing[i - 1] = smoothing[i];
			newValue += smoothing[i - 1];

		}

		smoothing[smoothing.Length - 1] = Random.value;
		newValue += smoothing[smoothing.Length - 1];
		// Random.value lies in 0 to 1, so the intensity stays between 0 and
		// smokeOnlyLightIntensity.
		smokeOnlyLight.intensity = (newValue / smoothing.Length) * smokeOnlyLightIntensity;
	}
}
