/*
 * Builds one squadron selection tab per scenario section under this object's transform. Tabs are
 * rebuilt whenever the scramble squadron menu opens or the shared manager reports a new scenario
 * definition. Each rebuild first clears the manager's selected button and destroys the existing
 * children, then instantiates fresh tabs from the prefab. When the manager holds no scenario on
 * menu load, a fixed pair of player and AI tabs is made instead.
 */
using UnityEngine;
using CyreNor;

public class MenuScrambledSquadronTabCreator : MonoBehaviour
{
    [SerializeField] MenuScrambledSquadronSelectionButton tabPrefab;
    [SerializeField] ScrambleMenu parentScrambleMenu;

    private void Start()
    {
        ScrambleMenu.OnMenuLoad += CheckCreateTabs;
        MenuScrambledSquadronsManager.OnScenarioDefinitionChanged += RepopulateTabs;
    }

    private void RepopulateTabs(ScenarioDefinition newDefinition)
    {
        DestroyCreatedTabs();
        CreateTabsFromScenarioDefinition(newDefinition);
    }


    private void CheckCreateTabs(ScrambleMenuType menuToLoad)
    {
        if (menuToLoad == ScrambleMenuType.ScrambleSquadrons)
        {
            DestroyCreatedTabs();

            if (MenuScrambledSquadronsManager.Instance.Scenario != null)
            {
                CreateTabsFromScenarioDefinition(MenuScrambledSquadronsManager.Instance.Scenario);
            }
            else
            {
                Debug.LogError("No scenario definition found. Creating default squadrons");
                CreateDefaultTabs();
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing here stops the static events from calling into a destroyed component.
        ScrambleMenu.OnMenuLoad -= CheckCreateTabs;
        MenuScrambledSquadronsManager.OnScenarioDefinitionChanged -= RepopulateTabs;
    }

    public void CreateTabsFromScenarioDefinition(ScenarioDefinition scenario)
    {
        for (int i = 0; i < scenario.Sections.Count; i++)
        {
            var tab = Instantiate(tabPrefab, this.transform);
            // Reads the first plane slot, so every section needs at least one slot.
            tab.airframesAI = scenario.Sections[i].PlaneSlots[0].DefaultPlane;

            // && binds tighter than ||, so debug mode alone makes every tab a Default tab;
            // otherwise a section needs both flags to be Default.
            if (scenario.Sections[i].IsSinglePlayerSection && scenario.Sections[i].IsPlayableInMultiplayer || ScrambleEngineManager.DebugMode)
            {
                tab.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.Default;
            }
            else
            {
                tab.AssociatedSquadron.SquadronID = scenario.Sections[i].SquadronID;
                tab.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.AI;
            }

            tab.sectionIndex = i;
            tab.Section = scenario.Sections[i];
            tab.Initialize();
        }
    }


    public void CreateDefaultTabs()
    {
        var playerTab = Instantiate(tabPrefab, this.transform);
        playerTab.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.Player;
        playerTab.Initialize();

        var aiSquadTab = Instantiate(tabPrefab, this.transform);
        aiSquadTab.airframesAI = AirframeType.Me110;
        aiSquadTab.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.AI;
        aiSquadTab.Initialize();
    }

    public void DestroyCreatedTabs()
    {
        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton)
        {
            MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton = null;
        }

        // Destroy takes effect at the end of the frame, so childCount stays fixed during this loop
        // and index i reaches every child.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
