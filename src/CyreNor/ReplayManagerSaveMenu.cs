/*
 * Save menu that suggests a generated replay name when it opens and reports an open text box to
 * ScrambleEngineManager while it is active. Save passes the name and the current turn index to
 * ReplayManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{

    public class ReplayManagerSaveMenu : MonoBehaviour
    {
        [SerializeField] private ReplayManager _replayManager;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TextMeshProUGUI _infoText;
        [SerializeField] private Button _saveButton;

        private void OnEnable()
        {
            // Replaces whatever was typed before with a fresh name each time the menu opens.
            _inputField.text = ReplayManager.Instance.GetNameForReplay();

            ScrambleEngineManager.ReportTextBoxOpen(true);
        }
        private void OnDisable()
        {
            ScrambleEngineManager.ReportTextBoxOpen(false);
        }

        private void Awake()
        {
            _saveButton.onClick.AddListener(Save);
        }

        public void SetInputFieldText(string text)
        {
            _inputField.SetTextWithoutNotify(text);
        }

        public void Save()
        {
            string fileName = _inputField.text;
            if (string.IsNullOrEmpty(fileName))
            {
                // This fallback needs the recording's initial scenario, which is only set once the
                // first planning phase has ended.
                fileName = _replayManager.ReplayRecording._initialScenarioDefinition.ScenarioName + "_replay";
            }
            int turns = SimulationMaster.CurrentTurnIndex;

            _replayManager.OnSaveReplaySelected(fileName, turns);
        }
    }
}
