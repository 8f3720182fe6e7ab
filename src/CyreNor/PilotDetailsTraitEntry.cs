/*
 * Fills one trait row from a PilotTrait: the icon, the name in the description label and the
 * description in the constraints label, with either text blanked when null.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    public class PilotDetailsTraitEntry : MonoBehaviour
    {
        [SerializeField] Image _icon;
        [SerializeField] TextMeshProUGUI _description;
        [SerializeField] TextMeshProUGUI _constraints;
        [SerializeField] TextMeshProUGUI _effects;

        public void Initialize(PilotTrait trait)
        {
            _icon.sprite = trait.Icon;

            _description.text = (trait.Name) != null ? trait.Name : string.Empty;
            _constraints.text = (trait.Description) != null ? trait.Description : string.Empty;
        }
    }
}
