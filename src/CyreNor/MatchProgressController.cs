/*
 * Builds one status icon per aircraft in the airspace, sorts the icons into friendly and enemy
 * fighter and bomber containers, and keeps them and the optional objective panels in step with the
 * simulation. SetAirspaceMode drives the lifecycle. Initialize clears the old icons, creates new
 * ones, refreshes them and sets _initializationComplete, and after that Preview and Review only
 * refresh. Inactive or Edit mode, or the active gameplay manager unloading, clears that flag so
 * the next Preview or Review rebuilds. Icons are tracked in two tables keyed by AirspaceID, and
 * both the refresh pass and selection highlighting look icons up there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class MatchProgressController : UIBaseObject
    {
        [Header("Options")]
        [SerializeField]
		bool _opt_displayObjectives = false;

        [Header("Object References")]
        [SerializeField] List<GameObject> _graphicsToEnable;
        [SerializeField] private ObjectiveDisplay _objectiveDisplay_Prefab = null;
        [SerializeField] private MatchProgressEntry _matchProgressFighterIcon=null;
        [SerializeField] private MatchProgressEntry _matchProgressBomberIcon = null;
        [SerializeField] private Transform _matchProgressRAFFightersContainer = null;
        [SerializeField] private Transform _matchProgressRAFBombersContainer = null;
        [SerializeField] private Transform _gameOverRAFFightersContainer = null;
        [SerializeField] private Transform _gameOverRAFBombersContainer = null;
        [SerializeField] private Transform _preMatchRAFFightersContainer = null;
        [SerializeField] private Transform _preMatchRAFBombersContainer = null;
        [SerializeField] private Image _ref_airforceIcon_Friendly = null;

        [SerializeField] private Transform _matchProgressLWFightersContainer = null;
        [SerializeField] private Transform _matchProgressLWBombersContainer = null;
        [SerializeField] private Transform _gameOverLWFightersContainer = null;
        [SerializeField] private Transform _gameOverLWBombersContainer = null;
        [SerializeField] private Transform _preMatchLWFightersContainer = null;
        [SerializeField] private Transform _preMatchLWBombersContainer = null;
        [SerializeField] private Image _ref_airforceIcon_Enemy = null;

        [SerializeField] private Transform _rafObjectivesContainer = null;
        [SerializeField] private Transform _lwObjectivesContainer = null;

        /// <summary>
        /// Icons for the player's side, keyed by AirspaceID. Despite the RAF name, it holds
        /// whichever force the player's first section belongs to. Dictionary.Add throws on a
        /// repeated key, so IDs must be unique within one build.
        /// </summary>
        Dictionary<int, MatchProgressEntry> _RAFSummaryEntries = new Dictionary<int, MatchProgressEntry>();
        /// <summary>
        /// Icons for the side opposing the player, keyed the same way.
        /// </summary>
        Dictionary<int, MatchProgressEntry> _LWSummaryEntries = new Dictionary<int, MatchProgressEntry>();
        List<ObjectiveDisplay> _objectiveDisplay_List = new List<ObjectiveDisplay>();
        /// <summary>
        /// Set only by Initialize. While false, Preview and Review rebuild instead of refreshing.
        /// </summary>
        bool _initializationComplete = false;
        bool _displaying = false;

        /// <summary>
        /// The icon currently marked as selected, kept so it can be unmarked when the selection
        /// moves. It is null when nothing is marked.
        /// </summary>
        MatchProgressEntry _lastSelectedEntry;

        protected override void Start()
        {
            base.Start();
            // Unloading the gameplay manager makes the icons stale, so the next Preview or Review
            // rebuilds them.
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded += ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }

        private void ScrambleEngineManager_OnActiveGameplayManagerUnloaded()
        {
            _initializationComplete = false;
        }

        public override void SetAirspaceMode(AirspaceMode mode)
        {
            // Observe always rebuilds, Preview and Review reuse existing icons when they can, and
            // Inactive and Edit only mark them stale. The stale icon objects stay in place until
            // the next Initialize destroys them.
            switch (mode)
            {
                case AirspaceMode.Observe:
                    Initialize();
                    break;
                case AirspaceMode.Preview:
                case AirspaceMode.Review:
                    if (_initializationComplete)
                    {
                        UpateObjectivesAndIcons();
                    }
                    else
                    {
                        Initialize();
                    }
                    break;
                case AirspaceMode.Inactive:
                case AirspaceMode.Edit:
                    _initializationComplete = false;
                    break;
            }

            base.SetAirspaceMode(mode);
        }

        private void Initialize()
        {
            // Order matters here. Old icons are destroyed and the tables emptied first, so the Add
            // calls in the build cannot hit a leftover key. The new icons then get their first
            // status pass before the flag is set.
            ClearAircraftIcons();
            CreateAndUpdateAircraftIcons();
            UpateObjectivesAndIcons();
            _initializationComplete = true;
        }

        public override void UpdateRenderers()
        {
            // Visibility is the inverse of the base hiding state, and every graphic in
            // _graphicsToEnable follows it. When the panel becomes visible, the current selection
            // is applied again so the marked icon matches it.
            _displaying = !_state_Hiding;

            foreach (GameObject g in _graphicsToEnable)
            {
                g.SetActive(_displaying);
            }

            if(_displaying)
            {
                HandleSelectedObjectChanged(_selectedObject);
            }
        }

        private void ClearAircraftIcons()
        {
            // Unity defers Destroy until the end of the frame, but the tables are emptied right
            // after, so no later lookup returns an icon that is about to go.
            foreach (KeyValuePair<int, MatchProgressEntry> pair in _RAFSummaryEntries)
            {
                GameObject.Destroy(pair.Value.gameObject);
            }
            foreach (KeyValuePair<int, MatchProgressEntry> pair in _LWSummaryEntries)
            {
                GameObject.Destroy(pair.Value.gameObject);
            }
            _RAFSummaryEntries.Clear();
            _LWSummaryEntries.Clear();
        }


        /// <summary>
        /// Rebuilds icons relative to the player's side. The force of the player's first section is
        /// friendly, and the enemy is derived from it: Royal Air Force gives Luftwaffe and the
        /// reverse, while any other value leaves the enemy Unknown. MySections[0] is read without a
        /// count check, so the player needs at least one section. The tables are added to without
        /// being cleared, so the caller clears them first, as Initialize does.
        /// </summary>
        public void CreateAndUpdateAircraftIcons()
        {
            foreach (AirSection section in Airspace.AllSections())
            {
                section.SortPlanes();
            }

            List<Aircraft> planes = Airspace.AllPlanes();

            AirForceType friendlyForceType = ScrambleEngineManager.PlayerModel.MainPlayer().MySections[0]._AirForce;
            AirForceType enemyForceType = AirForceType.Unknown;
            switch (friendlyForceType)
            {
                case AirForceType.RoyalAirForce: 
                    enemyForceType = AirForceType.Luftwaffe;
                    break;
                case AirForceType.Luftwaffe:
                    enemyForceType = AirForceType.RoyalAirForce;
                    break;
            }

            // Update the squadron icons depending on the player's squadron
            Sprite friendlyForceSprite = PrefabLibrary.GetAirforceIcon(friendlyForceType);
            Sprite enemyForceSprite = PrefabLibrary.GetAirforceIcon(enemyForceType);
            _ref_airforceIcon_Friendly.sprite = friendlyForceSprite;
            _ref_airforceIcon_Enemy.sprite = enemyForceSprite;

            // Bombers swap in the bomber prefab. Player-side planes go to the RAF-named containers
            // and every other plane to the LW-named ones, so placement follows side, not actual
            // force.
            foreach (Aircraft plane in planes)
            {
                MatchProgressEntry prefabToUse = _matchProgressFighterIcon;
                Transform parentContainer = null;

                if (plane.info.airForce == friendlyForceType)
                {
                    if (plane.IsBomber)
                    {
                        prefabToUse = _matchProgressBomberIcon;
                        parentContainer = _matchProgressRAFBombersContainer;
                    }
                    else
                    {
                        parentContainer = _matchProgressRAFFightersContainer;
                    }
                }
                else
                {
                    if (plane.IsBomber)
                    {
                        prefabToUse = _matchProgressBomberIcon;
                        parentContainer = _matchProgressLWBombersContainer;
                    }
                    else
                    {
                        parentContainer = _matchProgressLWFightersContainer;
                    }
                }


                MatchProgressEntry entry = Instantiate(prefabToUse, parentContainer);
                Sprite sprite = PrefabLibrary.GetAircraftSprite(plane.info.airframeType);
                Color color = plane.MyPalette._planningTrailColors.ProjectionLineColor;
                entry.BaseImage.sprite = sprite;
                entry.BaseImage.color = color;
                // Setting MyAircraft also fills in the pilot name and gives the icon its aircraft
                // for status updates and clicks.
                entry.MyAircraft = plane;

                // A plane that is neither friendly nor enemy gets an icon but no table entry. For
                // example, when the enemy type is Unknown, every non-friendly plane is in this
                // position, and later refreshes and selection do not reach those icons.
                if (plane.info.airForce == friendlyForceType)
                {
                    _RAFSummaryEntries.Add(plane.info.AirspaceID, entry);
                }
                else if (plane.info.airForce == enemyForceType)
                {
                    _LWSummaryEntries.Add(plane.info.AirspaceID, entry);
                }

                UpdateSingleAircraftIcon(entry, plane);
            }

            if (_opt_displayObjectives) PopulateObjectiveDisplays();
        }

        /// <summary>
        /// Builds icons into containers supplied by the caller, splitting by actual force: Royal
        /// Air Force planes go to the raf containers and all others to the lw ones. It clears the
        /// tracked icons first. The icons it creates are tinted with each plane's player bar colour
        /// and are not added to the lookup tables.
        /// </summary>
        public void CreateAndUpdateAircraftIcons(Transform rafFightersContainer, Transform rafBombersContainer, Transform lwFightersContainer, Transform lwBombersContainer)
        {
            ClearAircraftIcons();

            foreach (AirSection section in Airspace.AllSections())
            {
                section.SortPlanes();
            }

            List<Aircraft> planes = Airspace.AllPlanes();

            foreach (Aircraft plane in planes)
            {
                MatchProgressEntry prefabToUse = _matchProgressFighterIcon;
                Transform parentContainer;

                if (plane.info.airForce == AirForceType.RoyalAirForce)
                {
                    if (plane.IsBomber)
                    {
                        prefabToUse = _matchProgressBomberIcon;
                        parentContainer = rafBombersContainer;
                    }
                    else
                    {
                        parentContainer = rafFightersContainer;
                    }
                }
                else
                {
                    if (plane.IsBomber)
                    {
                        prefabToUse = _matchProgressBomberIcon;
                        parentContainer = lwBombersContainer;
                    }
                    else
                    {
                        parentContainer = lwFightersContainer;
                    }
                }

                MatchProgressEntry newRedUIBlock = Instantiate(prefabToUse, parentContainer);
                Sprite sprite = PrefabLibrary.GetAircraftSprite(plane.info.airframeType);
                Color color = plane.MyPalette._playerBarColor.BarColor;
                newRedUIBlock.BaseImage.sprite = sprite;
                newRedUIBlock.BaseImage.color = color;

                UpdateSingleAircraftIcon(newRedUIBlock, plane);
            }

            if (_opt_displayObjectives) PopulateObjectiveDisplays();
        }

        /// <summary>
        /// Rebuilds the objective panels from the current scenario. Existing displays are destroyed
        /// and the list emptied, then one display is created per objective under its faction's
        /// container. Only Royal Air Force and Luftwaffe factions have a container, so objectives
        /// of any other faction are skipped.
        /// </summary>
        public void PopulateObjectiveDisplays()
        {
            List<AirforceObjectives> airforceObjectives = ScrambleEngineManager.CurrentScenario.FactionsObjectives;

            // Clear the old display
            for (int i = _objectiveDisplay_List.Count - 1; i > -1; i--)
            {
                Destroy(_objectiveDisplay_List[i].gameObject);
            }
            _objectiveDisplay_List.Clear();

            foreach (AirforceObjectives faction in airforceObjectives)
            {
                Transform container = null;
                if (faction.Airforce == AirForceType.RoyalAirForce) container = _rafObjectivesContainer;
                else if (faction.Airforce == AirForceType.Luftwaffe) container = _lwObjectivesContainer;

                if (container != null)
                {
                    foreach (Objective objective in faction.Objectives)
                    {
                        ObjectiveDisplay displayInstance = Instantiate<ObjectiveDisplay>(_objectiveDisplay_Prefab, container);
                        displayInstance.SetObjective(objective, faction.Airforce);
                        _objectiveDisplay_List.Add(displayInstance);
                    }
                }
            }
        }

        /// <summary>
        /// The refresh pass used by Preview and Review once initialized. Objective text is
        /// recomputed, and only the panel for the player's side stays visible: the RAF panel if the
        /// first section is Royal Air Force, otherwise the LW panel. With no sections, both panels
        /// keep their current visibility. Each tracked icon then looks its plane up again by ID and
        /// applies its pilot status.
        /// </summary>
        public void UpateObjectivesAndIcons()
        {
            if (_opt_displayObjectives)
            {
                for (int i = 0; i < _objectiveDisplay_List.Count; i++)
                {
                    _objectiveDisplay_List[i].UpdateDisplay();
                }

                if (ScrambleEngineManager.PlayerModel.MainPlayer().MySections.Count > 0)
                {
                    if (ScrambleEngineManager.PlayerModel.MainPlayer().MySections[0]._AirForce == AirForceType.RoyalAirForce)
                    {
                        _rafObjectivesContainer.gameObject.SetActive(true);
                        _lwObjectivesContainer.gameObject.SetActive(false);
                    }
                    else
                    {
                        _rafObjectivesContainer.gameObject.SetActive(false);
                        _lwObjectivesContainer.gameObject.SetActive(true);
                    }
                }
            }

            foreach (KeyValuePair<int, MatchProgressEntry> pair in _RAFSummaryEntries)
            {
                UpdateSingleAircraftIcon(pair.Value, Airspace.GetPlaneByID(pair.Key));
            }
            foreach (KeyValuePair<int, MatchProgressEntry> pair in _LWSummaryEntries)
            {
                UpdateSingleAircraftIcon(pair.Value, Airspace.GetPlaneByID(pair.Key));
            }
        }

        /// <summary>
        /// Change the visual state of a pilot's status in the planning UI.
        /// </summary>
        /// <param name="entry">The UI element representing the pilot and his plane.</param>
        /// <param name="aircraftData">The plane involved.</param>
        public void UpdateSingleAircraftIcon(MatchProgressEntry entry, Aircraft aircraftData)
        {
            // The overlay follows the pilot's in-play state from the simulation. The entry ignores
            // the call if it has no aircraft assigned.
            entry.SetVisualStatus(aircraftData._simStates.GetPilotInPlay);
        }

        /// <summary>
        /// Searches the friendly table first, then the enemy table, by AirspaceID.
        /// Returns null when no icon exists.
        /// </summary>
        public MatchProgressEntry GetEntryForAircraft(Aircraft planeToRetrieve)
        {
            // planeToRetrieve must not be null, because its ID is read. retVal ends up null when
            // neither table has the ID, since TryGetValue sets it to default on a miss.
            MatchProgressEntry retVal = null;

            if (!_RAFSummaryEntries.TryGetValue(planeToRetrieve.info.AirspaceID, out retVal))
            {
                _LWSummaryEntries.TryGetValue(planeToRetrieve.info.AirspaceID, out retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Selecting an aircraft, or a scenario editor slot through the aircraft it spawned, moves
        /// the highlight. Any other selected object, including null, leaves the current highlight
        /// alone.
        /// </summary>
        private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
        {
            // Is it an aircraft that's selected
            if (newlySelectedObject is Aircraft)
            {
                OnAircraftSelected(newlySelectedObject as Aircraft);
            }
            // Is it an aircraft in the scenario editor?
            else if (newlySelectedObject is ScenarioEditorAircraftSlot)
            {
                OnAircraftSelected((newlySelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
            }
        }

        /// <summary>
        /// Only one icon is marked at a time. The previous icon is unmarked before the lookup, so
        /// selecting a plane that has no icon leaves nothing marked.
        /// </summary>
        private void OnAircraftSelected(Aircraft newlySelectedAircraft)
        {
            if (_lastSelectedEntry != null)
            {
                _lastSelectedEntry.Deselect();
            }

            _lastSelectedEntry = GetEntryForAircraft(newlySelectedAircraft);

            if(_lastSelectedEntry != null)
            {
                _lastSelectedEntry.Select();
            }
        }

    }
}
