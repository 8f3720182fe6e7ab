/*
 * Resets the squadron-scramble menu to its starting state. It removes the displayed plane model
 * and the generated buttons through the menu manager singleton, and picks a default scenario the
 * first time. It then clears the scrambled squadron and closes the scenario selector UI. The
 * attribute requires a Button on the same object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    [RequireComponent(typeof(Button))]
    public class MenuScrambleSquadronsResetter : MenuConfigurationResetter
    {
        [SerializeField]
        private MenuMatchSetupParentPanelController setupPanel;

        [SerializeField]
        private ScrambleWindowManager customisationPanel;

        [SerializeField]
        private ScrambleWindowManager pilotInfo;

        [SerializeField]
        private GameObject scenarioSelectorContainer;

        [SerializeField]
        private GameObject closeScenarioSelectorButton;

        [SerializeField]
        private GameObject openScenarioSelectorButton;

        public override void ResetConfiguration()
        {
            MenuScrambledSquadronsManager.Instance.DeactivateCurrentPlaneModel();
            MenuScrambledSquadronsManager.Instance.DestroyAircraftSelectionButtons();
            MenuScrambledSquadronsManager.Instance.DestroyScrambledAircraftButtons();

            //First time on the scence just load up the first one and theafter "reuse"
            if (MenuScrambledSquadronsManager.Instance.Scenario == null)
            {
                // On the first reset, the first single-player scenario becomes the default and its
                // review time is set to 60 seconds. Later resets keep whichever scenario is
                // already set.
                var scenarios = ScenarioDefinition.GetAllSinglePlayerScenarios();

                // With no scenarios it logs and returns before clearing the squadron or closing
                // the selector, so those stay as they were.
                if (scenarios == null || scenarios.Count == 0)
                {
                    Debug.Log("Couldn't load scenario definition");
                    return;
                }

                MenuScrambledSquadronsManager.Instance.Scenario = ScenarioDefinition.GetAllSinglePlayerScenarios()[0];

                var rules = MenuScrambledSquadronsManager.Instance.Scenario.MatchRules;
                rules.ReviewSeconds = 60;
                MenuScrambledSquadronsManager.Instance.SetMatchRules(rules);
            }

            SquadronManager.Instance.ClearScrambledSquadron();
            MenuScrambledSquadronsManager.Instance.PlayerHasSectionAssigned = false;

            CloseScenarioSelection();
        }

        /// <summary>
        /// Closes the map only while the setup panel is active. It then hides the selector, its
        /// close button and the customisation window, and shows the open button again.
        /// </summary>
        private void CloseScenarioSelection()
        {
            if (setupPanel.gameObject.activeInHierarchy)
            {
                setupPanel.CloseMap();
            }

            scenarioSelectorContainer.SetActive(false);
            closeScenarioSelectorButton.SetActive(false);
            customisationPanel.gameObject.SetActive(false);
            customisationPanel.CloseBody();
            pilotInfo.CloseBody();
            openScenarioSelectorButton.SetActive(true);
        }
    }
}
