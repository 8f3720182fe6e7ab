/*
 * Changes the airframe of the selected aircraft slot, or of every slot in a selected section.
 * GrantControl stores the selection and locks selection changes. It then picks the Luftwaffe or
 * RAF airframe list by the selection's air force, fills the dropdown with those enum names and
 * preselects the current type. HandleDropDownChanged parses the chosen option text back to an
 * AirframeType and applies it to the stored selection at once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class ChangeAirframeWidget : ScenarioEditorWidget
    {
        [SerializeField] private TMP_Dropdown _dropDown;

        [SerializeField] private List<AirframeType> _typesLW;
        [SerializeField] private List<AirframeType> _typesRAF;
        
        private MonoBehaviour _selectedObject;
        private AirframeType _originalAirframeType;

        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);

            _selectedObject = selectedObject;
            
            SelectionTargettingController.SetSelectionLock(lockSelection: true);

            AirForceType appliedAirForce = AirForceType.Unknown;
            // Defaults used when the selection is neither a slot nor a section.
            _originalAirframeType = AirframeType.Spitfire;

            if (selectedObject is ScenarioEditorAircraftSlot)
            {
                appliedAirForce = (selectedObject as ScenarioEditorAircraftSlot)._section.AirForceType;
                _originalAirframeType = (selectedObject as ScenarioEditorAircraftSlot).AirFrameType;
            }
            else if (selectedObject is ScenarioEditorSection)
            {
                appliedAirForce = (selectedObject as ScenarioEditorSection).AirForceType;
                // A section's current type is read from its first slot, so the section needs at
                // least one slot at this point.
                _originalAirframeType = (selectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots[0].AirFrameType;
            }
            
            // Any air force other than Luftwaffe, Unknown included, gets the RAF list.
            List<AirframeType> typesList = appliedAirForce == AirForceType.Luftwaffe ? _typesLW : _typesRAF;

            _dropDown.ClearOptions();
            
            List<TMP_Dropdown.OptionData> optionsData = new List<TMP_Dropdown.OptionData>();

            foreach (var type in typesList)
            {
                optionsData.Add(new TMP_Dropdown.OptionData(type.ToString()));
            }
            
            _dropDown.AddOptions(optionsData);
            // IndexOf returns -1 if the current type is not in the chosen list.
            _dropDown.SetValueWithoutNotify(typesList.IndexOf(_originalAirframeType));
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            
            SelectionTargettingController.SetSelectionLock(lockSelection: false);
        }

        public void HandleDropDownChanged(int index)
        {
            string name = _dropDown.options[index].text;
            // Parsing works because each option text was written with AirframeType.ToString in
            // GrantControl.
            var typeVal = Enum.Parse(typeof(AirframeType), name);

            SetSelectionAirframeType((AirframeType) typeVal);
        }

        private void SetSelectionAirframeType(AirframeType airframeType)
        {
            if (_selectedObject is ScenarioEditorAircraftSlot)
            {
                (_selectedObject as ScenarioEditorAircraftSlot).SetPlane(airframeType);
            }
            else if (_selectedObject is ScenarioEditorSection)
            {
                // Every slot in the section gets the same airframe.
                foreach (var slot in (_selectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots)
                {
                    slot.SetPlane(airframeType);
                }
            }
        }
        
        public void ApplyChanges()
        {
        }
        
        public void CancelChanges()
        {
        }
    }
}
