/*
 * Plays a sprite-sheet flipbook on a renderer. Start swaps in a copy of the material, scales the
 * main texture down to one cell, and subscribes to playback and scrub events that set or clear
 * allowUVAnim. OnEnable starts UpdateTiling, which steps the texture offset through each cell on a
 * timer, and OnDisable stops it. After each full sheet, the billboards turn toward the main
 * camera, and the sheet repeats unless RunOnce is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyreNor.Events;

public class AnimateMuzzleFlashes : MonoBehaviour
{
	public Renderer TargetRenderer;
	public List<GameObject> Billboards;
	public int Columns = 2;
	public int Rows = 2;
	public float FramesPerSecond = 10f;
	public bool RunOnce = true;
	public bool allowUVAnim = true;

	private float x;
	private float y;

	private Material materialCopy;
        
	public float RunTimeInSeconds{
            get {
		    // One full pass over the sheet: 2 columns by 2 rows at 10 frames per second gives 0.4
		    // seconds.
		    return 1f / FramesPerSecond * (Columns * Rows);
	    }
	}

	void Start()
	{
		// Make a copy of the material so that we're not modifying
		// source material.
		materialCopy = new Material(TargetRenderer.sharedMaterial);
		TargetRenderer.sharedMaterial = materialCopy;

		Vector2 desiredScale = new Vector2(1f / Columns, 1f / Rows);
		TargetRenderer.sharedMaterial.SetTextureScale("_MainTex", desiredScale);
		
		CyreNor.Events.EventAggregator.Listen(this, CyreNor.Events.EventDef.TurnPlaybackStarted, toggleAllowUVAnimOn);
		CyreNor.Events.EventAggregator.Listen(this, CyreNor.Events.EventDef.TurnPlaybackFinished, toggleAllowUVAnimOff);
		
		CyreNor.Events.EventAggregator.Listen(this, CyreNor.Events.EventDef.ScrubStart, toggleAllowUVAnimOn);
		CyreNor.Events.EventAggregator.Listen(this, CyreNor.Events.EventDef.ScrubFinish, toggleAllowUVAnimOff);
	}

	private void toggleAllowUVAnimOn()
	{
		allowUVAnim = true;
	}
	private void toggleAllowUVAnimOff()
	{
		allowUVAnim = false;
	}
	void OnEnable()
	{
		StartCoroutine(UpdateTiling());
	}

	IEnumerator UpdateTiling()
	{
		x = 0f;
		y = 0f;
		Vector2 offset = Vector2.zero;

		do
		{
			for (int j = Rows - 1; j >= 0; j--)
			{
				y = (float)j / (float)Rows;
			
				for (int i = 0; i <= Columns - 1; i++)
				{
					x = (float)i / (float)Columns;


					// When this is false, the offset keeps its last value, so the flash holds its
					// cell while the timing still runs.
					if (allowUVAnim)
						offset.Set(x, y);

					TargetRenderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
				
					yield return new WaitForSeconds(1f/FramesPerSecond);
				}
			}

			foreach (GameObject billboard in Billboards)
			{
				billboard.transform.LookAt(Camera.main.transform.position, Camera.main.transform.rotation * Vector3.up);
			}

		} while (!RunOnce);
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}
}
