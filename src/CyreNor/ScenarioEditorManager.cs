/*
 * Runs the scenario editor mode. While it holds control, it puts the airspace into edit mode,
 * listens for selection changes, and lets the user create, delete and adjust sections of aircraft
 * slots for either air force. Spawned sections are tracked in one list, which is the source for
 * building a ScenarioDefinition to save or run and for tearing everything down on revoke or
 * reload. Loading runs the other way: it clears the airspace and rebuilds sections from a
 * definition. Edits apply to whatever the shared selection controller holds, either one slot or a
 * whole section, and at most one widget is tracked as open at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyreNor.AISystem;
using UnityEngine;

namespace CyreNor
{
    public class ScenarioEditorManager : GameplayManager
    {
        /// <summary>
        /// UI that is shown the written filename after a save and is told when a widget opens or
        /// closes.
        /// </summary>
        [SerializeField] ScenarioEditorUI _scenarioEditorUI;
        [SerializeField] private GameObject _sectionPrefab;
        /// <summary>
        /// Every section the editor has spawned, in creation order. It drives serialization,
        /// teardown and the AllSlots view, so a section must be added here when created and removed
        /// before it is destroyed.
        /// </summary>
        private List<ScenarioEditorSection> _spawnedSections = new List<ScenarioEditorSection>();
        /// <summary>
        /// Airframe choices copied into every saved RAF or Luftwaffe slot as its
        /// AvailablePlaneTypes.
        /// </summary>
        [SerializeField] private List<AirframeType> _availableRAFTypes;
        [SerializeField] private List<AirframeType> _availableLWTypes;

        public List<AirframeType> AvailableRAFTypes => _availableRAFTypes;
        public List<AirframeType> AvailableLWTypes => _availableLWTypes;

        /// <summary>
        /// Selection seen at the previous change, kept so its outlines can be switched off when the
        /// selection moves on.
        /// </summary>
        MonoBehaviour _lastSelectedObject;
        /// <summary>
        /// Always read live from the shared selection controller rather than cached here.
        /// </summary>
        public MonoBehaviour SelectedObject => SelectionTargettingController.Instance.SelectedObject;

        /// <summary>
        /// Match rules of the scenario being edited. They are seeded from the engine defaults on
        /// GrantControl, replaced when a definition is loaded, and written into every definition
        /// built here.
        /// </summary>
        private MatchRules _matchRules;
        public MatchRules MatchRules => _matchRules;

        /// <summary>
        /// The one widget currently open, or null; opening another widget unloads this one first.
        /// </summary>
        ScenarioEditorWidget _lastActiveWidget;

        public List<ScenarioEditorSection> SpawnedSections => _spawnedSections;

        /// <summary>
        /// Filtered copies that are rebuilt on every read.
        /// </summary>
        private List<ScenarioEditorSection> SpawnedRAFSections => _spawnedSections.Where(section => section.AirForceType == AirForceType.RoyalAirForce).ToList();
        private List<ScenarioEditorSection> SpawnedLuftwaffeSections => _spawnedSections.Where(section => section.AirForceType == AirForceType.Luftwaffe).ToList();

        /// <summary>
        /// Flattened list of every slot across all spawned sections, rebuilt on each access in
        /// section order. Changing the returned list does not change the sections.
        /// </summary>
        public List<ScenarioEditorAircraftSlot> AllSlots
        {
            get
            {
                List<ScenarioEditorAircraftSlot> allSlots = new List<ScenarioEditorAircraftSlot>();
                foreach (ScenarioEditorSection section in _spawnedSections)
                {
                    allSlots.AddRange(section.ScenarioEditorAircraftSlots);
                }
                return allSlots;
            }
        }

        /// <summary>
        /// Most recent definition loaded or built. Its ScenarioName is carried into the next
        /// definition that GetScenarioDefinition builds.
        /// </summary>
        ScenarioDefinition _workingScenarioDefinition;

        #region Grant / Revoke

        /// <summary>
        /// Enters edit mode. The default match rules are taken first so that SetAirspaceRadius and
        /// serialization have rules to work on. The selection subscription added here is removed
        /// again by RevokeControl.
        /// </summary>
        public override void GrantControl()
        {
            base.GrantControl();

            _matchRules = ScrambleEngineManager.DefaultMatchRules;

            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Edit);

            SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;

            // Lifts any forced hiding of the navigation grid while editing.
            Navgrid_Base.Instance.SetForceHide(false);

            ScrambleEngineManager.ScrambleCam_Game.SetControlMode(ControlMode.Editor);

            UIMaster.SetVisibilityMode(UIVisibilityMode.All);
        }

        public override void RevokeControl()
        {
            // Leaves edit mode by deactivating the airspace and destroying every spawned section
            // and its slots. The list is cleared after the loop because it cannot be changed while
            // it is being enumerated.
            base.RevokeControl();

            Airspace.SetMode(AirspaceMode.Inactive);
            foreach (ScenarioEditorSection section in _spawnedSections)
            {
                section.Clear();
                Destroy(section.gameObject);
            }
            _spawnedSections.Clear();

            // Unsubscribes so a later selection change does not reach a manager that no longer
            // holds control.
            SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
        }


        /// <summary>
        /// The argument is not read; the new selection is taken from SelectedObject. The previous
        /// selection's outlines go off first, which also unloads any open widget, and then the new
        /// selection's outlines come on.
        /// </summary>
        void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
        {
            if (_lastSelectedObject != null)
            {
                ToggleDeselectedGraphics(_lastSelectedObject);
            }

            ToggleSelectedGraphics(SelectedObject);

            _lastSelectedObject = SelectedObject;
        }

        /// <summary>
        /// For a slot, deletes it through its owning section. For a section, removes it from the
        /// tracking list before destroying it. In both cases the selection is cleared so nothing
        /// points at the destroyed object; any other selection type is ignored.
        /// </summary>
        public void DeleteCurrentSelection()
        {
            if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                ScenarioEditorAircraftSlot targetSlot = (SelectedObject as ScenarioEditorAircraftSlot);

                targetSlot._section.DeleteSlot(targetSlot);

                SelectionTargettingController.Instance.SetSelectedObject(null);
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                ScenarioEditorSection targetSection = (SelectedObject as ScenarioEditorSection);

                _spawnedSections.Remove(targetSection);
                targetSection.Clear();
                UnityEngine.Object.Destroy(targetSection.gameObject);

                SelectionTargettingController.Instance.SetSelectedObject(null);
            }
        }
        #endregion

        #region Scenario Save, Load & Execute

        /// <summary>
        /// A count of zero leaves the editor as it is. Any other count builds a random scenario,
        /// passing the same count for both arguments, and loads it, replacing the current sections.
        /// </summary>
        public void HandleNewScenarioScreenUnitCount(int unitCount)
        {
            if (unitCount == 0)
            {
                return;
            }
            else
            {
                ScenarioDefinition scenario = ScenarioDefinition.GenerateRandomScenario(unitCount, unitCount);

                BuildEditorFromScenarioDefintion(scenario);
            }
        }

        public void LoadScenario(ScenarioDefinition scenarioDefinition)
        {
            BuildEditorFromScenarioDefintion(scenarioDefinition);
        }

        public void HandleSaveSelected(string scenarioName, bool saveToEditor)
        {
            SaveScenario(scenarioName, saveToEditor);
        }

        /// <summary>
        /// The save happens at once; the two-second delay before leaving comes from the coroutine.
        /// </summary>
        public void HandleSaveAndQuitSelected(string scenarioName, bool saveToEditor)
        {
            SaveScenario(scenarioName, saveToEditor);

            StartCoroutine(QuitSoon());
        }

        /// <summary>
        /// Saves at once, then after two seconds starts a match from a freshly built definition.
        /// </summary>
        public void HandleSaveAndRunSelected(string scenarioName, bool saveToEditor)
        {
            SaveScenario(scenarioName, saveToEditor);

            StartCoroutine(QuitAndRunSoon());
        }

        IEnumerator QuitSoon()
        {
            yield return new WaitForSeconds(2);

            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(false);
        }

        /// <summary>
        /// The definition is rebuilt after the wait rather than reused, so the match reflects the
        /// editor's state at that moment. The name set by SaveScenario survives through
        /// _workingScenarioDefinition.
        /// </summary>
        IEnumerator QuitAndRunSoon()
        {
            yield return new WaitForSeconds(2);

            ScrambleEngineManager.LoadMatch(GetScenarioDefinition());
        }

        /// <summary>
        /// Builds the definition, stamps the name on it, writes it to the project folder or to user
        /// storage, and passes the returned filename to the UI. GetScenarioDefinition returns the
        /// working definition, so the name set here also becomes the working name.
        /// </summary>
        void SaveScenario(string scenarioName, bool saveToEditor)
        {
            ScenarioDefinition currentScenarioDefinition = GetScenarioDefinition();

            currentScenarioDefinition.ScenarioName = scenarioName;

            string filename;
            if (saveToEditor)
            {
                filename = ScenarioDefinition.WriteScenarioDefinitionToProjectFolder(currentScenarioDefinition);
            }
            else
            {
                filename = ScenarioDefinition.WriteScenarioDefinitionToUserStorage(currentScenarioDefinition);
            }
            _scenarioEditorUI?.DoFileNameSequence(filename);
        }
        #endregion

        #region Squadrons & Sections


        /// <summary>
        /// UI entry points for each air force; both go through CreateSquadron.
        /// </summary>
        public void CreatSquadronRAF()
        {
            CreateSquadron(AirForceType.RoyalAirForce);
        }

        public void CreateSquadronLW()
        {
            CreateSquadron(AirForceType.Luftwaffe);
        }

        /// <summary>
        /// Spawns a fighter section 400 units above the origin with two default aircraft:
        /// Hurricanes for the RAF, Me109s for the Luftwaffe. The section is initialized before
        /// AddSlot, because AddSlot spawns planes through the section's AirSection. Example: the
        /// first RAF squadron in an empty editor becomes the singleplayer section. A second RAF
        /// squadron does not, and Luftwaffe squadrons are never marked here.
        /// </summary>
        void CreateSquadron(AirForceType airForceType)
        {
            GameObject newSectionGO = Instantiate(_sectionPrefab, 400 * Vector3.up, Quaternion.identity);
            newSectionGO.SetActive(true);

            ScenarioEditorSection newSection = newSectionGO.GetComponent<ScenarioEditorSection>();

            newSection.InitializeFromAirforceType(airForceType, false);

            _spawnedSections.Add(newSection);

            newSection.AddSlot(airForceType == AirForceType.RoyalAirForce ? AirframeType.Hurricane : AirframeType.Me109);
            newSection.AddSlot(airForceType == AirForceType.RoyalAirForce ? AirframeType.Hurricane : AirframeType.Me109);

            // If there is not yet a singleplayer section the first one created is automatically marked SP
            if (airForceType == AirForceType.RoyalAirForce)
            {
                var hasSinleplayerSection = false;
                foreach (var s in _spawnedSections)
                {
                    if (s.IsSingleplayerSection)
                    {
                        hasSinleplayerSection = true;
                        break;
                    }
                }

                if (!hasSinleplayerSection)
                {
                    newSection.IsSingleplayerSection = true;
                }
            }
        }

        public void CreateBomberRAF()
        {
            CreateBomber(AirForceType.RoyalAirForce);
        }
        public void CreateBomberLW()
        {
            CreateBomber(AirForceType.Luftwaffe);
        }

        /// <summary>
        /// Works like CreateSquadron, but the section is initialized as a bomber section, which
        /// InitializeFromAirforceType marks as not playable in multiplayer. The Luftwaffe gets
        /// He111s and the RAF gets Hurricanes, and every spawned aircraft is then flagged IsBomber.
        /// No singleplayer section is assigned here.
        /// </summary>
        void CreateBomber(AirForceType airForceType)
        {
            GameObject newSectionGO = Instantiate(_sectionPrefab, 400 * Vector3.up, Quaternion.identity);
            newSectionGO.SetActive(true);

            ScenarioEditorSection newSection = newSectionGO.GetComponent<ScenarioEditorSection>();

            newSection.InitializeFromAirforceType(airForceType, true);

            _spawnedSections.Add(newSection);

            newSection.AddSlot(airForceType == AirForceType.RoyalAirForce ? AirframeType.Hurricane : AirframeType.He111);
            newSection.AddSlot(airForceType == AirForceType.RoyalAirForce ? AirframeType.Hurricane : AirframeType.He111);

            foreach (ScenarioEditorAircraftSlot slot in newSection.ScenarioEditorAircraftSlots)
            {
                slot.SpawnedAircraft.IsBomber = true;
            }
        }
        #endregion

        /// <summary>
        /// Changes the bounds radius in the working match rules, then rescales and redraws the nav
        /// grid and rebuilds the boundary mesh so the scene matches the new value. An
        /// EscapeBoundsRenderer must exist in the scene.
        /// </summary>
        public void SetAirspaceRadius(float radius)
        {
            _matchRules.BoundsRadius = radius;

            Navgrid_Base.Instance.SetGridScale();
            Navgrid_Base.Instance.UpdateRenderers();

            FindObjectOfType<EscapeBoundsRenderer>().BuildMesh();
        }

        /// <summary>
        /// Clears the flag on every tracked section before setting it on the given one, so at most
        /// one tracked section carries it. The given section is flagged even if it is not in the
        /// list.
        /// </summary>
        public void SetSectionAsSinglePlayerSection(ScenarioEditorSection singlePlayerSection)
        {
            foreach (var s in _spawnedSections)
            {
                s.IsSingleplayerSection = false;
            }

            singlePlayerSection.IsSingleplayerSection = true;
        }

        /// <summary>
        /// Called once an edit finishes. It reruns InitializeStates on the aircraft of the selected
        /// section or slot, skipping null slots and aircraft, then broadcasts to the UI. With any
        /// other selection nothing happens, including no broadcast.
        /// </summary>
        public void CompleteSelectionAdjustment()
        {
            if (SelectedObject is ScenarioEditorSection)
            {
                foreach (ScenarioEditorAircraftSlot slot in (SelectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots)
                {
                    if (slot != null)
                    {
                        if (slot.SpawnedAircraft != null)
                        {
                            slot.SpawnedAircraft.InitializeStates();
                        }
                    }
                }
                UIMaster.BroadcastChanges();
            }
            else if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                ScenarioEditorAircraftSlot targetSlot = (SelectedObject as ScenarioEditorAircraftSlot);

                if (targetSlot != null)
                {
                    if (targetSlot.SpawnedAircraft != null)
                    {
                        targetSlot.SpawnedAircraft.InitializeStates();
                    }
                }

                UIMaster.BroadcastChanges();
            }
        }


        #region Widgets

        /// <summary>
        /// Only one widget is tracked. Any open widget is revoked and hidden before the new one is
        /// shown and given control of the current selection.
        /// </summary>
        public void ActivateWidget(ScenarioEditorWidget widget)
        {
            //check whether there's a widget open that we need to tidy away
            if (_lastActiveWidget != null)
            {
                UnloadWidget(_lastActiveWidget);
            }

            //else, open the tool
            _scenarioEditorUI.HandleWidgetEnabled();

            widget.gameObject.SetActive(true);
            widget.GrantControl(SelectedObject);

            _lastActiveWidget = widget;
        }

        /// <summary>
        /// Closing a widget counts as finishing an edit, so the selection's aircraft states are
        /// reinitialized through CompleteSelectionAdjustment.
        /// </summary>
        public void DeactivateWidget(ScenarioEditorWidget widget)
        {
            _scenarioEditorUI.HandleWidgetDisabled();
            UnloadWidget(widget);

            CompleteSelectionAdjustment();

            _lastActiveWidget = null;
        }

        void UnloadWidget(ScenarioEditorWidget widget)
        {
            widget.RevokeControl();
            widget.gameObject.SetActive(false);
        }

        #endregion

        #region Section & Slot Serializn

        /// <summary>
        /// Serializes the editor into a new definition: one section definition per tracked section,
        /// and for each slot its airframe, transform, airspeed ratio, pilot, drone overrides,
        /// visible states and AI settings. Every slot must have a spawned aircraft. The name, match
        /// rules, atmospherics preset and ship seed are added at the end, and the result replaces
        /// the working definition before it is returned.
        /// </summary>
        public ScenarioDefinition GetScenarioDefinition()
        {
            ScenarioDefinition scenarioDefinition = new ScenarioDefinition();

            scenarioDefinition.Sections = new List<ScenarioSectionDefinition>();

            foreach (ScenarioEditorSection section in _spawnedSections)
            {
                ScenarioSectionDefinition ssDef = new ScenarioSectionDefinition
                {
                    Airforce = section.AirForceType,
                    PlaneSlots = new List<ScenarioAirplaneSlotDefinition>(),

                    SquadronID = section.SectionID,
                    IsPlayableInMultiplayer = section.PlayableInMultiplayer,
                    IsSinglePlayerSection = section.IsSingleplayerSection,
                };

                foreach (ScenarioEditorAircraftSlot slot in section.ScenarioEditorAircraftSlots)
                {
                    ScenarioAirplaneSlotDefinition aspSlotDef = new ScenarioAirplaneSlotDefinition
                    {
                        DefaultPlane = slot.AirFrameType,
                        Position = slot.transform.position,
                        Orientation = slot.transform.rotation,
                        AirspeedRatio = slot.SpawnedAircraft.GetAirspeedRatio(),

                        PilotDef = slot.SpawnedAircraft._pilot.ToDefinition(),
                        FlyAsDrone = slot.SpawnedAircraft._botOverride_FlyAsDrone,
                        DroneFlightType = slot.SpawnedAircraft._botOverride_DroneFlightType,

                        InitialAircraftGameplayStates = slot.SpawnedAircraft._visibleStates,

                        AIPlayerPersonalityName = slot.SpawnedAircraft.AIPersonality.name,

                        AIDifficulty = slot.SpawnedAircraft.DefaultAIDifficulty,

                        AIShowTruth = slot.SpawnedAircraft.DefaultShowTruthStatus,
                    };

                    // A new list for each slot, filled from that air force's available types.
                    aspSlotDef.AvailablePlaneTypes = new List<AirframeType>((section.AirForceType == AirForceType.RoyalAirForce ? AvailableRAFTypes : AvailableLWTypes).ToArray());

                    ssDef.PlaneSlots.Add(aspSlotDef);
                }

                scenarioDefinition.Sections.Add(ssDef);
            }

            // Carries the previous name forward, since the section data above has none.
            if (_workingScenarioDefinition != null)
            {
                scenarioDefinition.ScenarioName = _workingScenarioDefinition.ScenarioName;
            }

            scenarioDefinition.MatchRules = _matchRules;
            scenarioDefinition.AtmosphericsPresetName = PersistentSingleton<AtmosphericsManager>.Instance.ActivePresetName;
            scenarioDefinition.ShipManagerSeed = ShipManager.Instance.CurrentSeed;
            _workingScenarioDefinition = scenarioDefinition;
            return _workingScenarioDefinition;
        }

        /// <summary>
        /// Replaces the editor's contents. It clears the airspace and all sections first, adopts
        /// the definition's match rules, then spawns one section per section definition. Each
        /// section is placed at the origin and then moved by its initializer to its first slot's
        /// position.
        /// </summary>
        public void BuildEditorFromScenarioDefintion(ScenarioDefinition scenarioDefinition)
        {
            ClearEditorAirspace();
            _workingScenarioDefinition = scenarioDefinition;

            _matchRules = scenarioDefinition.MatchRules;

            foreach (ScenarioSectionDefinition sectionDef in scenarioDefinition.Sections)
            {
                GameObject newSectionGO = Instantiate(_sectionPrefab, Vector3.zero, Quaternion.identity);
                newSectionGO.SetActive(true);

                ScenarioEditorSection newSection = newSectionGO.GetComponent<ScenarioEditorSection>();
                newSection.InitializeFromScenarioSectionDefinition(sectionDef);

                _spawnedSections.Add(newSection);
            }


            // Camera and airspace are put back into editor mode after loading.
            ScrambleEngineManager.ScrambleCam_Game.SetControlMode(ControlMode.Editor);
            ScrambleEngineManager.SetAirspaceMode(AirspaceMode.Edit);
        }

        /// <summary>
        /// Captures what is currently in the airspace as a definition and rebuilds the editor from
        /// it.
        /// </summary>
        public void BuildEditorFromAirspace()
        {
            ScenarioDefinition workingScenario = ScenarioDefinition.ScenarioDefFromVisibleStates();

            BuildEditorFromScenarioDefintion(workingScenario);
        }

        /// <summary>
        /// Removes outlines from the deselected section's slots or from the deselected slot. Any
        /// open widget is unloaded first.
        /// </summary>
        void ToggleDeselectedGraphics(object deselectedObject)
        {
            //turn off appropriate outlines
            if (_lastActiveWidget != null)
            {
                UnloadWidget(_lastActiveWidget);
            }

            if (deselectedObject is ScenarioEditorSection)
            {
                foreach (ScenarioEditorAircraftSlot slot in (deselectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots)
                {
                    slot.ToggleOutline(false);
                }
            }
            else if (deselectedObject is ScenarioEditorAircraftSlot)
            {
                (deselectedObject as ScenarioEditorAircraftSlot).ToggleOutline(false);
            }
        }

        /// <summary>
        /// Turns outlines on for every slot of a selected section, or for a single selected slot.
        /// </summary>
        void ToggleSelectedGraphics(object selectedObject)
        {
            if (selectedObject is ScenarioEditorSection)
            {
                foreach (ScenarioEditorAircraftSlot slot in (selectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots)
                {
                    slot.ToggleOutline(true);
                }
            }
            else if (selectedObject is ScenarioEditorAircraftSlot)
            {
                (selectedObject as ScenarioEditorAircraftSlot).ToggleOutline(true);
            }
        }

        /// <summary>
        /// Clears the airspace itself as well as the editor's sections. Unlike RevokeControl, it
        /// leaves the airspace mode unchanged.
        /// </summary>
        public void ClearEditorAirspace()
        {
            Airspace.Instance().ClearAirspace();

            foreach (ScenarioEditorSection section in _spawnedSections)
            {
                section.Clear();
                Destroy(section.gameObject);
            }
            _spawnedSections.Clear();
        }
        #endregion


        /// <summary>
        /// Selects the first slot of the first section, or the section itself when it has no slots.
        /// Does nothing when there are no sections.
        /// </summary>
        void TryAndSelectSomething()
        {
            if (_spawnedSections != null)
            {
                if (_spawnedSections.Count > 0)
                {
                    if (_spawnedSections[0].ScenarioEditorAircraftSlots.Count > 0)
                    {
                        SelectionTargettingController.Instance.SetSelectedObject(_spawnedSections[0].ScenarioEditorAircraftSlots[0]);
                    }
                    else
                    {
                        SelectionTargettingController.Instance.SetSelectedObject(_spawnedSections[0]);
                    }
                }
            }
        }

        /// <summary>
        /// For an RAF slot or section, logs an error and returns before anything else.
        /// </summary>
        void HandleToggleBomberStatusSelected()
        {
            if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                if ((SelectedObject as ScenarioEditorAircraftSlot)._section.AirForceType == AirForceType.RoyalAirForce)
                {
                    Debug.LogError("RAF doesn't have any bomber aircraft");
                    return;
                }
                if ((SelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft.IsBomber)
                {
                    var airframeType = SelectedSection.Section._AirframeType;
                }
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                if ((SelectedObject as ScenarioEditorSection).AirForceType == AirForceType.RoyalAirForce)
                {
                    Debug.LogError("RAF doesn't have any bomber aircraft");
                    return;
                }
                bool currentlyBomberSection = (SelectedObject as ScenarioEditorSection).ScenarioEditorAircraftSlots.Where(slot => slot.SpawnedAircraft.IsBomber == true).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Adds the trait's loaded definition to the selected slot's pilot, or to every pilot in
        /// the selected section.
        /// </summary>
        public void HandleTraitSelected(PilotTrait traitSelected)
        {
            if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                (SelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft._pilot.AddTrait(traitSelected.LoadedDefinition);
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                foreach (var slot in SelectedSection.ScenarioEditorAircraftSlots)
                {
                    slot.SpawnedAircraft._pilot.AddTrait(traitSelected.LoadedDefinition);
                }
            }
        }

        /// <summary>
        /// Turns on drone flight with the given behaviour for the selected slot or for every slot
        /// of the selected section.
        /// </summary>
        void HandleSetDroneBehaviourSelected(DroneFlightType droneFlightType)
        {
            if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                (SelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft._botOverride_FlyAsDrone = true;
                (SelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft._botOverride_DroneFlightType = droneFlightType;
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                foreach (var slot in SelectedSection.ScenarioEditorAircraftSlots)
                {
                    slot.SpawnedAircraft._botOverride_FlyAsDrone = true;
                    slot.SpawnedAircraft._botOverride_DroneFlightType = droneFlightType;
                }
            }
        }

        /// <summary>
        /// Maps a speed onto an airspeed ratio against a fixed 300; for example, 150 gives 0.5. The
        /// float divisor keeps the integer speed from truncating to zero. The ratio applies to the
        /// selected slot or to every slot of the selected section.
        /// </summary>
        void HandleSetAircraftSpeedSelected(int speed)
        {
            if (SelectedObject is ScenarioEditorAircraftSlot)
            {
                float maxSpeed = 300;
                float ratio = speed / maxSpeed;
                (SelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft.SetAirspeedRatio(ratio);
            }
            else if (SelectedObject is ScenarioEditorSection)
            {
                float maxSpeed = 300;
                float ratio = speed / maxSpeed;
                foreach (var item in SelectedSection.ScenarioEditorAircraftSlots)
                {
                    item.SpawnedAircraft.SetAirspeedRatio(ratio);

                }
            }
        }

        /// <summary>
        /// Section that owns the current selection: the section itself, a slot's parent section, or
        /// null for anything else.
        /// </summary>
        ScenarioEditorSection SelectedSection
        {
            get
            {
                if (SelectedObject is ScenarioEditorSection)
                {
                    return SelectedObject as ScenarioEditorSection;
                }
                else if (SelectedObject is ScenarioEditorAircraftSlot)
                {
                    return (SelectedObject as ScenarioEditorAircraftSlot)._section;
                }
                return null;
            }
        }
    }
}
