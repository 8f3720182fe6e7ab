/*
 * Drives the main-menu squadron screen: it builds one tab per squadron from SquadronManager, and
 * shows the selected squadron's aircraft and pilot in info panels. It also swaps the matching 3D
 * aircraft model into view and opens and closes the customisation, pilot-trait, hiring and
 * squadron-creation windows. Selection lives in three indexes (squadron, aircraft, pilot). Their
 * property setters wrap the value, refresh the text panels and raise static change events, and the
 * aircraft setter also calls ChangePlane. squadronDataList is filled by CreateSquadronTabs and
 * must be set before any index property or data accessor is used. Window switches close the open
 * window, then wait its animation duration before opening the next one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Shapes;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace CyreNor
{
    /// <summary>
    /// This monoBehaviour facilitates all the squadron management in the main menu once the player has already picked a squadron.
    /// Function includes pilot management and aircraft usage management
    /// </summary>
    public class MenuSquadronManagement : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Single instance; the Instance getter falls back to searching the scene when Awake has
        /// not set it yet.
        /// </summary>
        private static MenuSquadronManagement instance;
        /// <summary>
        /// Index into the model list of the current air-force group; -1 means no model has been
        /// shown yet, so ChangePlane skips disabling one.
        /// </summary>
        private int currentActiveAircraftModel;
        /// <summary>
        /// Whether the selected aircraft model should be visible; ChangePlane reads it so a model
        /// swapped in while hidden stays hidden.
        /// </summary>
        private bool renderingPlanes = true;
        private int squadronIndex = 0;
        private int aircraftIndex = 0;
        private int pilotIndex = 0;
        private List<SquadronData> squadronDataList;
        /// <summary>
        /// Outer index is the model group (child 0 or child 1 of this transform); inner index is
        /// the model's position under that group, as filled in Awake.
        /// </summary>
        private List<List<SimpleCustomisationManager>> aircraftModels;

        /// <summary>
        /// Tab currently drawn in the highlighted colour; null until the first tab click.
        /// </summary>
        private Button highlightedSquadronTab;

        public ScrambleWindowManager customisationWindow;

        [SerializeField] private ScrambleWindowManager mainWindow;
        [SerializeField] private Transform squadronTabsContainer;
        [SerializeField] private Button squadronTabPrefab;
        [SerializeField] private TextMeshProUGUI squadronCurrentNumberText;
        [SerializeField] private UnityEngine.UI.Image squadronIconImage;
        [SerializeField] private Sprite RAFIconSprite;
        [SerializeField] private Sprite LWIconSprite;
        [SerializeField] private Color highlightedColorTab;
        [SerializeField] private Color unhighlightedColorTab;

        [SerializeField] private ScrambleWindowManager createSquadronWindow;

        [SerializeField] private ScrambleWindowManager pilotHiringWindow;

        [SerializeField] private ScrambleWindowManager pilotTraitWindow;
        [SerializeField] private TextMeshProUGUI pilotTraitSpareTraitPointsText;

        [SerializeField] private GameObject listedViewAircraftEntryPrefab;
        [SerializeField] private GameObject listedViewPilotEntryPrefab;
        [SerializeField] private Transform listedViewEntryContainer;

        /// <summary>
        /// Raised by the PilotIndex setter after the pilot panel has been refilled.
        /// </summary>
        public static Action OnPilotChanged;
        /// <summary>
        /// Raised by the AircraftIndex setter after the aircraft panel is refilled and before the
        /// model is swapped.
        /// </summary>
        public static Action OnPlaneChanged;

        [Header("Aircraft info")]

        [SerializeField] private ScrambleWindowManager aircraftInfoWindow;
        [SerializeField] private TextMeshProUGUI aircraftCurrentNumberText;

        [SerializeField] private TextMeshProUGUI aircraftSerialNumberText;
        [SerializeField] private TextMeshProUGUI aircraftSquadronIDText;
        [SerializeField] private TextMeshProUGUI aircraftStatusText;
        [SerializeField] private TextMeshProUGUI aircraftCurrentPilotText;
        [SerializeField] private TextMeshProUGUI aircraftTimeToRepairText;
        [SerializeField] private TextMeshProUGUI aircraftAirframeTypeText;

        [Header("Pilot info")]

        [SerializeField] private ScrambleWindowManager pilotInfoWindow;
        [SerializeField] private TextMeshProUGUI pilotCurrentNumberText;

        [SerializeField] private TextMeshProUGUI pilotNameText;
        [SerializeField] private TextMeshProUGUI pilotNationalityText;
        [SerializeField] private TextMeshProUGUI pilotKillsText;
        [SerializeField] private TextMeshProUGUI pilotSortiesText;
        [SerializeField] private TextMeshProUGUI pilotAssignedAircraftText;
        [SerializeField] private TextMeshProUGUI pilotRankText;
        [SerializeField] private TextMeshProUGUI pilotSortiesUntilNextRankText;
        [SerializeField] private TextMeshProUGUI pilotTotalDamageDealtText;
        [SerializeField] private TextMeshProUGUI pilotSkillText;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Indexes the outer list by the squadron's AirForce cast to int, so that cast has to match
        /// the group order built in Awake. It throws while currentActiveAircraftModel is still -1.
        /// </summary>
        public SimpleCustomisationManager ActiveAircraftModel => aircraftModels[(int)squadronDataList[SquadronIndex].AirForce][currentActiveAircraftModel];
        public static MenuSquadronManagement Instance
        {
            get
            {
                if (instance == null)
                {
                    // Lazy lookup for callers that run before this component's Awake.
                    instance = FindObjectOfType<MenuSquadronManagement>();
                }
                return instance;
            }
            set { instance = value; }
        }

        public int AircraftIndex
        {
            get
            {
                return aircraftIndex;
            }
            // Wraps the value so Next/Previous cycle through the squadron's aircraft: with 4
            // aircraft, stepping back from 0 gives -1, which becomes 3, and stepping forward from
            // 3 gives 4 % 4 = 0. The callers shown set 0 or step by one. A squadron with no
            // aircraft makes the modulo throw DivideByZeroException.
            set
            {
                aircraftIndex = value;
                if (aircraftIndex == -1)
                {
                    aircraftIndex = squadronDataList[SquadronIndex].SquadronAircraft.Count - 1;
                }
                aircraftIndex %= squadronDataList[SquadronIndex].SquadronAircraft.Count;
                var newAircraftData = GetSelectedAircraftData();
                FillAircraftDataContainer(newAircraftData);
                OnPlaneChanged?.Invoke();
                // RAF squadrons take models from group 0 and all others from group 1; the airframe
                // type picks the model inside that group.
                ChangePlane(squadronDataList[SquadronIndex].AirForce == AirForceType.RoyalAirForce, GetModelIndexFromAirframeType(newAircraftData.airframeType));
            }
        }

        /// <summary>
        /// Maps an airframe to its model's position inside its air-force group, so the child order
        /// under each group must follow it. For example, RAF: Spitfire 0, Hurricane 1, Gladiator 2,
        /// Defiant 3; other side: Me110 0, Me109 1, Stuka 2. Unlisted types fall back to 0.
        /// </summary>
        int GetModelIndexFromAirframeType(AirframeType airframeType)
        {
            switch (airframeType)
            {
                case AirframeType.Me109:
                    return 1;
                case AirframeType.Me110:
                    return 0;
                case AirframeType.Spitfire:
                    return 0;
                case AirframeType.Hurricane:
                    return 1;
                case AirframeType.Defiant:
                    return 3;
                case AirframeType.Gladiator:
                    return 2;
                case AirframeType.Stuka:
                    return 2;
                default:
                    return 0;
            };
        }

        public SquadronAircraftData GetSelectedAircraftData()
        {
            // Reads the backing field directly, so the AircraftIndex setter can call this without
            // recursing.
            return squadronDataList[SquadronIndex].GetAircraftsAsList()[aircraftIndex];
        }

        public int PilotIndex
        {
            get
            {
                return pilotIndex;
            }
            // Same wrap rule as AircraftIndex: -1 goes to the last pilot and Count goes to 0. An
            // empty pilot list makes the modulo throw.
            set
            {
                pilotIndex = value;
                if (pilotIndex == -1)
                {
                    pilotIndex = squadronDataList[SquadronIndex].SquadronPilots.Count - 1;
                }
                pilotIndex %= squadronDataList[SquadronIndex].SquadronPilots.Count;
                FillPilotDataContainer(squadronDataList[SquadronIndex].GetPilotsAsList()[pilotIndex]._associatedPilot);
                OnPilotChanged?.Invoke();
            }
        }

        public bool RenderingPlanes
        {
            get
            {
                return renderingPlanes;
            }
            // Requires ChangePlane to have run at least once, because ActiveAircraftModel cannot
            // index with the initial -1.
            set
            {
                renderingPlanes = value;
                ActiveAircraftModel.gameObject.SetActive(value);
            }
        }

        public int SquadronIndex
        {
            get
            {
                return squadronIndex;
            }
            // Every assignment resets the pilot and aircraft selection through SetSquadronInfo.
            set
            {
                squadronIndex = value;
                SetSquadronInfo();
            }
        }
        #endregion Properties

        #region UnityFunctions

        /// <summary>
        /// Keeps the first instance; a later duplicate destroys its own GameObject.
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

            // Static event, so the handler is removed in OnDestroy to stop a destroyed object from
            // being called.
            ScrambleMenu.OnMenuLoad += CheckMenuForPopulation;

            // Initialise active aircraft model index to -1
            currentActiveAircraftModel = -1;

            // Collect aircraft models in their respective lists
            aircraftModels = new List<List<SimpleCustomisationManager>>();
            // Load si, load Mkb
            aircraftModels.Add(new List<SimpleCustomisationManager>());
            aircraftModels.Add(new List<SimpleCustomisationManager>());
            // Expects this transform's first two children to be the model groups, with every model
            // a direct child carrying SimpleCustomisationManager.
            for (int k = 0; k < aircraftModels.Count; k++)
            {
                for (int i = 0; i < transform.GetChild(k).childCount; i++)
                {
                    aircraftModels[k].Add(transform.GetChild(k).GetChild(i).GetComponent<SimpleCustomisationManager>());
                }
            }
        }

        /// <summary>
        /// Rebuilds tabs and lists each time the screen is enabled. Setting AircraftIndex
        /// afterwards is what first calls ChangePlane and makes a model visible.
        /// </summary>
        private void OnEnable()
        {
            PopulateFromSquadronManager();

            AircraftIndex = 0;
        }

        private void OnDestroy()
        {
            ScrambleMenu.OnMenuLoad -= CheckMenuForPopulation;
        }
        #endregion UnityFunctions

        #region Content Initialisation and render
        /// <summary>
        /// Handler for menu loads; only the squadron-management menu triggers a rebuild.
        /// </summary>
        private void CheckMenuForPopulation(ScrambleMenuType menuToLoad)
        {
            if(menuToLoad == ScrambleMenuType.SquadronManagement)
            {
                PopulateFromSquadronManager();
            }
        }

        /// <summary>
        /// CreateSquadronTabs has to come first because it assigns squadronDataList, which every
        /// later step reads.
        /// </summary>
        private void PopulateFromSquadronManager()
        {
            CreateSquadronTabs();
            PopulateListedViewContent();
            FillAircraftDataContainer(squadronDataList[SquadronIndex].GetAircraftsAsList()[AircraftIndex]);
            FillPilotDataContainer(squadronDataList[SquadronIndex].GetPilotsAsList()[PilotIndex]._associatedPilot);
        }

        /// <summary>
        /// Rebuilds one tab per squadron while keeping the create-squadron button, which is the
        /// container's last child, at the end.
        /// </summary>
        private void CreateSquadronTabs()
        {
            //Wild hack. Keep create squadron button at end of UI
            var createSquadronTab = squadronTabsContainer.GetChild(squadronTabsContainer.childCount - 1);
            // Detaching the button keeps it out of ClearSquadronTabs' destroy loop.
            createSquadronTab.parent = null;

            ClearSquadronTabs();
            // Re-reads the manager's list each time, so squadrons added through CreateSquadron
            // appear after a rebuild.
            squadronDataList = PersistentSingleton<SquadronManager>.Instance.Squadrons;

            // Create tab for each squadron
            for (int i = 0; i < squadronDataList.Count; i++)
            {
                var newTab = Instantiate(squadronTabPrefab, squadronTabsContainer);
                // On click, the handler moves the highlight colour to this tab. It then finds the
                // tab's position among the container's children and uses that as the squadron
                // index. This works because tabs are created in list order and the create button
                // sits after them.
                newTab.onClick.AddListener(() =>
                {
                    if (highlightedSquadronTab)
                    {
                        highlightedSquadronTab.transform.GetChild(0).GetComponent<Rectangle>().Color = unhighlightedColorTab;
                    }

                    highlightedSquadronTab = newTab;
                    newTab.transform.GetChild(0).GetComponent<Rectangle>().Color = highlightedColorTab;

                    for (int x = 0; x < squadronTabsContainer.childCount; x++)
                    {
                        if (squadronTabsContainer.GetChild(x) == newTab.transform)
                        {
                            SquadronIndex = x;
                            return;
                        }
                    }
                });
                // The first tab keeps the prefab's colour; the others are set to the unhighlighted
                // colour.
                if (i > 0)
                    newTab.transform.GetChild(0).GetComponent<Rectangle>().Color = unhighlightedColorTab;
                // Label is the air-force short name plus the squadron ID, e.g. "RAF SQUADRON "
                // followed by the ID.
                newTab.GetComponentInChildren<TextMeshProUGUI>().text = (squadronDataList[i].AirForce == AirForceType.RoyalAirForce ? "RAF" : "LW") + " SQUADRON " + squadronDataList[i].SquadronID;
            }

            // Reattached last, so the button ends up after all newly created tabs.
            createSquadronTab.parent = squadronTabsContainer;
        }

        private void ClearSquadronTabs()
        {
            //Clear everything except create squadron button.
            if (squadronTabsContainer.childCount > 1)
            {
                // Destroy is deferred to the end of the frame, so childCount stays stable while
                // this loop runs.
                for (int i = 0; i < squadronTabsContainer.childCount; i++)
                {
                    Destroy(squadronTabsContainer.GetChild(i).gameObject);
                }
            }
        }

        private void FillAircraftDataContainer(SquadronAircraftData squadronAircraftData)
        {
            // Shows the 1-based position, e.g. aircraftIndex 2 in a squadron of 5 reads "3 OF 5".
            aircraftCurrentNumberText.text = " CURRENT AIRCRAFT: " +
                (aircraftIndex + 1).ToString() +
                " OF " +
                squadronDataList[SquadronIndex].SquadronAircraft.Count.ToString();

            aircraftSerialNumberText.text = "Serial number: " + squadronAircraftData.AircraftSerialNumber;
            aircraftSquadronIDText.text = "Squadron ID: " + squadronAircraftData.BelongingSquadronID + " " + squadronAircraftData.AircraftSequenceID;
            aircraftStatusText.text = "Status: " + squadronAircraftData.Status.ToString();
            // When no pilot is assigned, the null-conditional yields null, and concatenation turns
            // that into an empty name.
            aircraftCurrentPilotText.text = "Assigned pilot: " + squadronAircraftData.pilotToken?._associatedPilot.Name;
            aircraftTimeToRepairText.text = "Time to repair: Not available";
            aircraftAirframeTypeText.text = "Aircraft type: " + squadronAircraftData.airframeType.ToString();
        }

        private void FillPilotDataContainer(PilotData pilotData)
        {
            // 1-based like the aircraft counter: pilotIndex 0 of 3 reads "1 OF 3".
            pilotCurrentNumberText.text = " CURRENT PILOT: " +
                (pilotIndex + 1).ToString() +
                " OF " +
                squadronDataList[SquadronIndex].SquadronPilots.Count;

            pilotNameText.text = "Name: " + pilotData.Name;
            pilotNationalityText.text = "Nationality: " + pilotData.Nationality.ToString();
            pilotKillsText.text = "Total kills: " + pilotData.Stats.Kills.ToString();
            pilotSortiesText.text = "Total sorties: " + pilotData.Stats.Sorties.ToString();
            pilotAssignedAircraftText.text = "Assigned aircraft: " + pilotData.assignedAircraftID;
            pilotRankText.text = "Current rank: " + pilotData.Progression._decorations._rank.ToString();
            pilotSortiesUntilNextRankText.text = "Sorties until next rank: Not available";
            pilotTotalDamageDealtText.text = "Total damage dealt: Not available";
            pilotSkillText.text = "Pilot skill: Not available";
        }

        /// <summary>
        /// Reads the trait points of the pilot at the current pilotIndex in the current squadron.
        /// </summary>
        public void UpdatePilotTraitPointsText()
        {
            pilotTraitSpareTraitPointsText.text = "Spare trait points: " + 
                squadronDataList[SquadronIndex].GetPilotsAsList()[pilotIndex]._associatedPilot.Progression._traitPoints.ToString();
        }

        public void NextSquadron()
        {
            // Wraps forward: the last squadron goes back to the first.
            SquadronIndex = (SquadronIndex + 1) % PersistentSingleton<SquadronManager>.Instance.Squadrons.Count; //Gets new squadron from within squadron manager
            SetSquadronInfo();
        }

        /// <summary>
        /// Updates the counter and icon, then resets both selections. Setting PilotIndex and
        /// AircraftIndex refills their panels, and AircraftIndex also swaps the model.
        /// </summary>
        private void SetSquadronInfo()
        {
            squadronCurrentNumberText.text = " CURRENT SQUADRON: " + (SquadronIndex + 1).ToString() +
                " OF " +
                PersistentSingleton<SquadronManager>.Instance.Squadrons.Count;
            SetSquadronIcon();
            PilotIndex = 0; //This also rerenders the data within the PILOT info box
            AircraftIndex = 0; //This also rerenders the data within the AIRCRAFT info box
        }

        public void PreviousSquadron()
        {
            // Wraps backward: from the first squadron it moves to the last.
            var previousSquadronIndex = SquadronIndex - 1; //Gets new squadron from within squadron manager
            if (previousSquadronIndex < 0)
                previousSquadronIndex = PersistentSingleton<SquadronManager>.Instance.Squadrons.Count - 1;
            SquadronIndex = previousSquadronIndex;
            SetSquadronInfo();
        }
        /// <summary>
        /// RAF squadrons get the RAF icon; every other air force gets the LW icon.
        /// </summary>
        private void SetSquadronIcon()
        {
            if (squadronDataList[SquadronIndex].AirForce == AirForceType.RoyalAirForce)
                squadronIconImage.sprite = RAFIconSprite;
            else
                squadronIconImage.sprite = LWIconSprite;
        }

        public void NextAircraft()
        {
            AircraftIndex++; // Get new aircraft from within squadron manager
        }

        public void PreviousAircraft()
        {
            AircraftIndex--; // Get new aircraft from within squadron manager
        }

        public void NextPilot()
        {
            PilotIndex++;
        }

        public void PreviousPilot()
        {
            PilotIndex--;
        }
        #endregion Content Initialisation and rendering

        #region Customisation

        /// <summary>
        /// Applies the selected aircraft's livery to the model: camo preset if present, wear
        /// values, and an ID-panel texture built from serial, squadron ID, sequence ID and pilot
        /// name. A missing camo is only logged; wear and ID are still applied.
        /// </summary>
        private void HandleModelCamo(SimpleCustomisationManager newModelToActivate)
        {
            var currentAircraftData = squadronDataList[SquadronIndex].GetAircraftsAsList()[aircraftIndex];
            var currentAircraftLivery = currentAircraftData.livery;
            if(currentAircraftLivery.camoData != null)
                newModelToActivate.LoadCustomPreset(currentAircraftLivery.camoData);
            else
                Debug.LogError("Aircraft camo is null");
            newModelToActivate.SetWear(currentAircraftLivery.offset, currentAircraftLivery.wearAndTear);
            newModelToActivate.GetComponent<IDPanelGenerator>().BuildIDTextureFromMenuData(currentAircraftData.AircraftSerialNumber, 
                currentAircraftData.BelongingSquadronID, currentAircraftData.AircraftSequenceID, currentAircraftData.pilotToken?._associatedPilot.Name);
        }

        /// <summary>
        /// Shows the model for the selected aircraft: switches to the right air-force group, hides
        /// the previous model, records the new index, shows the new model only while
        /// RenderingPlanes is true, and applies its livery.
        /// </summary>
        private void ChangePlane(bool isRAF, int newAircraftIndex)
        {
            // Picked before the group toggling; only the GameObject's active state changes below.
            var newModelToActivate = aircraftModels[isRAF ? 0 : 1][newAircraftIndex];
            // hack ghetto for mkb/si toggling
            if (isRAF && !transform.GetChild(0).gameObject.activeInHierarchy)
            {
                transform.GetChild(0).gameObject.SetActive(true);
                transform.GetChild(1).gameObject.SetActive(false);
            }
            else if(!isRAF && !transform.GetChild(1).gameObject.activeInHierarchy)
            {
                transform.GetChild(0).gameObject.SetActive(false);
                transform.GetChild(1).gameObject.SetActive(true);
            }

            // First, disable the current active aircraft model if there is one.
            if (currentActiveAircraftModel >= 0)
                ActiveAircraftModel.gameObject.SetActive(false);

            // Second, if this is a different aircraft of not, set the current active aircraft model index to this aircraft model
            // Doesn't matter if it's rendering or not, the current active aircraft model index will be updated
            currentActiveAircraftModel = newAircraftIndex;

            // Third, check whether or not to display the new aircraft model
            if (RenderingPlanes)
                newModelToActivate.gameObject.SetActive(true);
            else
                newModelToActivate.gameObject.SetActive(false);

            HandleModelCamo(newModelToActivate);
        }

        /// <summary>
        /// Assigns the selected pilot to the selected aircraft through SetPilot, then refreshes
        /// both panels so they show the new link.
        /// </summary>
        public void AssignPilotToAircraft()
        {
            var pilot = squadronDataList[SquadronIndex].GetPilotsAsList()[pilotIndex];
            var aircraft = squadronDataList[SquadronIndex].GetAircraftsAsList()[AircraftIndex];
            aircraft.SetPilot(pilot);
            FillAircraftDataContainer(aircraft);
            FillPilotDataContainer(pilot._associatedPilot);
        }

        /// <summary>
        /// Returns to the browse view from any side window. The delay before OpenBrowseSquadron is
        /// the customisation window's animation duration.
        /// </summary>
        public void SwitchToBrowseSquadron()
        {
            // First, close all active windows that we'll be opening
            if (!customisationWindow.IsClosed)
            {
                customisationWindow.CloseFromOpen();
            }
            if (!pilotTraitWindow.IsClosed)
            {
                pilotTraitWindow.CloseFromOpen();
            }

            if(!createSquadronWindow.IsClosed)
            {
                createSquadronWindow.CloseFromOpen();
            }

            // Second, start a timer and log the animation time we'll be waiting for
            Invoke(nameof(OpenBrowseSquadron), customisationWindow.windowAnimDuration);
        }

        /// <summary>
        /// Lets the aircraft-info window finish closing before the customisation window opens.
        /// </summary>
        public void SwitchToPlaneCustomisation()
        {
            aircraftInfoWindow.CloseFromOpen();
            Invoke(nameof(OpenCustomisation), aircraftInfoWindow.windowAnimDuration);
        }

        /// <summary>
        /// Same close-then-wait pattern, leading to the pilot-trait window.
        /// </summary>
        public void SwitchToPilotTraits()
        {
            aircraftInfoWindow.CloseFromOpen();
            Invoke(nameof(OpenPilotTraits), aircraftInfoWindow.windowAnimDuration);
        }

        /// <summary>
        /// Runs after the close animations: deactivates the side windows, reopens browse, and shows
        /// the model again.
        /// </summary>
        private void OpenBrowseSquadron()
        {
            HideCustomisation();
            HidePilotTraitWindow();
            HideSquadronCreationWindow();
            AnimateOpenBrowseWindows();
            RenderingPlanes = true;
        }

        private void HideSquadronCreationWindow()
        {
            createSquadronWindow.gameObject.SetActive(false);
        }

        private void OpenPilotTraits()
        {
            HideBrowseSquadron();
            AnimateOpenPilotTraits();
        }

        /// <summary>
        /// Shows the model, which ExpandTraitWindow may have hidden.
        /// </summary>
        private void OpenCustomisation()
        {
            HideBrowseSquadron();
            HidePilotTraitWindow();
            AnimateOpenCustomisation();
            RenderingPlanes = true;
        }

        /// <summary>
        /// Deactivates browse squadron game object. Should be actions done in editor as it does nothing except control game setup
        /// </summary>
        public void HideBrowseSquadron()
        {
            aircraftInfoWindow.gameObject.SetActive(false);
        }
        public void HidePilotTraitWindow()
        {
            pilotTraitWindow.gameObject.SetActive(false);
        }

        public void HideCustomisation()
        {
            customisationWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Activates the window first so its open animation can run.
        /// </summary>
        public void AnimateOpenCustomisation()
        {
            customisationWindow.gameObject.SetActive(true);
            customisationWindow.OpenFromClosed();
        }

        public void AnimateOpenPilotTraits()
        {
            pilotTraitWindow.gameObject.SetActive(true);
            pilotTraitWindow.OpenFromClosed();
        }

        /// <summary>
        /// The main window is also reactivated, since ExpandCreateSquadronWindow deactivates it.
        /// </summary>
        public void AnimateOpenBrowseWindows()
        {
            mainWindow.gameObject.SetActive(true);
            aircraftInfoWindow.gameObject.SetActive(true);
            aircraftInfoWindow.OpenFromClosed();
        }
        #endregion customisation

        /// <summary>
        /// Returns the current squadron's aircraft from squadronDataList, which CreateSquadronTabs
        /// must have filled.
        /// </summary>
        public List<SquadronAircraftData> GetAircrafts()
        {
            return squadronDataList[SquadronIndex].GetAircraftsAsList();
        }

        public List<CampaignPilotToken> GetPilots()
        {
            return squadronDataList[SquadronIndex].GetPilotsAsList();
        }

        /// <summary>
        /// Writes the list held here, including in-place edits to pilots and aircraft.
        /// </summary>
        public void SaveChanges()
        {
            DataManager.SaveSquadronsToDisk(squadronDataList);
        }

        public void AircraftClicked(MenuAircraftManagementEntry entry)
        {
        }

        public void PilotClicked()
        {
            ExpandTraitWindow();
        }

        /// <summary>
        /// Hides the aircraft model, then opens the trait window, waiting for the customisation
        /// window to close first if it is open.
        /// </summary>
        public void ExpandTraitWindow()
        {
            RenderingPlanes = false;
            if (!customisationWindow.IsClosed)
            {
                customisationWindow.CloseFromOpen();
                Invoke(nameof(AnimateOpenPilotTraits), customisationWindow.windowAnimDuration);
            }
            else
            {
                AnimateOpenPilotTraits();
            }
        }

        /// <summary>
        /// Rebuilds the drag-and-drop list: each aircraft that has a pilot gets an entry with a
        /// drop zone holding a draggable card for that pilot. Null aircraft and aircraft without a
        /// pilot get no entry.
        /// </summary>
        private void PopulateListedViewContent()
        {
            ClearListedViewContent();

            var aircrafts = GetAircrafts();
            for (int i = 0; i < aircrafts.Count; i++)
            {
                if (aircrafts[i] == null)
                {
                    continue;
                }
                if (aircrafts[i].pilotToken == null)
                {
                    continue;
                }

                // Spawn display prefab
                var display = Instantiate(listedViewAircraftEntryPrefab, listedViewEntryContainer);
                var droppableZone = display.GetComponentInChildren<UIDroppableZone>();
                // Drop-zone names use the aircraft's position in the full list, so skipped
                // aircraft leave gaps in the numbering.
                droppableZone.name = "Aircraft " + i.ToString();

                var pilotDisplay = Instantiate(listedViewPilotEntryPrefab, droppableZone.transform);
                FillPilotDisplayData(pilotDisplay, aircrafts[i].pilotToken._associatedPilot);
                pilotDisplay.name = aircrafts[i].pilotToken._associatedPilot.Name;

                var draggable = pilotDisplay.GetComponent<DraggableUIElement>();
                // The draggable carries the pilot token, and AttachToDroppableZone receives the
                // same object.
                draggable.elementInformation = aircrafts[i].pilotToken; //CampaignPilotToken associated pilot stored here
                draggable.AttachToDroppableZone(droppableZone, draggable.elementInformation);

                // When an element is dropped, the handler finds this entry's position among the
                // container's children and uses it directly as an index into aircrafts. It then
                // sets the dropped PilotData on the token of the aircraft with that serial number
                // in the squadron. A failed lookup is logged and nothing changes.
                droppableZone.OnElementAdded += (element, obj) =>
                {
                    var droppedAircraftIndex = -1;
                    for (int x = 0; x < listedViewEntryContainer.childCount; x++)
                    {
                        if (droppableZone.transform.parent == listedViewEntryContainer.GetChild(x))
                        {
                            droppedAircraftIndex = x;
                        }
                    }

                    if (droppedAircraftIndex == -1)
                    {
                        Debug.LogError("Error finding aircraft index");
                        return;
                    }
                        
                    squadronDataList[squadronIndex].SquadronAircraft[aircrafts[droppedAircraftIndex].AircraftSerialNumber].pilotToken._associatedPilot = obj as PilotData;
                };
            }
        }

        /// <summary>
        /// Depends on the pilot entry prefab's layout: child 0 holds the name text and child 2 the
        /// pilot level text.
        /// </summary>
        private void FillPilotDisplayData(GameObject display, PilotData pilotData)
        {
            display.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilotData.Name;
            display.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotData.Progression._pilotLevel.ToString();
        }

        /// <summary>
        /// Removes all listed-view entries; the destroys take effect at the end of the frame.
        /// </summary>
        private void ClearListedViewContent()
        {
            for (int i = 0; i < listedViewEntryContainer.childCount; i++)
            {
                Destroy(listedViewEntryContainer.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Open actual pilot hiring window where we can yeet new pilots on squadrons
        /// </summary>
        public void ExpandPilotHiringWindow()
        {
            pilotHiringWindow.gameObject.SetActive(true);
            pilotHiringWindow.OpenFromClosed();
        }

        /// <summary>
        /// Closes pilot hiring window
        /// </summary>
        public void ClosePilotHiringWindow()
        {
            pilotHiringWindow.gameObject.SetActive(false);
            pilotHiringWindow.CloseFromOpen();
        }

        /// <summary>
        /// Hides the main window while creating a squadron. SetClosed first puts the window in its
        /// closed state so the open animation starts from closed.
        /// </summary>
        public void ExpandCreateSquadronWindow()
        {
            mainWindow.gameObject.SetActive(false);
            createSquadronWindow.gameObject.SetActive(true);
            createSquadronWindow.SetClosed();
            createSquadronWindow.OpenFromClosed();
        }

        /// <summary>
        /// Hides the creation window and restores the main window once the close animation's
        /// duration has passed.
        /// </summary>
        public void CloseCreateSquadronWindow()
        {
            createSquadronWindow.CloseFromOpen();
            Timer.Start(() =>
            {
                createSquadronWindow.gameObject.SetActive(false);
                mainWindow.gameObject.SetActive(true);
            }, createSquadronWindow.windowAnimDuration, false, false);
        }

        /// <summary>
        /// Creates the squadron through the manager, adds the given aircraft in order, rebuilds the
        /// tabs so the new squadron appears before the create button, and saves.
        /// </summary>
        public void CreateSquadron(string squadronID, AirForceType airForce, List<SquadronAircraftData> aircrafts)
        {
            var newSquadron = PersistentSingleton<SquadronManager>.Instance.CreateEmptySquadron(squadronID, airForce);

            for (int i = 0; i < aircrafts.Count; i++)
            {
                newSquadron.AddAircraft(aircrafts[i]);
            }

            CreateSquadronTabs();
            PersistentSingleton<SquadronManager>.Instance.SaveSquadrons();
        }
    }
}
