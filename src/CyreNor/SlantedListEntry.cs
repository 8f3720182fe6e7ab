/*
 * Keeps a piece of content on the line between two reference transforms, at this object's height,
 * giving list entries a slanted edge. The adjustment runs on Start, on every LateUpdate and, when
 * fading is on, on OnEnable. With fading on, the entry stays transparent for the first two
 * LateUpdates after being enabled and then fades in over 0.1 seconds with DOTween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
	public class SlantedListEntry : MonoBehaviour
	{
		[SerializeField] private RectTransform _offsetThisContent;

		[SerializeField] public RectTransform _topReference;
		[SerializeField] public RectTransform _bottomReference;

		[SerializeField] private Canvas _parentCanvas;

		public float _addedOffset = 0;

		[SerializeField] private bool _autoFadeInEntries = false;
		private CanvasGroup _canvasGroup;
		
		/// <summary>
		/// The number of LateUpdates that pass before the fade starts, so the position is adjusted
		/// while the entry is still invisible.
		/// </summary>
		private const int TRANSPARENT_FRAMES = 2;
		private int _transparentFrames = TRANSPARENT_FRAMES;

		void Awake()
		{
			if (_parentCanvas == null)
			{
				_parentCanvas = GetComponentInParent<Canvas>();
			}

			if (_autoFadeInEntries == true)
			{
				// Reuses an existing CanvasGroup or adds one, so the alpha can be driven.
				_canvasGroup = gameObject.GetComponent<CanvasGroup>();
				if (_canvasGroup == null)
				{
					_canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
				_canvasGroup.alpha = 0;
			}
		}

		void OnEnable()
		{
			if (_autoFadeInEntries == true)
			{
				_canvasGroup.alpha = 0;
				_transparentFrames = TRANSPARENT_FRAMES;

				PerformAdjustment();
			}
		}

		void Start()
		{
			PerformAdjustment();
		}
		
		void LateUpdate()
		{
			PerformAdjustment();

			if (_autoFadeInEntries == true)
			{
				if (_transparentFrames > 0)
				{
					_transparentFrames--;
					if (_transparentFrames <= 0)
					{
						_canvasGroup.DOFade(1, 0.1f);
					}
				}
			}
		}

		private void PerformAdjustment()
		{
			// All points are converted into the canvas's local space, so canvas scale does not
			// affect the interpolation.
			Vector3 localTopPosition = _parentCanvas.transform.transform.InverseTransformPoint(_topReference.transform.position);
			Vector3 localBottomPosition = _parentCanvas.transform.transform.InverseTransformPoint(_bottomReference.transform.position);
			Vector3 localThisPosition = _parentCanvas.transform.transform.InverseTransformPoint(transform.position);
			
			var totalOffset = (localTopPosition.y - localBottomPosition.y);
			// The weight is this object's height between the references. For example, bottom
			// (0,0), top (100,200) and this object at y 50 give 0.25, which places the content at
			// x 25, y 50 before the added x offset.
			var weight = (localThisPosition.y - localBottomPosition.y) / totalOffset;
			Vector3 localPositionValue = localBottomPosition + (localTopPosition - localBottomPosition) * weight;

			localPositionValue.x += _addedOffset;
			
			Vector3 globalPositionValue = _parentCanvas.transform.transform.TransformPoint(localPositionValue);
			_offsetThisContent.transform.position = globalPositionValue;
		}
	}
}
