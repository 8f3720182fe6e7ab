/*
 * Shows one selectable scenario in a list. SetScenario stores the scenario and shows its name. A
 * click flags blocked plane models on the menu manager, hands it the scenario and highlights this
 * button. Highlighting goes through the shared container: whichever button it records as selected
 * is unhighlighted, then this one takes its place. Because of this, container must be assigned
 * before Highlight or a click runs.
 */
using CyreNor;
using Shapes;
using TMPro;
using UnityEngine;

public class MenuScenarioSelectionButton : MonoBehaviour, IHighlightable
{
    [SerializeField]
    private TextMeshProUGUI topText;

    [SerializeField]
    private TextMeshProUGUI bottomText;

    [SerializeField]
    private UnityEngine.UI.Image topImage;

    [SerializeField]
    private UnityEngine.UI.Image bottomImage;

    [SerializeField]
    private UnityEngine.UI.Image ChevronImage;

    [SerializeField]
    private Color topHalfHighlightedColor;

    [SerializeField]
    private Color topHalfUnhighlightedColor;

    [SerializeField]
    private Color bottomHalfHighlightedColor;

    [SerializeField]
    private Color bottomHalfUnhighlightedColor;

    private ScenarioDefinition scenario;

    /// <summary>
    /// Set by MenuScenarioSelectionContainer when it creates the button; Highlight reads and writes
    /// its SelectedScenarioButton.
    /// </summary>
    public MenuScenarioSelectionContainer container;

    private void Start()
    {
        GetComponent<UnityEngine.UI.Button>().onClick.AddListener(SwitchScenario);
    }

    private void SwitchScenario()
    {
        MenuScrambledSquadronsManager.Instance.blockedPlaneModels = true;
        MenuScrambledSquadronsManager.Instance.SetScenarioDefinition(scenario);
        Highlight();
    }

    public void SetScenario(ScenarioDefinition scenario)
    {
        this.scenario = scenario;
        topText.text = scenario.ScenarioName;
    }

    public void Highlight()
    {
        // On the first highlight nothing is selected yet, so there is nothing to unhighlight.
        if (container.SelectedScenarioButton != null)
        {
            container.SelectedScenarioButton.Unhighlight();
        }
        container.SelectedScenarioButton = this;

        topImage.color = topHalfHighlightedColor;
        bottomImage.color = bottomHalfHighlightedColor;
        bottomText.color = topHalfHighlightedColor;
        ChevronImage.enabled = true;
    }

    /// <summary>
    /// This only changes visuals and leaves container.SelectedScenarioButton as it is, so the
    /// caller decides what is selected.
    /// </summary>
    public void Unhighlight()
    {
        topImage.color = topHalfUnhighlightedColor;
        bottomImage.color = bottomHalfUnhighlightedColor;
        bottomText.color = bottomHalfHighlightedColor;
        ChevronImage.enabled = false;
    }
}
