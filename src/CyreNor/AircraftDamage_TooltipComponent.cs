/*
 * Builds the hover text for an aircraft damage panel: the configured tooltip text plus one line
 * per damaged component of the aircraft the linked info panel shows. With no aircraft shown, it
 * returns the base text unchanged.
 */
using TMPro;
using UnityEngine;

namespace CyreNor {
    public class AircraftDamage_TooltipComponent : TooltipComponent {

        [SerializeField] AircraftInfoPanel _ref_infoPanel;

        public override string GetTooltipText() {
            string outString = _tooltipText;

            Aircraft aircraft = _ref_infoPanel.AircraftDisplayed;
            if (aircraft != null) {
                // Components and their states are paired by index, so both arrays must line up
                // entry for entry.
                var dcs = aircraft._damageableComponents;
                var dcStates = aircraft._visibleStates.DamageStates.ComponentStates;

                for (int i = 0; i < dcStates.Length; i++) {
                    var compState = dcStates[i];
                    var comp = dcs[i];
                    if (compState.Status != 0) {
                        outString = $"{outString}\n{comp._definition.PartType.ToString()} is {compState.Status.ToString()}";
                    }
                }
            }

            return outString;
        }
    }
}
