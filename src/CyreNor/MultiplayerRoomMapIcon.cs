/*
 * Marks one scenario section on the room map. Init turns the arrow to the heading of the section's
 * first plane slot, tints it with the palette for the section's airforce and keeps the section.
 * Presses go to the stored callback; MultiplayerRoomMap passes null, so presses there do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{ 
	//represents a section displayed on a multiplayer scrambler room map
	public class MultiplayerRoomMapIcon : MonoBehaviour
	{
		[SerializeField] private Image _headingArrow;
		[SerializeField] private Button _button;

		private PaletteData _palette;
		public ScenarioSectionDefinition _section;
		private Action<MultiplayerRoomMapIcon> _onClickedCallback;

		public void Init(ScenarioSectionDefinition section, Action<MultiplayerRoomMapIcon> onClickedCallback)
		{
			//set heading
			ScenarioAirplaneSlotDefinition planeSlot = section.PlaneSlots[0];
			Vector3 orientation = planeSlot.Orientation.eulerAngles;
			// Only the yaw (Euler Y) is used because the map is a top-down X/Z view. A yaw of 90
			// degrees rotates the arrow 90 degrees about the UI Z axis.
			_headingArrow.rectTransform.localRotation = Quaternion.Euler(0,0,orientation.y);

			_palette = PaletteManagerSO.GetPaletteViaAirforce(section.Airforce);

			_headingArrow.color = _palette._menuTabColor.TabColor;

			_section = section;

			_onClickedCallback = onClickedCallback;
		}

		public void HandleThisPressed()
		{
			if (_onClickedCallback != null)
			{
				_onClickedCallback(this);
			}
		}
	}
}
