/*
 * Shows one objective's type name and its assessed value in two text boxes. The text refreshes on
 * assignment and on each later UpdateDisplay call.
 */
using UnityEngine;
using TMPro;

namespace CyreNor
{
    public class ObjectiveDisplay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _textBox_ObjectiveName = null;
        [SerializeField] private TextMeshProUGUI _textBox_ObjectiveValue = null;

        protected AirForceType _airforce;
        protected Objective _myObjective;

        public void SetObjective(Objective objectiveToSet, AirForceType airforce)
        {
            _airforce = airforce;
            _myObjective = objectiveToSet;
            UpdateDisplay();
        }

        /// <summary>
        /// Outside a match it logs an error and leaves the text unchanged. During a match, an
        /// objective must already be set, because its fields are read.
        /// </summary>
        public void UpdateDisplay()
        {
            if (ScrambleEngineManager.ActiveGameplayManager is not MatchManager)
            {
                Debug.LogError("Tried to assess objectives while not in a match");
                return;
            }

            // Component strings
            _textBox_ObjectiveName.text = _myObjective.Type.ToString();
            _textBox_ObjectiveValue.text = _myObjective.AssessObjectiveAsString();
        }
    }
}
