/*
 * Draws a height stick whose length and label reflect a plane group's altitude, tinted friendly or
 * enemy the same way as the plane entries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using CyreNor.Options;

namespace CyreNor
{
	public class ScenarioMapSectionEntry : MonoBehaviour
	{
		[SerializeField] private Color _baseColor = Color.white;
		[SerializeField] private Color _friendlyColor;
		[SerializeField] private Color _enemyColor;

		[SerializeField] private Image _stickGraphic;
		[SerializeField] private List<Graphic> _allGraphics;

		[SerializeField] private TextMeshProUGUI _heightText;

		private const float STICK_MIN_HEIGHT = 20;
		private const float STICK_MAX_HEIGHT = 120;

		private const float MAX_PLANE_HEIGHT = 2000;

		/// <summary>
		/// Initialize this sections visuals accordingly
		/// </summary>
		public void Initialize(float sectionHeight, bool isFriendly)
		{
			// Values are shown as given when metric is on; otherwise they are multiplied into
			// feet. For example, 1000 becomes "3281 Ft" once the "###0" format rounds to a whole
			// number.
			float heightScale = OptionsModel.UseMetric ? 1 : 3.28084f;
			string heightUnit = OptionsModel.UseMetric ? "M" : "Ft";

			_heightText.text = (heightScale * sectionHeight).ToString("###0") + " " + heightUnit;

			Vector2 newStickSize = _stickGraphic.rectTransform.sizeDelta;
			// Lerp clamps its factor, so 0 gives 20, 1000 gives 70, and anything at or above 2000
			// gives 120.
			newStickSize.y = Mathf.Lerp(STICK_MIN_HEIGHT, STICK_MAX_HEIGHT, sectionHeight / MAX_PLANE_HEIGHT);
			_stickGraphic.rectTransform.sizeDelta = newStickSize;

			// Every listed graphic gets the same tint as the plane image.
			foreach (Graphic graphic in _allGraphics)
			{
				graphic.color = _baseColor * (isFriendly ? _friendlyColor : _enemyColor);
			}
		}
	}
}
