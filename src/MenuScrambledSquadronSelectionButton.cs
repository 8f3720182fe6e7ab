/*
 * Drives one squadron button in the scramble menu, tying a SquadronData to the scenario section at
 * sectionIndex. Initialize runs once, from Start or from a caller. It subscribes to static events,
 * adds the squadron to the manager's MatchSquadrons and, for AI origin, builds aircraft from the
 * section's plane slots. The manager's ScrambledSquadronSelectionButton marks the shown button:
 * Highlight sets it, and only that button rebuilds slot objects and aircraft buttons.
 * FillScenarioData writes the squadron into the scenario, and UpdateSquadronFromSectionDefinition
 * reads it back.
 */
using CyreNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuScrambledSquadronSelectionButton : MonoBehaviour, IHighlightable
{
    [SerializeField] private Image rectangleImage;
    [SerializeField] private Image UISectionCircle;
    [SerializeField] private Image FactionIcon;
    [SerializeField] private TextMeshProUGUI tmproText;
    [SerializeField] private Color highlightedColor = Color.white;
    [SerializeField] private Color unhighlightedColor = Color.gray;
    [SerializeField] private GameObject slotAvailablePrefab;
    [SerializeField] private Transform slotContainer;
    public CyreNor.SquadronData AssociatedSquadron;
    public enum SquadronOrigin { Player, AI, ExternalPlayer, ScenarioEditor, Default}
    public SquadronOrigin origin;
    public CyreNor.AirframeType airframesAI;
    /// <summary>
    /// Index into the scenario's Sections list; slot, airforce and palette lookups all go through
    /// it, so it must be in range before Initialize runs.
    /// </summary>
    public int sectionIndex;
    /// <summary>
    /// Set by Initialize so that Start skips it after an earlier direct call.
    /// </summary>
    private bool initialized;

    public ScenarioSectionDefinition Section;

    /// <summary>
    /// The player's aircraft are cleared only when this button is the one shown. Slots are rebuilt
    /// only by the shown button.
    /// </summary>
    private void ClearSquadronOnSquadronSwitch()
    {
        if (origin == SquadronOrigin.Player)
            if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == this)
            {
                AssociatedSquadron.SquadronAircraft.Clear();
                MenuScrambledSquadronsManager.Instance.DestroyScrambledAircraftButtons();
            }
        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == this)
            RebuildSlots();
    }

    void RebuildSlots()
    {
        // Brings the slot container's child count to the section's plane slot count, touching only
        // the difference. With 5 children and 3 slots the loop runs i = 3 and 4 and destroys those
        // children. With 2 children and 4 slots it runs i = 2 and 3 and instantiates two prefabs.
        // Equal counts run no iterations.
        int correctediterations = Mathf.Max(slotContainer.childCount, MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots.Count);

        for (int i = Mathf.Min(slotContainer.childCount, MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots.Count); i < correctediterations; i++)
        {
            if (i >= MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots.Count)
            {
                // Destroy is deferred to frame end, so GetChild(i) still finds the later children
                // during the loop.
                Destroy(slotContainer.GetChild(i).gameObject); continue;
            }
            Instantiate(slotAvailablePrefab, slotContainer);
        }
    }
    /// <summary>
    /// Handler for OnMenuLoad: clears player squadrons on every menu load, whatever menu type is
    /// passed.
    /// </summary>
    private void ClearSquadron(ScrambleMenuType menuToLoad)
    {
        if (origin == SquadronOrigin.Player)
        {
            AssociatedSquadron.SquadronAircraft.Clear();
        }
    }

    private void OnDestroy()
    {
        // Checks that the manager still exists, then removes the four subscriptions Initialize
        // added.
        if(MenuScrambledSquadronsManager.Instance != null)
            if(MenuScrambledSquadronsManager.Instance.MatchSquadrons != null)
                MenuScrambledSquadronsManager.Instance.MatchSquadrons.Remove(AssociatedSquadron);
        MenuScrambledSquadronsManager.OnGatherScenarioData -= FillScenarioData;
        ScrambleMenu.OnMenuLoad -= ClearSquadron;
        MenuAvailableSquadronSelectionButton.OnChangedSquadron -= ClearSquadronOnSquadronSwitch;
        MenuButtonApplySettings.OnApplySettings -= SetAIAirframe;
    }

    private void Start()
    {
        if (!initialized)
            Initialize();
    }

    public void Initialize()
    {
        // Initialize does not check the flag itself, so a second direct call would add the click
        // listener and every event handler again.
        initialized = true;
        GetComponent<Button>().onClick.AddListener(PopulateScrambledAircrafts);
        SetUISectionColor();

        //Subscription
        MenuScrambledSquadronsManager.OnGatherScenarioData += FillScenarioData;
        ScrambleMenu.OnMenuLoad += ClearSquadron;
        MenuAvailableSquadronSelectionButton.OnChangedSquadron += ClearSquadronOnSquadronSwitch;
        MenuButtonApplySettings.OnApplySettings += SetAIAirframe;

        //Get Squadron information depending on if the squadron is the player squadron or an ai one, highlight the one corresponding accordingly.
        slotContainer = MenuScrambledSquadronsManager.Instance.scrambledAircraftSlotContainer;
        // AirForce is set here from Section and again below from the scenario's entry, which is
        // what the colour and faction icon use.
        AssociatedSquadron.AirForce = Section.Airforce;
        // A player squadron is always shown. Otherwise, a button initialised while nothing is
        // shown becomes the shown one if its section belongs to player ID 0.
        if (origin == SquadronOrigin.Player || (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == null && Section.ControllingPlayerID == 0))
        {
            AssociatedSquadron.SquadronID = SquadronManager.Instance.CurrentSquadron.SquadronID;
            Highlight();
            RebuildSlots();
        }
        else
        {
            Unhighlight();
        }

        MenuScrambledSquadronsManager.Instance.MatchSquadrons.Add(AssociatedSquadron);

        AssociatedSquadron.AirForce = MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].Airforce;

        if (origin == SquadronOrigin.AI)
        {
            // AI squadrons get one aircraft per plane slot, and the label shows the resulting ID;
            // if this button became the shown one above, its aircraft buttons are built at once.
            GenerateAIScrambledSquadron();
            tmproText.text = AssociatedSquadron.SquadronID ?? "";

            if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == this)
            {
                PopulateScrambledAircrafts();
            }
        }

        FactionIcon.sprite = PrefabLibrary.FactionSprite(AssociatedSquadron.AirForce, false);
    }

    private void SetUISectionColor()
    {
        UISectionCircle.color = PaletteManagerSO.GetPaletteViaAirforce(MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].Airforce)._menuTabColor.TabColor;
    }

    private void FillScenarioData()
    {
        // Runs on OnGatherScenarioData; an out-of-range sectionIndex only logs an error and leaves
        // the scenario untouched.
        if (sectionIndex < MenuScrambledSquadronsManager.Instance.Scenario.Sections.Count)
        {
            var planeslots = new System.Collections.Generic.List<ScenarioAirplaneSlotDefinition>();

            // Pairs the i-th aircraft with the i-th plane slot's position and orientation, up to
            // the shorter list. With 4 aircraft and 3 slots the fourth aircraft is dropped; with 2
            // aircraft and 3 slots the new section has only 2 slots.
            var correctedIterations = Mathf.Min(AssociatedSquadron.SquadronAircraft.Count, MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots.Count);
            for (int i = 0; i < correctedIterations; i++)
            {
                var member = AssociatedSquadron.GetAircraftsAsList()[i];
                var planeDef = new ScenarioAirplaneSlotDefinition
                {
                    DefaultPlane = member.airframeType,
                    Livery = member.livery,
                    PilotDef = member.pilotToken._associatedPilot.ToDefinition(),
                    Orientation = MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots[i].Orientation,
                    Position = MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex].PlaneSlots[i].Position,
                    SerialNumber = member.AircraftSerialNumber,
                    SectionID = member.AircraftSequenceID
                };

                planeslots.Add(planeDef);
            }

            // IsSinglePlayerSection is true only when the section's controller matches the first
            // local player's ID; multiplayer playability is always set true.
            var sectionDef = new ScenarioSectionDefinition()
            {
                Airforce = Section.Airforce,
                ControllingPlayerID = Section.ControllingPlayerID,
                PlaneSlots = planeslots,
                IsSinglePlayerSection = Section.ControllingPlayerID == ScrambleEngineManager.PlayerModel.LocalPlayers[0].PlayerID,
                IsPlayableInMultiplayer = true,
                SquadronID = AssociatedSquadron.SquadronID
            };

            // The scenario entry and Section both point to the new definition, so later reads
            // through either see the same data.
            MenuScrambledSquadronsManager.Instance.Scenario.Sections[sectionIndex] = sectionDef;
            Section = sectionDef;
        }
        else
        {
            Debug.LogError("Scenario section couldn't be found. Error when filling scenario data. Missing section: " + sectionIndex);
        }
        
    }

    /// <summary>
    /// Click handler, also reached from SelectThisSquadron and the AI paths. It rebuilds slots,
    /// clears the manager's aircraft buttons and creates one button per aircraft that has a serial
    /// number. It then selects the first created button. If none was created, it falls back to the
    /// default aircraft when nothing is selected or the selected button is scrambled.
    /// </summary>
    private void PopulateScrambledAircrafts()
    {
        if (origin == SquadronOrigin.Player)
            AssociatedSquadron.AirForce = SquadronManager.Instance.CurrentSquadron.AirForce;

        // An AI squadron with no aircraft is regenerated, which also resets its origin and
        // controlling player ID.
        if (origin == SquadronOrigin.AI && AssociatedSquadron.SquadronAircraft.Count == 0)
        {
            GenerateAIScrambledSquadron();
        }

        RebuildSlots();
        MenuScrambledSquadronsManager.Instance.DestroyScrambledAircraftButtons();
        MenuAircraftSelectionButton firstSlot = null;

        var keysAsList = AssociatedSquadron.GetAircraftsAsList();

        // The loop bound comes from SquadronAircraft but indexes keysAsList, so the two must have
        // the same length.
        for (int i = 0; i < AssociatedSquadron.SquadronAircraft.Count; i++)
        {
            if(string.IsNullOrEmpty(keysAsList[i].AircraftSerialNumber))
                continue;

            int modelIndexSelected = MenuScrambledSquadronsManager.Instance.GetModelIndexFromAirframeType(keysAsList[i].airframeType);

            var currentSlot = MenuScrambledSquadronsManager.Instance.CreateScrambledAircraftSelectionButton(modelIndexSelected, keysAsList[i]);
            if (firstSlot == null)
            {
                firstSlot = currentSlot;
            }
        }

        if (firstSlot != null)
        {
            MenuScrambledSquadronsManager.Instance.AircraftSelected(firstSlot);
        }
        else if(MenuScrambledSquadronsManager.Instance.SelectedButton == null || MenuScrambledSquadronsManager.Instance.SelectedButton.IsScrambled)
        {
            MenuScrambledSquadronsManager.Instance.SetDefaultAircraftSelected();
        }

        Highlight();
    }

    public void GenerateAIScrambledSquadron()
    {
        // Regenerates from scratch: one aircraft per plane slot with the slot's default airframe
        // and a new pilot, British for RAF squadrons and German otherwise.
        AssociatedSquadron.SquadronAircraft.Clear();

        if (Section.SquadronID != "")
            AssociatedSquadron.SquadronID = Section.SquadronID;

        for (int i = 0; i < Section.PlaneSlots.Count; i++)
        {
            //Fill an aircraft
            var newslot = new SquadronAircraftData(AssociatedSquadron.SquadronID, Section.PlaneSlots[i].DefaultPlane);
            var nationality = AssociatedSquadron.IsRAF ? NationType.British : NationType.German;
            var pilot = new PilotData(nationality);
            pilot.Nationality = nationality;
            newslot.pilotToken._associatedPilot = pilot;

            //Add it
            AssociatedSquadron.SquadronAircraft.Add(newslot.AircraftSerialNumber, newslot);
        }
        origin = SquadronOrigin.AI;
        // Gives AI sections a negative controlling ID unique per index: index 0 gives -1 and index
        // 2 gives -3.
        Section.ControllingPlayerID = -sectionIndex -1;
    }

    private string GenerateLWID()
    {
        string chars = "123456789";
        // Random.Range with ints excludes the upper bound, so the index always falls inside the
        // string.
        int randomIndex = UnityEngine.Random.Range(0, chars.Length);

        return chars[randomIndex].ToString();
    }
    private string GenerateRAFID()
    {
        string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        int randomIndex = UnityEngine.Random.Range(0, chars.Length);

        return chars[randomIndex].ToString();
    }

    /// <summary>
    /// Changes the color of the button to show this one is the scrambling squadron.
    /// </summary>
    public void Highlight()
    {
        // The previous shown button is greyed before this one takes its place; if that was already
        // this button, it is greyed and then recoloured as highlighted right after.
        if(MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton != null)
            MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton.Unhighlight();
        MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton = this;

        rectangleImage.color = highlightedColor;
    }
    /// <summary>
    /// Reverts back the button color.
    /// </summary>
    public void Unhighlight()
    {
        rectangleImage.color = unhighlightedColor;
    }

    public void SetAIAirframe()
    {
        if (origin != SquadronOrigin.AI)
            return;

        // Reads the first plane slot of ScrambleEngineManager.CurrentScenario, not of the menu
        // manager's scenario, so that section needs at least one slot.
        airframesAI = ScrambleEngineManager.CurrentScenario.Sections[sectionIndex].PlaneSlots[0].DefaultPlane;

        GenerateAIScrambledSquadron();

        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == this)
        {
            PopulateScrambledAircrafts();
            MenuScrambledSquadronsManager.Instance.HidePlaneModels();
        }
    }
    public void SelectThisSquadron()
    {
        PopulateScrambledAircrafts();
    }

    public void ChangeButtonSquadronID(string newID)
    {
        // Keeps the squadron, its label and Section on the same ID, so a later FillScenarioData or
        // GenerateAIScrambledSquadron carries it on.
        AssociatedSquadron.SquadronID = newID;
        tmproText.text = newID ?? "";
        Section.SquadronID = newID;
    }

    public void UpdateSquadronFromSectionDefinition()
    {
        // Works the other way from FillScenarioData: builds a fresh aircraft dictionary from each
        // plane slot's airframe, livery, serial number and pilot definition, then swaps it in
        // whole.
        AssociatedSquadron.SquadronID = Section.SquadronID;

        var squadronAircraftDictionary = new AircraftDictionary();
        for (int i = 0; i < Section.PlaneSlots.Count; i++)
        {
            //Fill an aircraft
            var newslot = new SquadronAircraftData(Section.SquadronID, Section.PlaneSlots[i].DefaultPlane, null, Section.PlaneSlots[i].SectionID);

            newslot.livery = Section.PlaneSlots[i].Livery;
            newslot.AircraftSerialNumber = Section.PlaneSlots[i].SerialNumber;
            newslot.pilotToken._associatedPilot.SetViaDefinition(Section.PlaneSlots[i].PilotDef);

            //Add it
            squadronAircraftDictionary.Add(newslot.AircraftSerialNumber, newslot);
        }

        AssociatedSquadron.SquadronAircraft = squadronAircraftDictionary;

        tmproText.text = AssociatedSquadron.SquadronID ?? "";

        if (MenuScrambledSquadronsManager.Instance.ScrambledSquadronSelectionButton == this)
        {
            MenuScrambledSquadronsManager.Instance.DestroyScrambledAircraftButtons();
            PopulateScrambledAircrafts();
        }
    }
}
