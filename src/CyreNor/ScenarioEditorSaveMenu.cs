/*
 * Forwards the typed scenario name and a save-to-editor flag to the editor manager, for a plain
 * save, a save-and-quit or a save-and-run.
 */
using System.Collections.Generic;
using CyreNor;
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class ScenarioEditorSaveMenu : MonoBehaviour
    {
        [SerializeField]
        private ScenarioEditorManager _scenarioEditorManager;
        [SerializeField]
        private List<GameObject> _saveToEditorButtons;
        [SerializeField]
        private TMP_InputField _inputField;
        [SerializeField]
        private TextMeshProUGUI _infoText;

        /// <summary>
        /// Each time the menu is shown, all save-to-editor buttons are hidden again; they stay
        /// hidden unless something shows them after this runs.
        /// </summary>
        private void OnEnable()
        {
            foreach (var gameObj in _saveToEditorButtons)
            {
                gameObj.gameObject.SetActive(false);
            }
        }

        public void SetInputFieldText(string text)
        {
            // Sets the text without raising the field's value-changed event, so listeners on that
            // event do not react when the text is filled in from code.
            _inputField.SetTextWithoutNotify(text);    
        }

        public void Save(bool saveToEditor)
        {
            _scenarioEditorManager.HandleSaveSelected(_inputField.text, saveToEditor);
        }

        public void SaveAndQuit(bool saveToEditor)
        {
            _scenarioEditorManager.HandleSaveAndQuitSelected(_inputField.text, saveToEditor);
        }

        public void SaveAndRun(bool saveToEditor)
        {
            _scenarioEditorManager.HandleSaveAndRunSelected(_inputField.text, saveToEditor);
        }
    }
}
