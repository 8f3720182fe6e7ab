/*
 * Holds one pilot trait definition and shows its icon; the image is exposed so the manager can
 * show, hide and recolour it. Call Initialise before reading TraitDefinition.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CyreNor;

namespace CyreNor
{
	public class TraitTriggerDisplay : MonoBehaviour
	{
		[SerializeField] private Image _traitImage;
		public TextMeshProUGUI _traitName;

		private PilotTraitDefinition _traitDefinition;


		public Image MyImage { get { return _traitImage; } }
		public PilotTraitDefinition TraitDefinition { get { return _traitDefinition; } }

		public void Initialise(PilotTraitDefinition traitDef)
		{
			_traitDefinition = traitDef;
			_traitImage.sprite = traitDef.Icon;
		}
	}
}
