/*
 * Fills itself with scenario buttons from one of two lists, built-in or user-made. It recolours
 * the two tab rectangles to mark which list is showing. Enabling always loads the built-in list.
 * Each load first destroys all existing children, then creates one button per scenario and links
 * it back to this container. It also decides which button starts highlighted.
 */
using CyreNor;
using Shapes;
using System.Collections.Generic;
using UnityEngine;

public class MenuScenarioSelectionContainer : MonoBehaviour
{
    [SerializeField]
    private MenuScenarioSelectionButton scenarioSelectionButtonPrefab;

    /// <summary>
    /// Written here during loads and by a button's Highlight; it holds the button the container
    /// treats as selected.
    /// </summary>
    public MenuScenarioSelectionButton SelectedScenarioButton;

    [SerializeField]
    private Rectangle builtInScenariosTabImage;

    [SerializeField]
    private Rectangle userScenariosTabImage;

    [SerializeField]
    private Color highlightedTabColor;

    [SerializeField]
    private Color unhighlightedTabColor;


    private void OnEnable()
    {
        LoadBuiltInScenarios();
    }

    public void LoadBuiltInScenarios()
    {
        userScenariosTabImage.Color = unhighlightedTabColor;
        builtInScenariosTabImage.Color = highlightedTabColor;

        ClearScenarioSelectionButtons();

        List<ScenarioDefinition> allBuiltInScenarios = ScenarioDefinition.GetAllBuiltInScenarios();
        for (int i = 0; i < allBuiltInScenarios.Count; i++)
        {
            var buildInScenario = allBuiltInScenarios[i];
            MenuScenarioSelectionButton scenarioSelectionButton = Instantiate(scenarioSelectionButtonPrefab, transform);
            scenarioSelectionButton.SetScenario(buildInScenario);
            scenarioSelectionButton.container = this;
            // This passes when the manager has no scenario, when the scenario matches, or for the
            // first button. Since SelectedScenarioButton is reassigned on each pass, it ends at
            // the last passing button. For example, with three scenarios and the manager holding
            // the third, buttons 0 and 2 pass and the field ends at button 2. With no scenario
            // set, all three pass and it ends at button 2.
            if (MenuScrambledSquadronsManager.Instance.Scenario == null || MenuScrambledSquadronsManager.Instance.Scenario.Equals(buildInScenario) || i == 0)
            {
                SelectedScenarioButton = scenarioSelectionButton;
                scenarioSelectionButton.Highlight();
            } else
            {
                scenarioSelectionButton.Unhighlight();
            }
        }
    }

    public void ClearScenarioSelectionButtons()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Destroy only takes effect at the end of the frame, so childCount doesn't shrink
            // during this loop and every child is visited.
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    public void LoadUserGeneratedInScenarios()
    {
        userScenariosTabImage.Color = highlightedTabColor;
        builtInScenariosTabImage.Color = unhighlightedTabColor;

        ClearScenarioSelectionButtons();

        List<ScenarioDefinition> allUserScenarios = ScenarioDefinition.GetAllUserScenarios();
        for (int i = 0; i < allUserScenarios.Count; i++)
        {
            var userScenario = allUserScenarios[i];
            MenuScenarioSelectionButton scenarioSelectionButton = Instantiate(scenarioSelectionButtonPrefab, transform);
            scenarioSelectionButton.SetScenario(userScenario);
            scenarioSelectionButton.container = this;
            // If the field still points at a button from the previous load, that button is only
            // queued for destruction and still compares non-null. In that case every new user
            // button is unhighlighted.
            if (SelectedScenarioButton == null  )
            {
                SelectedScenarioButton = scenarioSelectionButton;
                scenarioSelectionButton.Highlight();
            } else
            {
                scenarioSelectionButton.Unhighlight();
            }
        }
    }
}
