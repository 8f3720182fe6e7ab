/*
 * Turns the typed number into a request for that many random pilot traits when the button is
 * clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AssignRandomTraitsButton : UIBaseObject
    {
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private Button _button;
        [SerializeField] private PilotTraitSelectionWindow _traitSelection;

        protected override void Start()
        {
            base.Start();

            _button.onClick.AddListener(RandomizeTraits);
        }

        void RandomizeTraits()
        {
            int randomCount = 0;
            // Non-numeric text, zero or a negative count does nothing; only a positive parsed
            // value reaches the trait window.
            if (int.TryParse(_inputField.text, out randomCount))
            {
                if (randomCount > 0)
                {
                    _traitSelection.AssignRandomTraits(randomCount);
                }
            }
        }

        public override void UpdateRenderers() { }
    }
}
