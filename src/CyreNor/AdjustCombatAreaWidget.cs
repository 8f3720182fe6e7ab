/*
 * Lets the editor change the combat area's radius with a slider bounded to 750–3000. GrantControl
 * locks scene selection, stores the manager's current BoundsRadius, and primes the slider and its
 * three labels. RevokeControl releases the lock. HandleAirspaceSizeChanged pushes a size to the
 * label and to SetAirspaceRadius, and Cancel feeds the stored radius back through it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class AdjustCombatAreaWidget : ScenarioEditorWidget
    {
        private const float MIN_AIRSPACE_SIZE = 750f;
        private const float MAX_AIRSPACE_SIZE = 3000f;

        [SerializeField] private ScenarioEditorManager _scenarioEditorManager;
        [SerializeField] private Slider _slider;
        [SerializeField] private TextMeshProUGUI _lowNumberText;
        [SerializeField] private TextMeshProUGUI _highNumberText;
        [SerializeField] private TextMeshProUGUI _currentSizeText;

        /// <summary>
        /// Radius read when control was granted and restored by Cancel, so it only has meaning
        /// after GrantControl has run.
        /// </summary>
        private float _originalValue;

        public override void GrantControl(MonoBehaviour selectedObject)
        {
            base.GrantControl(selectedObject);
            SelectionTargettingController.SetSelectionLock(lockSelection: true);
            _originalValue = _scenarioEditorManager.MatchRules.BoundsRadius;
            _slider.value = _originalValue;
            _slider.minValue = MIN_AIRSPACE_SIZE;
            _slider.maxValue = MAX_AIRSPACE_SIZE;
            // The "####" format prints a rounded whole number with no separator, e.g. 1234.6 shows
            // as "1235".
            _currentSizeText.text = _originalValue.ToString("####");
            _lowNumberText.text = MIN_AIRSPACE_SIZE.ToString("####");
            _highNumberText.text = MAX_AIRSPACE_SIZE.ToString("####");
            FindObjectOfType<EscapeBoundsRenderer>().SetTacticalViewVisibility();
        }

        public override void RevokeControl()
        {
            base.RevokeControl();
            SelectionTargettingController.SetSelectionLock(lockSelection: false);
        }

        public void Cancel()
        {
            // Goes through the same handler as live edits, so both the label and the manager's
            // radius revert.
            HandleAirspaceSizeChanged(_originalValue);
        }

        public void HandleAirspaceSizeChanged(float size)
        {
            _currentSizeText.text = size.ToString("####");
            _scenarioEditorManager.SetAirspaceRadius(size);
        }
    }
}
