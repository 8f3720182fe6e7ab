/*
 * Runs the menu where the local player moves aircraft from their current squadron into scenario
 * sections and previews the selected aircraft's 3D model. PopulateFromSquadronManager reads this
 * transform's first two children as per-air-force model groups, fills aircraftModels from them,
 * and creates one button per aircraft available for a mission. Selecting a button goes through
 * AircraftSelected, which swaps the visible model and reapplies livery, wear and ID panel from
 * that button's data. The two Move methods transfer the selected button between the available and
 * scrambled lists, rebuild the section's plane slots and tell the server when a room is active.
 * Scenario, SelectedButton, ScrambledSquadronSelectionButton and currentActiveAircraft are shared
 * by nearly every method, so population must happen before any model is shown.
 */
using Rewired;
using CyreNor;
using Torletro.RoutingServer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton. Child index i of this transform is the model group that becomes
/// aircraftModels[i], and AirForceType values cast to int pick the same children.
/// </summary>
public class MenuScrambledSquadronsManager : MonoBehaviour
{
    private static MenuScrambledSquadronsManager instance;
    /// <summary>
    /// Raised after a newly selected aircraft's model has been switched in and skinned, from
    /// AircraftSelected and from PopulateFromSquadronManager.
    /// </summary>
    public static Action OnPlaneChanged;

    /// <summary>
    /// Outer index is the model group child of this transform and inner index is the model child
    /// inside it. Null until PopulateFromSquadronManager builds it, which it does from scratch on
    /// every call.
    /// </summary>
    private List<List<SimpleCustomisationManager>> aircraftModels;

    [SerializeField] private MenuAddRemoveAircraftButton addRemoveAircraftButton;
    [SerializeField] private MenuAircraftSelectionButton aircraftSelectionButtonPrefab;
    [SerializeField] private Transform aircraftSelectionButtonParent;
    [SerializeField] private Transform scrambledAircraftSelectionButtonParent;
    [SerializeField] private MenuMatchRulesSetter rulesSetter;
    [SerializeField] private SetUpMenu setupMenu;
    [SerializeField] private ScrambleMenu scrambleMenu;
    [SerializeField] private MenuPlayerListDisplay playerListDisplay;
    [SerializeField] private MenuScrambledSquadronTabCreator squadronTabCreator;
    [SerializeField] private Image menuStaticBackground;
    [SerializeField] private Image menuTransferChevron;
    [SerializeField] private Sprite spriteRAF;
    [SerializeField] private Sprite spriteLW;
    /// <summary>
    /// Inner index into aircraftModels for the model on show. The value -1 set in Awake means no
    /// model has been shown, so ChangePlane skips hiding a previous one.
    /// </summary>
    private int currentActiveAircraft;

    public Transform scrambledAircraftSlotContainer;
    private MenuScrambledSquadronSelectionButton scrambledSquadronSelectionButton;

    public List<SquadronData> MatchSquadrons;
    /// <summary>
    /// When true, ChangePlane switches each new model off again and ShowPlaneModels does nothing.
    /// CheckMenuForPopulation resets it to false.
    /// </summary>
    public bool blockedPlaneModels;
    /// <summary>
    /// Used by MoveSelectedPlaneButtonToScrambled: a section with ControllingPlayerID 0 can be
    /// claimed only while this is false.
    /// </summary>
    private bool playerHasSectionAssigned;
    public bool PlayerHasSectionAssigned { get => playerHasSectionAssigned; set => playerHasSectionAssigned = value; }

    /// <summary>
    /// Resolves the model from the selected button's air force and currentActiveAircraft, so it
    /// needs a non-null SelectedButton and an index other than -1 after population.
    /// </summary>
    public SimpleCustomisationManager ActiveAircraft { get => aircraftModels[(int)SelectedButton.AircraftData.airForce][currentActiveAircraft]; }

    private List<SquadronAircraftData> scrambledAircrafts;

    public int lastSelectedSection;

    MenuButtonHighlighter highlighter;
    /// <summary>
    /// Backing field for SelectedButton. OnDisable clears it directly, bypassing the setter and its
    /// unhighlighting.
    /// </summary>
    private MenuAircraftSelectionButton selectedButton;

    public ScenarioDefinition Scenario;

    /// <summary>
    /// Raised only for non-null assignments to ScrambledSquadronSelectionButton, and before the
    /// field changes, so a handler that reads that property still sees the previous button.
    /// </summary>
    public static Action<MenuScrambledSquadronSelectionButton> OnSelectedScrambledSquadronChanged;

    public MenuAircraftSelectionButton SelectedButton
    {
        get { return selectedButton; }
        // Unhighlights the old button, or clears the highlighter's reference when there is none,
        // then highlights the new one. Assigning null therefore leaves nothing highlighted.
        set
        {
            if (selectedButton != null)
            {
                selectedButton.Unhighlight();
            }
            else
            {
                highlighter.ClearReference();
            }
            if (value != null)
            {
                value.Highlight();
            }
            
            selectedButton = value;
        }
    }

    public static MenuScrambledSquadronsManager Instance
    {
        get
        {
            // Lazy fallback when Awake has not run yet. FindObjectOfType returns null if the scene
            // holds no such component.
            if (instance == null)
            {
                instance = FindObjectOfType<MenuScrambledSquadronsManager>();
            }
            return instance;
        }
        set => instance = value;
    }
    public MenuAddRemoveAircraftButton AddRemoveAircraftButton { get => addRemoveAircraftButton; }
    public MenuScrambledSquadronSelectionButton ScrambledSquadronSelectionButton
    {
        get { return scrambledSquadronSelectionButton; }
        set
        {
            if (value != null)
            {
                OnSelectedScrambledSquadronChanged?.Invoke(value);
            }

            scrambledSquadronSelectionButton = value;
        }
    }

    /// <summary>
    /// The first instance claims the singleton. Unity's Destroy is deferred, so a duplicate still
    /// runs the rest of this method.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        // Population is driven by the menu load event and not by Start. OnDestroy removes the
        // handler so the static event stops calling into a destroyed object.
        ScrambleMenu.OnMenuLoad += CheckMenuForPopulation;
        highlighter = GetComponent<MenuButtonHighlighter>();
        // No model is shown until ChangePlane or population sets an index.
        currentActiveAircraft = -1;

        List<ScenarioDefinition> scenarios = null;
        if (scenarios == null || scenarios.Count == 0)
        {
            Debug.Log("Couldn't load scenario definition");
            return;
        }
        Scenario = scenarios[0];

        // SetMatchRules writes into Scenario and then calls rulesSetter.SetRulesValues.
        SetMatchRules(Scenario.MatchRules);
    }

    private void OnDisable()
    {
        // Because the setter is bypassed, the next SelectedButton assignment finds no old button
        // and clears the highlighter reference instead.
        selectedButton = null;
    }

    private void OnDestroy()
    {
        ScrambleMenu.OnMenuLoad -= CheckMenuForPopulation;
    }

    /// <summary>
    /// Callers must run this before updating SelectedButton. The hide step at the ActiveAircraft
    /// check resolves the old model through the still-current selection, and AircraftSelected keeps
    /// that order.
    /// </summary>
    public void ChangePlane(bool isRAF, int newAircraftIndex)
    {
        var newModelToActivate = aircraftModels[isRAF ? 0 : 1][newAircraftIndex];
        // The background sprite follows the current squadron's air force, not the aircraft being
        // shown.
        CheckBackgroundSilhouete();
        // Each group is toggled only when the wanted one is inactive, so staying within one air
        // force leaves both groups as they are.
        if (isRAF && !transform.GetChild((int)AirForceType.RoyalAirForce).gameObject.activeInHierarchy)
        {
            transform.GetChild((int)AirForceType.RoyalAirForce).gameObject.SetActive(true);
            transform.GetChild((int)AirForceType.Luftwaffe).gameObject.SetActive(false);
        }
        else if (!isRAF && !transform.GetChild((int)AirForceType.Luftwaffe).gameObject.activeInHierarchy)
        {
            transform.GetChild((int)AirForceType.RoyalAirForce).gameObject.SetActive(false);
            transform.GetChild((int)AirForceType.Luftwaffe).gameObject.SetActive(true);
        }

        // ActiveAircraft still points at the old button's air force and the old index here, which
        // hides the previous model.
        if (currentActiveAircraft >= 0)
        {
            ActiveAircraft.gameObject.SetActive(false);
        }

        currentActiveAircraft = newAircraftIndex;
        newModelToActivate.gameObject.SetActive(true);

        // The index is still updated while blocked, so a later ShowPlaneModels after
        // EnablePlaneModels can reveal this model.
        if (blockedPlaneModels)
        {
            newModelToActivate.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the selected button's livery camo preset, wear offset and amount, and an ID panel
    /// texture built from serial, squadron ID, sequence ID and pilot name. It reads SelectedButton,
    /// so it must be called after the selection is updated. A missing camo is logged, and wear and
    /// ID are still applied.
    /// </summary>
    private void HandleModelCamo(SimpleCustomisationManager newModelToActivate)
    {
        var targetCamo = SelectedButton.AircraftData.livery.camoData;
        if (targetCamo != null)
        {
            newModelToActivate.LoadCustomPreset(targetCamo);
        }
        else
        {
            Debug.LogError("Aircraft camo is null");
        }
        newModelToActivate.SetWear(SelectedButton.AircraftData.livery.offset, SelectedButton.AircraftData.livery.wearAndTear);
        newModelToActivate.GetComponent<IDPanelGenerator>().BuildIDTextureFromMenuData(SelectedButton.AircraftData.AircraftSerialNumber, SelectedButton.AircraftData.BelongingSquadronID, SelectedButton.AircraftData.AircraftSequenceID, SelectedButton.AircraftData.pilotToken._associatedPilot.Name);

    }

    public void DisablePlaneModels()
    {
        blockedPlaneModels = true;
        // HidePlaneModels needs ActiveAircraft to resolve, so this requires a populated, selected
        // state.
        HidePlaneModels();
    }

    public void EnablePlaneModels()
    {
        blockedPlaneModels = false;
        ShowPlaneModels();
    }

    public void CheckBackgroundSilhouete()
    {
        menuStaticBackground.sprite = SquadronManager.Instance.CurrentSquadron.IsRAF ? spriteRAF : spriteLW;
    }

    public string GetSelectedAircraftID()
    {
        return SelectedButton.AircraftData.AircraftSerialNumber;
    }

    /// <summary>
    /// Destroys all child gameobjects of the selection buttons parent.
    /// Then returns the count of children before destroying them.
    /// </summary>
    public int DestroyAircraftSelectionButtons()
    {
        // Unity's Destroy is deferred, so the returned count equals the number of old children
        // still present this frame. SetScenarioDefinition uses it as an index offset.
        var childCount = DestroyAvailableAircraftsButtons();
        SelectedButton = null;
        highlighter.ClearReference();
        scrambledAircrafts?.Clear();
        return childCount;
    }

    public int DestroyAvailableAircraftsButtons()
    {
        int childCount = aircraftSelectionButtonParent.childCount;
        // Indexing forward with GetChild(i) works because deferred destruction leaves every child
        // in place until the frame ends.
        for (int i = 0; i < childCount; i++)
        {
            Destroy(aircraftSelectionButtonParent.transform.GetChild(i).gameObject);
        }
        return childCount;
    }

    public void DestroyScrambledAircraftButtons()
    {
        int childCount = scrambledAircraftSelectionButtonParent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Destroy(scrambledAircraftSelectionButtonParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Activates both the model's group parent and the model itself, since population turns the
    /// groups off and ChangePlane may have left the model off while blocked.
    /// </summary>
    public void ShowPlaneModels()
    {
        if (!blockedPlaneModels)
        {
            ActiveAircraft.transform.parent.gameObject.SetActive(true);
            ActiveAircraft.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only the group parent is turned off, so the model's own active flag survives for
    /// ShowPlaneModels.
    /// </summary>
    public void HidePlaneModels()
    {
        ActiveAircraft.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Recreates the aircraft's button at the end of the available list and drops it from
    /// scrambledAircrafts.
    /// </summary>
    public void RemoveScrambledAircraft(int modelIndex, SquadronAircraftData aircraftData)
    {
        CreateAircraftSelectionButton(modelIndex, aircraftData);
        scrambledAircrafts.Remove(aircraftData);
    }

    /// <summary>
    /// Handler for ScrambleMenu.OnMenuLoad. Any other menu type is ignored, and the scramble
    /// squadrons menu unblocks models before rebuilding.
    /// </summary>
    public void CheckMenuForPopulation(ScrambleMenuType MenuType)
    {
        if(MenuType != ScrambleMenuType.ScrambleSquadrons)
        {
            return;
        }
        blockedPlaneModels = false;
        PopulateFromSquadronManager();
    }

    public void PopulateFromSquadronManager()
    {
        // Only the current squadron's aircraft are offered. Its IsRAF flag chooses which model
        // group is searched.
        var aircrafts = SquadronManager.Instance.CurrentSquadron.GetAircraftsAsList();
        aircraftModels = new List<List<SimpleCustomisationManager>>();
        scrambledAircrafts = new List<SquadronAircraftData>();
        Transform parent;
        int airforce;
        

        if (SquadronManager.Instance.CurrentSquadron.IsRAF)
        {
            parent = transform.GetChild((int)AirForceType.RoyalAirForce);
            airforce = (int)AirForceType.RoyalAirForce;
        }
        else
        {
            airforce = (int)AirForceType.Luftwaffe;
            parent = transform.GetChild((int)AirForceType.Luftwaffe);
        }

        // Two lists, one per group. The loop below fills list i from child i, so this transform's
        // first two children must be those groups.
        aircraftModels.Add(new List<SimpleCustomisationManager>());
        aircraftModels.Add(new List<SimpleCustomisationManager>());

        for (int i = 0; i < aircraftModels.Count; i++)
        {
            for (int j = 0; j < transform.GetChild(i).childCount; j++)
            {
                aircraftModels[i].Add(transform.GetChild(i).GetChild(j).GetComponent<SimpleCustomisationManager>());
            }
        }

        // Both groups start hidden. ShowPlaneModels later turns on only the group holding the
        // selected model.
        transform.GetChild((int)AirForceType.RoyalAirForce).gameObject.SetActive(false);
        transform.GetChild((int)AirForceType.Luftwaffe).gameObject.SetActive(false);
        MenuAircraftSelectionButton selected = null;
        for (int i = 0; i < aircrafts.Count; i++)
        {
            // parent is the same child that filled aircraftModels[airforce], so j stays within
            // that list. For example, with models [A, B, C] and an aircraft whose airframe matches
            // C's, j = 2 links the button to model 2.
            for(int j = 0; j < parent.childCount; j++)
            {
                // The first model whose airframeType matches gets the button. An aircraft that is
                // unavailable or has no matching model gets no button.
                if (aircrafts[i].IsAvailableForMission() && aircrafts[i].airframeType == aircraftModels[airforce][j].airframeType)
                {
                    MenuAircraftSelectionButton button = CreateAircraftSelectionButton(j, aircrafts[i]);

                    if (selected == null)
                    {
                        currentActiveAircraft = j;
                        selected = button;
                    }
                    // The break keeps it to one button per aircraft even when several models share
                    // an airframe type.
                    break;
                }
            }
            
        }
        // With no eligible aircraft, selected is null: the setter clears the highlight, nothing is
        // shown and OnPlaneChanged is not raised.
        this.SelectedButton = selected;
        if (selected != null)
        {
            // ChangePlane is not used here. currentActiveAircraft was set in the loop, and
            // ShowPlaneModels activates the group and the model.
            HandleModelCamo(ActiveAircraft);
            ShowPlaneModels();
            OnPlaneChanged?.Invoke();
        }
    }

    public MenuAircraftSelectionButton CreateAircraftSelectionButton(int associatedModelIndex, SquadronAircraftData aircraftData)
    {
        // New buttons are appended to the end of the available list.
        MenuAircraftSelectionButton createdButton = Instantiate(aircraftSelectionButtonPrefab, aircraftSelectionButtonParent);
        createdButton.SetButtonData(associatedModelIndex, aircraftData);
        return createdButton;
    }

    /// <summary>
    /// Matches on the model GameObject's name against the enum name, unlike population, which
    /// compares the airframeType field. The search runs within the air force derived from the
    /// airframe, and a failed lookup returns -1 with an error logged.
    /// </summary>
    public int GetModelIndexFromAirframeType(AirframeType type)
    {
        int index = -1;
        for (int i = 0; i < aircraftModels[(int)SquadronAircraftData.GetAirforceFromAirframe(type)].Count; i++)
        {
            if (aircraftModels[(int)SquadronAircraftData.GetAirforceFromAirframe(type)][i].name == type.ToString())
            {
                index = i;
                return index;
            }
        }

        if (index == -1)
        {
            Debug.LogError("Selected airframe type does not coincide in type with any aircraft model to show");
        }
        return index;
    }

    public void MoveSelectedPlaneButtonToAvailable()
    {
        bool canReturnPlane = true;
        // Returning is refused unless the current squadron's air force equals that of the
        // aircraft's owning squadron and the local player controls the selected section.
        if(SquadronManager.Instance.CurrentSquadron.AirForce != SquadronManager.Instance.GetSquadronByID(SelectedButton.AircraftData.BelongingSquadronID).AirForce || NetServerManager.Instance.LocalPlayer()._id != ScrambledSquadronSelectionButton.Section.ControllingPlayerID)
        {
            canReturnPlane = false;
        }
        if (canReturnPlane)
        {
            // The aircraft reappears at the end of the available list.
            MenuAircraftSelectionButton newButton = Instantiate(aircraftSelectionButtonPrefab, aircraftSelectionButtonParent);
            newButton.SetButtonData(SelectedButton.PlaneIndex, SelectedButton.AircraftData);

            //Removing aircraft from associated squadron and squadron manager
            ScrambledSquadronSelectionButton.AssociatedSquadron.RemoveAircraft(SelectedButton.AircraftData.AircraftSerialNumber);
            SquadronManager.Instance.RemoveScrambledAircraft(SelectedButton.AircraftData);

            //Selecting new button
            int newSelectedButtonindex = SelectedButton.ButtonIndex;
            // DestroyImmediate, unlike Destroy, removes the child now, so childCount and GetChild
            // below already exclude it. Unity's overloaded null test then treats SelectedButton as
            // null in the setter.
            DestroyImmediate(SelectedButton.gameObject);

            // Picks the neighbour that moved into the removed slot, or the new last one. For
            // example, removing index 2 of three leaves two children, so 2 becomes 1; removing
            // index 0 selects the button now at 0.
            if (newSelectedButtonindex == scrambledAircraftSelectionButtonParent.transform.childCount)
            {
                newSelectedButtonindex--;
            }

            // When the list is empty, the index fails the range test below and the button just
            // created in the available list is selected instead.
            newSelectedButtonindex = Mathf.Clamp(newSelectedButtonindex, 0, scrambledAircraftSelectionButtonParent.transform.childCount - 1);
            if (newSelectedButtonindex < scrambledAircraftSelectionButtonParent.transform.childCount && newSelectedButtonindex >= 0)
            {
                AircraftSelected(scrambledAircraftSelectionButtonParent.GetChild(newSelectedButtonindex).GetComponent<MenuAircraftSelectionButton>());
            }
            else
            {
                AircraftSelected(newButton);
            }


            //Removing the plane from the scenario
            if (ScrambledSquadronSelectionButton.AssociatedSquadron.SquadronAircraft.Count == 0)
            {
                ReleaseSelectedSectionFromPlayer();
            }
            else
            {
                // The first N slots take the squadron's N aircraft in list order, keeping each
                // slot's position and orientation, and the rest are copied as they were. For
                // example, 4 slots and 2 aircraft rebuild slots 0 and 1 and copy slots 2 and 3.
                List<ScenarioAirplaneSlotDefinition> planeSlots = new List<ScenarioAirplaneSlotDefinition>();
                var aircrafts = ScrambledSquadronSelectionButton.AssociatedSquadron.GetAircraftsAsList();
                for (int i = 0; i < ScrambledSquadronSelectionButton.Section.PlaneSlots.Count; i++)
                {
                    if (i < aircrafts.Count)
                    {
                        planeSlots.Add(new ScenarioAirplaneSlotDefinition()
                        {
                            DefaultPlane = aircrafts[i].airframeType,
                            SerialNumber = aircrafts[i].AircraftSerialNumber,
                            SectionID = aircrafts[i].AircraftSequenceID,
                            Livery = aircrafts[i].livery,
                            Orientation = ScrambledSquadronSelectionButton.Section.PlaneSlots[i].Orientation,
                            Position = ScrambledSquadronSelectionButton.Section.PlaneSlots[i].Position,
                            PilotDef = aircrafts[i].pilotToken._associatedPilot.ToDefinition()
                        });
                    }
                    else
                    {
                        planeSlots.Add(ScrambledSquadronSelectionButton.Section.PlaneSlots[i]);
                    }

                }
                // The section is read, changed and assigned back through the button's Section
                // member.
                var sectionDefinition = ScrambledSquadronSelectionButton.Section;
                sectionDefinition.PlaneSlots = planeSlots;
                ScrambledSquadronSelectionButton.Section = sectionDefinition;
            }

            // Scrambled buttons are renumbered to their new child positions so the next removal
            // reads a correct ButtonIndex.
            RefreshScrambledButtonIndexes();
            NotifySectionUpdated(new ScrambleServerManager.SectionMessage(ScrambledSquadronSelectionButton.sectionIndex, ScrambledSquadronSelectionButton.Section));
        }
    }

    /// <summary>
    /// Undoes AssignSelectedSectionToPlayer. The button, the ownership flag and the matching
    /// Scenario.Sections entry all end up with no controller and an empty squadron ID.
    /// </summary>
    private void ReleaseSelectedSectionFromPlayer()
    {
        ScrambledSquadronSelectionButton.Section.ControllingPlayerID = 0;
        ScrambledSquadronSelectionButton.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.Default;
        PlayerHasSectionAssigned = false;
        ScrambledSquadronSelectionButton.ChangeButtonSquadronID("");
        // The entry is replaced with a new definition copying the listed fields. Any member not
        // listed takes its default value.
        Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex] = new ScenarioSectionDefinition()
        {
            Airforce = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].Airforce,
            ControllingPlayerID = 0,
            PlaneSlots = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].PlaneSlots,
            SectionTarget = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].SectionTarget,
            SquadronID = "",
            IsPlayableInMultiplayer = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].IsPlayableInMultiplayer,
            IsSinglePlayerSection = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].IsSinglePlayerSection
        };
        // The button's section is copied back from the scenario so both hold the same data.
        ScrambledSquadronSelectionButton.Section = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex];
    }

    public MenuAircraftSelectionButton CreateScrambledAircraftSelectionButton(int associatedModelIndex, SquadronAircraftData aircraftData)
    {
        MenuAircraftSelectionButton createdButton = Instantiate(aircraftSelectionButtonPrefab, scrambledAircraftSelectionButtonParent);
        // Same as CreateAircraftSelectionButton but parented to the scrambled list, with
        // SetButtonData's extra flag set to true.
        createdButton.SetButtonData(associatedModelIndex, aircraftData, true);
        return createdButton;
    }

    public bool MoveSelectedPlaneButtonToScrambled()
    {
        bool wasAircraftMoved = false;
        bool moveAircraft = true;
        int maxNumberofPlanes = ScrambledSquadronSelectionButton.Section.PlaneSlots.Count;
        SquadronData squadron = ScrambledSquadronSelectionButton.AssociatedSquadron;

        // Each check narrows moveAircraft. A section holding as many aircraft as it has slots is
        // full, for example 4 of 4.
        moveAircraft &= squadron.SquadronAircraft.Count < maxNumberofPlanes;
        moveAircraft &= SquadronManager.Instance.CurrentSquadron.AirForce == ScrambledSquadronSelectionButton.Section.Airforce;
        var playerId = NetServerManager.Instance.LocalPlayer()._id;
        // The local player may add to a section they control, or claim a free one
        // (ControllingPlayerID 0) when they hold no other section.
        moveAircraft &= (playerId == ScrambledSquadronSelectionButton.Section.ControllingPlayerID
            || (ScrambledSquadronSelectionButton.Section.ControllingPlayerID == 0 && !PlayerHasSectionAssigned));

        if (moveAircraft)
        {
            if(ScrambledSquadronSelectionButton.Section.ControllingPlayerID == 0)
            {
                // The section is claimed before the aircraft is added, so the scenario entry and
                // PlayerHasSectionAssigned are already set when slots are rebuilt.
                AssignSelectedSectionToPlayer();
            }

            MenuAircraftSelectionButton newButton = CreateScrambledAircraftSelectionButton(SelectedButton.PlaneIndex, SelectedButton.AircraftData);

            //Selecting new button
            int newSelectedButtonindex = SelectedButton.ButtonIndex;
            // Destroyed immediately so the neighbour search below sees the shortened available
            // list, as in the return path.
            DestroyImmediate(SelectedButton.gameObject);

            if (newSelectedButtonindex == aircraftSelectionButtonParent.transform.childCount)
            {
                newSelectedButtonindex--;
            }

            newSelectedButtonindex = Mathf.Clamp(newSelectedButtonindex, 0, aircraftSelectionButtonParent.transform.childCount - 1);
            // Keeps the same aircraft from being added twice to the section's squadron and to the
            // manager's scrambled set.
            if (!squadron.SquadronAircraft.ContainsValue(SelectedButton.AircraftData))
            {
                squadron.AddAircraft(SelectedButton.AircraftData);
                SquadronManager.Instance.ScrambleAircraft(SelectedButton.AircraftData);
            }

            if (newSelectedButtonindex < aircraftSelectionButtonParent.transform.childCount && newSelectedButtonindex >= 0)
            {
                AircraftSelected(aircraftSelectionButtonParent.GetChild(newSelectedButtonindex).GetComponent<MenuAircraftSelectionButton>());
            }
            else
            {
                AircraftSelected(newButton);
            }

            // Same slot rebuild as in MoveSelectedPlaneButtonToAvailable: aircraft fill the first
            // slots in order and the remaining slots are copied.
            List<ScenarioAirplaneSlotDefinition> planeSlots = new List<ScenarioAirplaneSlotDefinition>();
            var aircrafts = squadron.GetAircraftsAsList();
            for (int i = 0; i < ScrambledSquadronSelectionButton.Section.PlaneSlots.Count; i++)
            {
                if (i < aircrafts.Count)
                {
                    planeSlots.Add(new ScenarioAirplaneSlotDefinition()
                    {
                        DefaultPlane = aircrafts[i].airframeType,
                        SerialNumber = aircrafts[i].AircraftSerialNumber,
                        SectionID = aircrafts[i].AircraftSequenceID,
                        Livery = aircrafts[i].livery,
                        Orientation = ScrambledSquadronSelectionButton.Section.PlaneSlots[i].Orientation,
                        Position = ScrambledSquadronSelectionButton.Section.PlaneSlots[i].Position,
                        PilotDef = aircrafts[i].pilotToken._associatedPilot.ToDefinition()
                    });
                }
                else
                {
                    planeSlots.Add(ScrambledSquadronSelectionButton.Section.PlaneSlots[i]);
                }

            }
            var sectionDefinition = ScrambledSquadronSelectionButton.Section;
            sectionDefinition.PlaneSlots = planeSlots;
            ScrambledSquadronSelectionButton.Section = sectionDefinition;
            // Only the available list is renumbered here, because that is where a button was
            // removed.
            RefreshAvailableButtonIndexes();
            NotifySectionUpdated(new ScrambleServerManager.SectionMessage(ScrambledSquadronSelectionButton.sectionIndex, ScrambledSquadronSelectionButton.Section));
            wasAircraftMoved = true;
        }
        return wasAircraftMoved;
    }

    /// <summary>
    /// Claims the selected section for the local player: updates the button's section, replaces the
    /// Scenario.Sections entry with this player and the associated squadron's ID, and marks the
    /// player as holding a section.
    /// </summary>
    private void AssignSelectedSectionToPlayer()
    {
        ScrambledSquadronSelectionButton.Section.ControllingPlayerID = NetServerManager.Instance.LocalPlayer()._id;
        Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex] = new ScenarioSectionDefinition()
        {
            Airforce = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].Airforce,
            ControllingPlayerID = NetServerManager.Instance.LocalPlayer()._id,
            PlaneSlots = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].PlaneSlots,
            SectionTarget = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].SectionTarget,
            SquadronID = ScrambledSquadronSelectionButton.AssociatedSquadron.SquadronID,
            IsSinglePlayerSection = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].IsSinglePlayerSection,
            IsPlayableInMultiplayer = Scenario.Sections[ScrambledSquadronSelectionButton.sectionIndex].IsPlayableInMultiplayer
        };
        ScrambledSquadronSelectionButton.origin = MenuScrambledSquadronSelectionButton.SquadronOrigin.Player;
        PlayerHasSectionAssigned = true;
        ScrambledSquadronSelectionButton.ChangeButtonSquadronID(SquadronManager.Instance.CurrentSquadron.SquadronID);
    }

    public void UpdateScenarioData()
    {
        // Listeners write their data into Scenario first, and only then is it published to
        // ScrambleEngineManager.
        OnGatherScenarioData?.Invoke();

        ScrambleEngineManager.CurrentScenario = Scenario;
    }

    /// <summary>
    /// offsetToReduce accounts for children awaiting deferred destruction. For example, with 3 old
    /// buttons still present and 2 new ones at positions 3 and 4, an offset of 3 numbers the new
    /// ones 0 and 1.
    /// </summary>
    public void RefreshAvailableButtonIndexes(int offsetToReduce = 0)
    {
        for (int i = 0; i < aircraftSelectionButtonParent.childCount; i++)
        {
            if (aircraftSelectionButtonParent.GetChild(i) != null)
            {
                aircraftSelectionButtonParent.GetChild(i).GetComponent<MenuAircraftSelectionButton>().ButtonIndex = i - offsetToReduce;
            }
        }
    }

    private void RefreshScrambledButtonIndexes()
    {
        for (int i = 0; i < scrambledAircraftSelectionButtonParent.childCount; i++)
        {
            if (scrambledAircraftSelectionButtonParent.GetChild(i) != null)
            {
                scrambledAircraftSelectionButtonParent.GetChild(i).GetComponent<MenuAircraftSelectionButton>().ButtonIndex = i;
            }
        }
    }

    public void AircraftSelected(MenuAircraftSelectionButton buttonSelected)
    {
        // Reselecting the current button does nothing, and OnPlaneChanged is not raised.
        if (SelectedButton == buttonSelected)
        {
            return;
        }

        // ChangePlane runs before the selection changes so it hides the old model, and
        // HandleModelCamo runs after so it skins from the new button.
        ChangePlane(buttonSelected.AircraftData.airForce == AirForceType.RoyalAirForce, buttonSelected.PlaneIndex);
        SelectedButton = buttonSelected;
        HandleModelCamo(ActiveAircraft);

        // The transfer chevron's x scale is mirrored to -1 for a scrambled button and left at 1
        // for an available one.
        int flip = buttonSelected.IsScrambled ? -1 : 1;

        var targetScale = new Vector3(flip, 1.0f, 1.0f);
        menuTransferChevron.rectTransform.localScale = targetScale;
        OnPlaneChanged?.Invoke();
    }

    public void SetDefaultAircraftSelected()
    {
        // Needs at least one available button.
        AircraftSelected(aircraftSelectionButtonParent.GetChild(0).GetComponent<MenuAircraftSelectionButton>());
    }

    public static Action OnGatherScenarioData;
    public static Action<ScenarioDefinition> OnScenarioDefinitionChanged;
    public void SetScenarioDefinition(ScenarioDefinition definitionToSet)
    {
        // The current model is hidden while SelectedButton and aircraftModels can still resolve
        // it, before the buttons are destroyed.
        DeactivateCurrentPlaneModel();
        var childCount = DestroyAircraftSelectionButtons();
        DestroyScrambledAircraftButtons();
        SquadronManager.Instance.ScrambledSquadron.SquadronAircraft.Clear();

        // Only the host of an active room sends the new scenario.
        if (ScrambleServerManager.Instance.ActiveRoom != null && ScrambleServerManager.Instance.IsHost())
        {
            ScrambleServerManager.Instance.SendNewScenario(definitionToSet);
        }

        PlayerHasSectionAssigned = false;

        // ReviewSeconds is set to 60 with a read, change and write back of MatchRules, after the
        // send above.
        MatchRules rules = definitionToSet.MatchRules;
        rules.ReviewSeconds = 60;
        definitionToSet.MatchRules = rules;

        Scenario = definitionToSet;
        // An inactive menu skips rebuilding. CheckMenuForPopulation rebuilds when the scramble
        // squadrons menu loads.
        if (gameObject.activeInHierarchy)
        {
            PopulateFromSquadronManager();
            // childCount is the number of old buttons still in the hierarchy this frame, which
            // offsets the new buttons' indexes back to 0.
            RefreshAvailableButtonIndexes(childCount);
        }
        OnScenarioDefinitionChanged?.Invoke(definitionToSet);
    }

    /// <summary>
    /// Returns true when MatchSquadrons is empty.
    /// </summary>
    public bool CheckAllSquadronsContainAircrafts()
    {
        for (int i = 0; i < MatchSquadrons.Count; i++)
        {
            if (MatchSquadrons[i].SquadronAircraft.Count == 0)
            {
                return false;
            }
        }
        return true;
    }

    public void SelectSquadron(int sectionIndex)
    {
        // Tab child i of squadronTabCreator is the button for section i.
        squadronTabCreator.transform.GetChild(sectionIndex).GetComponent<MenuScrambledSquadronSelectionButton>().SelectThisSquadron();
        lastSelectedSection = sectionIndex;
    }

    public MenuScrambledSquadronSelectionButton GetSquadronSelectionButtonByIndex(int sectionIndex)
    {        
        return squadronTabCreator.transform.GetChild(sectionIndex).GetComponent<MenuScrambledSquadronSelectionButton>();
    }

    public void DeactivateCurrentPlaneModel()
    {
        // Does nothing before the first population or when no button is selected.
        if (aircraftModels != null && SelectedButton != null)
        {
            ActiveAircraft.gameObject.SetActive(false);
        }
    }

    public void FillEmptySquadronsWithAI()
    {
        for (int i = 0; i < MatchSquadrons.Count; i++)
        {
            if (MatchSquadrons[i].SquadronAircraft.Count == 0)
            {
                // Assumes MatchSquadrons index i matches tab child i.
                squadronTabCreator.transform.GetChild(i).GetComponent<MenuScrambledSquadronSelectionButton>().GenerateAIScrambledSquadron();
            }
        }
    }

    public void UpdateSection(ScrambleServerManager.SectionMessage message)
    {
        // Applies a section received from the server to the scenario and to its tab button, which
        // then rebuilds its squadron from that definition.
        Scenario.Sections[message.sectionIndex] = message.sectionData;
        GetSquadronSelectionButtonByIndex(message.sectionIndex).Section = message.sectionData;
        GetSquadronSelectionButtonByIndex(message.sectionIndex).UpdateSquadronFromSectionDefinition();
    }

    private void NotifySectionUpdated(ScrambleServerManager.SectionMessage message)
    {
        // Offline play sends nothing.
        if (ScrambleServerManager.Instance.ActiveRoom == null)
        {
            return;
        }

        ScrambleServerManager.Instance.NotifySectionUpdated(message);
    }

    public void StartGame()
    {
        // Empty squadrons are filled with AI before scenario data is gathered, so the published
        // Scenario includes them.
        FillEmptySquadronsWithAI();
        UpdateScenarioData();
        if (ScrambleServerManager.Instance.ActiveRoom != null)
        {
            ScrambleServerManager.Instance.ScrambleSquadronsStartGame();
        }
        else
        {
            scrambleMenu.TransitionToMatch();
        }
    }

    public void ToggleSelfReady()
    {
        ScrambleServerManager.Instance.SendTogglePlayerReadyStatus();
    }

    public void TogglePlayerReadyStatus(int sender)
    {        
        playerListDisplay.TogglePlayerReady(sender);
    }

    public void SendMatchRules()
    {
        ScrambleServerManager.Instance.SendMatchRules(Scenario.MatchRules);
    }

    public void SetMatchRules(MatchRules newRules)
    {
        Scenario.MatchRules = newRules;
        rulesSetter.SetRulesValues(); 
    }

    internal Color GetColorFromPlayer(int id)
    {
        try
        {
            foreach (var item in Scenario.Sections)
            {
                if (item.ControllingPlayerID == id)
                {
                    // Returns the tab colour of the first section this player controls. An id of 0
                    // matches the first uncontrolled section, since 0 marks a section with no
                    // controller.
                    return PaletteManagerSO.GetPaletteViaAirforce(item.Airforce)._menuTabColor.TabColor;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        // Grey is returned when no section matches or when an exception was logged.
        return Color.gray;
    }
}
