/*
 * Builds one plane slot row in the multiplayer room menu from two dropdowns: one for the airframe
 * and one for the camo. Init stores the slot definition and fills the plane dropdown, and every
 * change of plane then either clears and locks the camo dropdown or refills and unlocks it.
 * Whether the camo dropdown is unlocked is the only thing IsSlotReady checks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CyreNor
{
	public class MultiplayerRoomMenuPlaneEntry : MonoBehaviour
	{
		[SerializeField] TMP_Dropdown _selectPlaneDropdown;
		[SerializeField] TMP_Dropdown _selectCamoDropdown;

		ScenarioAirplaneSlotDefinition _planeSlot;
		AirframeType _selectedType;

		public AirframeType SelectedType => _selectedType;

		/// <summary>
		/// The camo dropdown is interactable only after PopulateCamoDropdown has run for a real
		/// plane pick, so this is true just while a plane is chosen.
		/// </summary>
		public bool IsSlotReady()
		{
			if (_selectCamoDropdown.interactable)
			{
				return true;
			}
			return false;
		}

		#region populate

		/// <summary>
		/// Must run before HandlePlaneDropdownValueChanged gets a value above zero, since that
		/// method indexes into _planeSlot.
		/// </summary>
		public void Init(ScenarioAirplaneSlotDefinition planeSlot)
		{
			_planeSlot = planeSlot;
			PopulatePlaneDropdown(planeSlot);
		}

		void PopulatePlaneDropdown(ScenarioAirplaneSlotDefinition planeSlot)
		{
			_selectPlaneDropdown.ClearOptions();

			List<AirframeType> planeTypes = planeSlot.AvailablePlaneTypes;
			List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
			// Option 0 is a placeholder, so each airframe sits one index above its position in
			// AvailablePlaneTypes.
			optionData.Add(new TMP_Dropdown.OptionData("choose a plane..."));
			foreach (AirframeType type in planeTypes)
			{
				TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData(type.ToString());
				optionData.Add(data);
			}

			_selectPlaneDropdown.AddOptions(optionData);
			_selectPlaneDropdown.RefreshShownValue();

			// Starts the row in the "no plane" state, with the camo dropdown locked.
			HandlePlaneDropdownValueChanged(0);
		}

		public void HandlePlaneDropdownValueChanged(int dropdownValue)
		{
			// 0's show the default intro state
			if (dropdownValue <= 0)
			{
				ClearCamoDropdown();
				return;
			}

			// record selected plane
			_selectedType = _planeSlot.AvailablePlaneTypes[dropdownValue - 1];

			PopulateCamoDropdown(_selectedType);
		}

		void PopulateCamoDropdown(AirframeType planeType)
		{
			_selectCamoDropdown.ClearOptions();

			List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
			// Only one camo option is offered for every plane type, so the planeType argument does
			// not change the list.
			optionData.Add(new TMP_Dropdown.OptionData("Default Camo"));
			_selectCamoDropdown.AddOptions(optionData);
			_selectCamoDropdown.RefreshShownValue();
			_selectCamoDropdown.interactable = true;
			HandleCamoDropdownValueChanged(0);
		}

		void ClearCamoDropdown()
		{
			_selectCamoDropdown.ClearOptions();

			List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
			optionData.Add(new TMP_Dropdown.OptionData("Select Plane Type"));
			_selectCamoDropdown.AddOptions(optionData);
			_selectCamoDropdown.RefreshShownValue();
			_selectCamoDropdown.interactable = false;
		}

		public void HandleCamoDropdownValueChanged(int dropdownValue)
		{
		}

		#endregion populate
	}
}
