using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using CyreNor.Aircraft;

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
