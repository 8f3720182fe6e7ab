/*
 * Supplies the hover text for a trait: the description of the trait definition held by its trigger
 * display.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace CyreNor
{
    public class TraitTooltipComponent : TooltipComponent
    {
        [SerializeField] TraitTriggerDisplay _triggerDisplay;

        //Getters
        public override string GetTooltipText()
        {
            return _triggerDisplay.TraitDefinition.Description;
        }
    }
}
