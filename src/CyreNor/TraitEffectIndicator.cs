/*
 * Draws a short-lived marker above a damaged aircraft. The marker fades from full opacity to clear
 * while rising by _finalPositionOffset over _durationFrames frames, starting at the frame SetData
 * records. In review mode the animation follows the history scrubber and the aircraft's visible
 * states. During a match's simulation state it follows the live turn frame and the sim states. In
 * any other case the image is transparent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyreNor
{
	public class TraitEffectIndicator : UIBaseObject
	{
		[SerializeField] private Image _imageCmp;
		[SerializeField] private Color _imageColor;
		[SerializeField] private int _durationFrames = 50;
		[SerializeField] private float _finalPositionOffset = 40f;


		private RectTransform _rectTransform;

		private int _spawnInstanceFrame;
		private int _finalFrame;

		private Aircraft _trackedAircraft;

		
		protected override void Start()
		{
			base.Start();
			_rectTransform = GetComponent<RectTransform>();
		}

		void Update()
		{
			if (ScrambleEngineManager.ActiveGameplayManager != null)
			{
				if (ScrambleEngineManager.ActiveGameplayManager is MatchManager)
				{
					if (Airspace.GetMode() == AirspaceMode.Review)
					{
						if (HistoryScrubber.Instance.ScrubFrame >= _spawnInstanceFrame && HistoryScrubber.Instance.ScrubFrame < _finalFrame)
						{
							// Example: spawn frame 10, 50 frames and scrub frame 35 give t 0.5, so
							// alpha is 0.5 and, with the default offset, the rise is 20 units.
							float tValue = (((float)HistoryScrubber.Instance.ScrubFrame) - ((float)_spawnInstanceFrame))/_durationFrames;
							Color newColor = _imageColor;
							newColor.a = Mathf.Lerp(1f, 0f, tValue);
							_imageCmp.color = newColor;

							float offset = _finalPositionOffset * tValue;
							var desPos = _trackedAircraft._visibleStates.PhysicsStates.Position + (Vector3.up * offset);
							// Called after the colour is set, so a point behind the camera can
							// still blank the image.
							SetPosition(desPos);
						}
						else
						{
							Color newColor = Color.white;
							newColor.a = 0f;
							_imageCmp.color = newColor;
						}
					}
					else
					{
						if((ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Simulation)
						{
							int framesSinceSpawn = SimulationMaster.CurrentTurn_FrameIndex - _spawnInstanceFrame;
							if (framesSinceSpawn < _durationFrames)
							{
								float tValue = ((float)framesSinceSpawn) / _durationFrames;
								Color newColor = _imageColor;
								newColor.a = Mathf.Lerp(1f, 0f, tValue);
								_imageCmp.color = newColor;

								float offset = tValue * _finalPositionOffset;
								var desPos = _trackedAircraft._simStates.PhysicsStates.Position + (Vector3.up * offset);
								SetPosition(desPos);
							}
							else
							{
								Color newColor = Color.white;
								newColor.a = 0f;
								_imageCmp.color = newColor;
							}
						}
						else
						{
							Color newColor = Color.white;
							newColor.a = 0f;
							_imageCmp.color = newColor;
						}
					}
				}
			}
		}
		/// <summary>
		/// Must run before the first Update that animates, since it supplies the tracked aircraft
		/// and the start and end frames; the manager calls it right after instantiating.
		/// </summary>
		public void SetData(int damagedPlaneID)
		{
			_trackedAircraft = Airspace.GetPlaneByID(damagedPlaneID);
			_spawnInstanceFrame = SimulationMaster.CurrentTurn_FrameIndex;
			_finalFrame = _spawnInstanceFrame + _durationFrames;
		}
		private void SetPosition(Vector3 worldPosition)
		{
			Vector3 vpPos = ScrambleEngineManager.MainCamera.WorldToViewportPoint(worldPosition);
			if (vpPos.z < 0f)
				_imageCmp.color = Color.clear;
			var maskRect = transform.parent.GetComponent<RectTransform>();
			var maskWidth = maskRect.rect.width;
			var maskHeight = maskRect.rect.height;
			// Viewport coordinates run from 0 to 1, so in an 800 by 400 parent, viewport (0.5,
			// 0.25) maps to (400, 100).
			Vector2 canvasVector = new Vector2(maskWidth * vpPos.x, maskHeight * vpPos.y);
			_rectTransform.anchoredPosition = canvasVector;
		}
		public override void UpdateRenderers()
		{

		}
	}
}
