/*
 * Drives the match set-up screen: it loads the current settings into its input fields, keeps those
 * inputs consistent as the player edits them, and writes them into the shared DataObject before
 * MatchScene is loaded. A DataObject is first found or created by CreateDataObject, which reads
 * the side set through SetPlayerType. PopulateDataObject then calls WriteSettingsFromUI, and local
 * matches load MatchScene straight away. For a remote host, the set button runs SendMatchSettings,
 * which marks the match Remote and then loads the scene. When a client connects, Awake swaps in
 * the waiting panel and WaitForData handles the scene change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using CyreNor.Events;

public class SetUpMenu : MonoBehaviour {

    /// <summary>
    /// Retitled only for a remote host in Awake.
    /// </summary>
    [SerializeField]
    Text heading;

    /// <summary>
    /// Used in two ways: it is instantiated when no DataObject can be found, and ResetToDefaults
    /// reads default values from its component without instantiating it.
    /// </summary>
    [SerializeField]
    GameObject dataObjectPrefab;

    /// <summary>
    /// The DataObject that WriteSettingsFromUI fills in; Awake, CreateDataObject and
    /// PopulateDataObject each reassign it, so whichever ran last decides where the settings go.
    /// </summary>
    DataObject currentDataObject;

    //Various labelled inputs
    [Header("Game Objects")]
    [SerializeField]
    GameObject planesToDestroyObj;
    [SerializeField]
    GameObject planesToReachObj;
    [SerializeField]
    GameObject scriptedPlayersObj;

    //Inputs
    [Header("Inputs")]
    [SerializeField]
    TMP_InputField flightTime;
    [SerializeField]
    TMP_InputField planTime;
    [SerializeField]
    TMP_InputField reviewTime;
    [SerializeField]
    TMP_InputField gameplaySpeed;
    [SerializeField]
    TMP_InputField damageLossPerSecond;

    [SerializeField]
    TMP_Dropdown objective;
    [SerializeField]
    TMP_InputField turnLimitField;

    [SerializeField]
    TMP_InputField p1SquadID;
    [SerializeField]
    TMP_InputField p2SquadID;

    [SerializeField]
    TMP_InputField scriptedGameName;

    [SerializeField]
    Dropdown scriptedGameList;

    [SerializeField]
    TMP_InputField bearingToLW;
    [SerializeField]
    TMP_InputField distanceToLW;

    [SerializeField]
    TMP_InputField lwHeading;

    [SerializeField]
    TMP_Dropdown advantageLW;

    [Space(20)]
    [SerializeField]
    TMP_Dropdown timeOfDay;
    /// <summary>
    /// One preset for the time-of-day dropdown; its label becomes the dropdown text and its three
    /// floats are passed on as a single array.
    /// </summary>
    [System.Serializable]
    public class TimeOption
    {
        public string timeLabel;
        public float timeOfDay;
        public float lightingColour;
        public float sunSize;

        /// <summary>
        /// The order timeOfDay, lightingColour, sunSize must match the three-element default array
        /// in WriteSettingsFromUI, because either array reaches SetSettings in the same argument.
        /// </summary>
        public float[] getOptions()
        {
            return new float[] { timeOfDay, lightingColour, sunSize };
        }
    }

    /// <summary>
    /// Start adds one dropdown option per entry, in array order, and WriteSettingsFromUI indexes
    /// this array with the dropdown's value.
    /// </summary>
    public TimeOption[] timeOptions;

    [SerializeField]
    TMP_InputField ipField;

    [Space(20)]
    [SerializeField]
    TMP_InputField planesToReach;

    [Space(20)]
    [SerializeField]
    TMP_InputField planesToDestroy;

    [Space(20)]
    [SerializeField]
    TMP_InputField rafNoOfPlanes;

    [Space(20)]
    [SerializeField]
    TMP_InputField rafStartingHeight;

    [Space(20)]
    [SerializeField]
    TMP_InputField luftNoOfPlanes;

    [Space(20)]
    [SerializeField]
    TMP_InputField luftStartingHeight;

    [SerializeField]
    Dropdown rafplaneType;
    [SerializeField]
    TMP_Dropdown lwplaneType;
    [SerializeField]
    Toggle friendlyFireToggle;
    [SerializeField]
    Toggle remoteGhostToggle;
    [SerializeField]
    Toggle friendlyCollisionToggle;
    [SerializeField]
    Toggle ShowExampleBombersToggle;
    [SerializeField]
    Toggle HostIsRAFToggle;
    [SerializeField]
    Toggle IsHotseatToggle;
    /// <summary>
    /// The upper bound that CheckObjectiveAmount enforces on each side's plane count;
    /// VerifyObjectiveAmount does not apply it.
    /// </summary>
    [SerializeField]
    private int maxPlanesPerSide = 6;
    [SerializeField]
    GameObject settingsPanel;
    [SerializeField]
    GameObject waitingPanel;
    [SerializeField]
    GameObject startButton;
    [SerializeField]
    GameObject setButton;

    public CustomisationUI customisationUI;

    /// <summary>
    /// Set by SetPlayerType and cast directly to DataObject.RemotePlayerType in CreateDataObject,
    /// so the values passed in must match that enum.
    /// </summary>
    private int playerType;

    /// <summary>
    /// Stays null until CreateCustomCamoInstance(true) runs, and WriteSettingsFromUI passes it on
    /// either way.
    /// </summary>
    private CamoData _rafCustomCamo;

    public CamoData RafCustomCamo => _rafCustomCamo;

    private CamoData _lwCustomCamo;

    public CamoData LwCustomCamo => _lwCustomCamo;

    [SerializeField] private UnityEngine.UI.Button RandomiseStartPosButton;

    // Use this for initialization
    void Awake () {

        // Hidden at start so the panel for the other objective shows; CheckObjective swaps the two
        // panels once the dropdown changes.
        if(planesToReachObj)
        {
            planesToReachObj.SetActive(false);
        }
        currentDataObject = DataObject.instance;
		if(currentDataObject)
		{
			// A connecting client only waits for the host, so its editable settings are swapped
			// for the waiting panel.
			if(settingsPanel && waitingPanel &&
				currentDataObject.matchSettings.matchType == DataObject.MatchType.Remote)
			{
				if (currentDataObject.matchSettings.remotePlayerType == DataObject.RemotePlayerType.Connection)
				{
					settingsPanel.SetActive(false);
                    waitingPanel.SetActive(true);
                }
			}
            // A host confirms its settings with the set button instead of starting directly.
            if(startButton && setButton &&
                currentDataObject.matchSettings.matchType == DataObject.MatchType.Remote)
            {
                if(currentDataObject.matchSettings.remotePlayerType == DataObject.RemotePlayerType.Host)
                {
                    startButton.SetActive(false);
                    setButton.SetActive(true);

                    heading.text = "ONLINE MATCH SETTINGS";
                }
            }
            // The remote-ghost option only means something online, so it is hidden for every other
            // match type.
            if(currentDataObject && remoteGhostToggle)
            {
                if(currentDataObject.matchSettings.matchType != DataObject.MatchType.Remote)
                {
                    remoteGhostToggle.gameObject.SetActive(false);
                }
            }
		}

        
	}

    private void Start()
    {
        // The coroutine is started by name, so renaming WaitForData without changing this string
        // would quietly stop it from running.
        StartCoroutine("WaitForData");
        // AddOptions appends to whatever options the dropdown already holds, in the same order as
        // timeOptions.
        if(timeOfDay != null && timeOptions != null)
        {
            List<string> optionLabels = new List<string>();
            for(int i=0;i<timeOptions.Length;i++)
            {
                optionLabels.Add(timeOptions[i].timeLabel);
            }
            timeOfDay.AddOptions(optionLabels);
        }

        // Fields are filled in before DisableInputs runs; that method only changes interactable,
        // so the loaded text stays visible in locked fields.
        PopulateFromGameSettings();
        DisableInputs();
    }

    private void Update()
    {
        // When this button is pressed, the fields that DisableInputs locked become editable again.
        if(BrInput.Player.GetButtonDown(35))
        {
            if(flightTime != null)
            {
                flightTime.interactable = true;
            }
            if(turnLimitField != null)
            {
                turnLimitField.interactable = true;
            }
        }
    }

    private void DisableInputs()
    {
        if(DataObject.instance == null)
        {
            return;
        }

        // For scripted matches, the turn limit and the Luftwaffe plane count are locked in
        // addition to flight time.
        if(DataObject.instance.matchSettings.matchType == DataObject.MatchType.Scripted)
        {
            if(turnLimitField != null) { turnLimitField.interactable = false; }
            if(luftNoOfPlanes != null) {  luftNoOfPlanes.interactable = false; }
        }

        if(flightTime != null)
        {
            flightTime.interactable = false;
        }
    }

    private void PopulateFromGameSettings()
    {
        // Only timeOfDay is null-checked, but every field below is written; when it is assigned,
        // all the other referenced inputs must be assigned too.
        if(timeOfDay != null)
        {
            flightTime.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.flightTime.ToString();
            planTime.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.planTime.ToString();
            reviewTime.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.reviewTime.ToString();
            distanceToLW.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.distanceToLW.ToString();
            bearingToLW.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.bearingToLW.ToString();
            lwHeading.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.lwHeading.ToString();
            // When neither flag is set, the dropdown keeps its current value.
            if (CyreNor.ScrambleEngineManager.GameSettings.matchConfig.getToPoint == true)
            {
                objective.value = 1;
            }
            else if (CyreNor.ScrambleEngineManager.GameSettings.matchConfig.destroyPlanes == true)
            {
                objective.value = 0;
            }
            turnLimitField.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.turnLimit.ToString();
            planesToReach.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.planesToPoint.ToString();
            planesToDestroy.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.planesToDestroy.ToString();
            rafNoOfPlanes.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.rafPlanes.ToString();
            rafStartingHeight.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.rafStartingHeight.ToString();
            luftNoOfPlanes.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.luftPlanes.ToString();
            luftStartingHeight.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.luftStartingHeight.ToString();
            friendlyFireToggle.isOn = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.friendlyFire;
            gameplaySpeed.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.gameplaySpeed.ToString();
            p1SquadID.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.rafSquadID;
            p2SquadID.text = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.luftSquadID;
            friendlyCollisionToggle.isOn = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.friendlyCollision;

            rafplaneType.value = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.rafPlaneType;
            lwplaneType.value = CyreNor.ScrambleEngineManager.GameSettings.mapConfig.lwPlaneType;

            damageLossPerSecond.text = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.damageLossPerSecond.ToString();

            HostIsRAFToggle.isOn = CyreNor.ScrambleEngineManager.GameSettings.matchConfig.hostIsRAF;
        }
    }

    IEnumerator WaitForData()
    {
        // Waits one second before checking the match type, then for a connecting client loads
        // MatchScene after its wait.
        yield return new WaitForSeconds(1);
        if(currentDataObject)
        {
			if(currentDataObject.matchSettings.matchType == DataObject.MatchType.Remote)
			{
				if(currentDataObject.matchSettings.remotePlayerType == DataObject.RemotePlayerType.Connection)
				{
					bool isWaiting = true;
                    yield return new WaitWhile(() => isWaiting == true);
                    currentDataObject.matchSettings.remotePlayerType = DataObject.RemotePlayerType.Connection;
                    // The scene load is handed as an Action to the ShowCurtain event instead of
                    // being started directly.
                    EventAggregator.Emit(EventDef.ShowCurtain, (Action)(() => { SceneManager.LoadSceneAsync("MatchScene"); }));
				}
			}
        }
        
    }

    /// <summary>
    /// float.Parse throws on empty or non-numeric text; any value of zero or below is replaced with
    /// 1.
    /// </summary>
    public void CheckIfValid(InputField field)
    {
        if(float.Parse(field.text) <= 0)
        {
            field.text = "1";
        }
    }

    /// <summary>
    /// The same check, except that zero is allowed and only negative values are reset, to 0.
    /// </summary>
    public void CheckReviewValid(InputField field)
    {
        if(float.Parse(field.text) < 0)
        {
            field.text = "0";
        }
    }

    public void ReturnToMainMenu()
    {
		// For local matches the DataObject is kept when returning to the main menu.
		if (DataObject.instance.matchSettings.matchType == DataObject.MatchType.Local)
		{
            SceneManager.LoadScene("MainMenu");
            return;
		}

        // For remote matches only the connecting side destroys its DataObject; a host keeps its
        // own.
        if(DataObject.instance.matchSettings.remotePlayerType == DataObject.RemotePlayerType.Connection)
        {
            Destroy(DataObject.instance.gameObject);
        }
        SceneManager.LoadScene("MainMenu");
    }

    public void SendMatchSettings()
    {
        // Started by name, so the string must match the coroutine's method name.
        StartCoroutine("SendMatchSettings_Internal");
    }

    public void ResetToDefaults()
    {
        // Default values come from the prefab's own component without creating an instance.
        DataObject dat = dataObjectPrefab.GetComponent<DataObject>();

        flightTime.text = dat.matchSettings.flightTime.ToString();
        planTime.text = dat.matchSettings.planTime.ToString();
        reviewTime.text = dat.matchSettings.reviewTime.ToString();
        distanceToLW.text = dat.matchSettings.distanceToLW.ToString();
        bearingToLW.text = dat.matchSettings.bearingToLW.ToString();
        lwHeading.text = dat.matchSettings.lwHeading.ToString();
        // The three dropdowns go back to index 0; for advantageLW, index 0 is a preset that
        // overrides the typed bearing, distance and heading on write.
        timeOfDay.value = 0;
        turnLimitField.text = dat.matchSettings.turnLimit.ToString();
        objective.value = 0;
        planesToDestroy.text = dat.matchSettings.planesToDestroy.ToString();
        planesToReach.text = dat.matchSettings.planesToPoint.ToString();
        friendlyFireToggle.isOn = dat.matchSettings.friendlyFire;
        remoteGhostToggle.isOn = dat.matchSettings.remoteGhosts;
        rafNoOfPlanes.text = dat.matchSettings.rafPlanes.ToString();
        rafStartingHeight.text = dat.matchSettings.rafStartingHeight.ToString();
        luftNoOfPlanes.text = dat.matchSettings.luftPlanes.ToString();
        luftStartingHeight.text = dat.matchSettings.luftStartingHeight.ToString();
        friendlyCollisionToggle.isOn = dat.matchSettings.friendlyCollision;
        rafplaneType.value = dat.matchSettings.rafPlaneType;
        lwplaneType.value = dat.matchSettings.lwPlaneType;
        gameplaySpeed.text = dat.matchSettings.gameplaySpeed.ToString();

        damageLossPerSecond.text = dat.matchSettings.damageLossPerSecond.ToString();

        HostIsRAFToggle.isOn = dat.matchSettings.hostIsRAF;

        advantageLW.value = 0;
    }
    
    IEnumerator SendMatchSettings_Internal()
    {
        bool isWaiting = false;
        // The match type is set to Remote before MatchScene is loaded.
        currentDataObject.matchSettings.matchType = DataObject.MatchType.Remote;
        
		yield return new WaitWhile(()=> isWaiting == true);
        EventAggregator.Emit(EventDef.ShowCurtain, (Action)(() => { SceneManager.LoadSceneAsync("MatchScene"); }));
        
    }

    /// <summary>
    /// Any objective value other than 0 or 1 leaves both panels unchanged.
    /// </summary>
    public void CheckObjective()
    {
        if(objective.value == 1)
        {
            planesToDestroyObj.SetActive(false);
            planesToReachObj.SetActive(true);
        }
        else if(objective.value == 0)
        {
            planesToDestroyObj.SetActive(true);
            planesToReachObj.SetActive(false);
        }
    }

    public void SetRAFPlaneType()
    {
    }

    public void CheckObjectiveAmount()
    {
        // Empty side counts become 1 before parsing, but the objective fields are parsed without
        // that guard, so empty objective text throws here.
        if(rafNoOfPlanes.text == "")
        {
            rafNoOfPlanes.text = "1";
        }
        if(luftNoOfPlanes.text == "")
        {
            luftNoOfPlanes.text = "1";
        }

        int rafPlanes = int.Parse(rafNoOfPlanes.text);
        int luftPlanes = int.Parse(luftNoOfPlanes.text);

        int destroyPlanes = int.Parse(planesToDestroy.text);
        int reachPlanes = int.Parse(planesToReach.text);

        // This holds the smaller of the two side counts. Example: RAF 8, Luftwaffe 4, max 6,
        // destroy 5, reach 3 gives 4, so destroy becomes 4, reach stays 3, and the RAF field is
        // cut to 6.
        int planesInLargetSide = rafPlanes;
        if(luftPlanes < planesInLargetSide)
        {
            planesInLargetSide = luftPlanes;
        }

        // The objective counts are clamped against the side counts as capped to maxPlanesPerSide
        // below.
        if(planesInLargetSide > maxPlanesPerSide)
        {
            planesInLargetSide = maxPlanesPerSide;
        }
        if(planesInLargetSide < destroyPlanes)
        {
            planesToDestroy.text = planesInLargetSide.ToString();
        }
        if(planesInLargetSide < reachPlanes)
        {
            planesToReach.text = planesInLargetSide.ToString();
        }

        // The side fields are capped only after the objectives are compared, so the comparison
        // uses the raw counts limited to maxPlanesPerSide.
        if(rafPlanes > maxPlanesPerSide)
        {
            rafNoOfPlanes.text = maxPlanesPerSide.ToString();
        }

        if(luftPlanes > maxPlanesPerSide)
        {
            luftNoOfPlanes.text = maxPlanesPerSide.ToString();
        }
    }

    /// <summary>
    /// Unlike CheckObjectiveAmount, empty objective fields get the default of 1 but side counts do
    /// not, and there is no maxPlanesPerSide cap.
    /// </summary>
    public void VerifyObjectiveAmount()
    {
        if(planesToDestroy.text == "")
        {
            planesToDestroy.text = "1";
        }

        if(planesToReach.text == "")
        {
            planesToReach.text = "1";
        }

        int rafPlanes = int.Parse(rafNoOfPlanes.text);
        int luftPlanes = int.Parse(luftNoOfPlanes.text);

        int destroyPlanes = int.Parse(planesToDestroy.text);
        int reachPlanes = int.Parse(planesToReach.text);

        int planesInLargetSide = rafPlanes;
        if (luftPlanes < planesInLargetSide)
        {
            planesInLargetSide = luftPlanes;
        }
        if (planesInLargetSide < destroyPlanes)
        {
            planesToDestroy.text = planesInLargetSide.ToString();
        }
        if (planesInLargetSide < reachPlanes)
        {
            planesToReach.text = planesInLargetSide.ToString();
        }
    }

    public void CreateDataObject(int matchTypeInt)
    {
        DataObject.MatchType newType = (DataObject.MatchType)matchTypeInt;
        // All cases except a remote client go through the same lookup: reuse DataObject.instance,
        // otherwise adopt an object named DataObjectHost and register it as the instance,
        // otherwise instantiate the prefab.
        switch(newType)
        {
            case DataObject.MatchType.Local:
				if(DataObject.instance != null)
				{
                    currentDataObject = DataObject.instance;
				}
				else
				{
					// GameObject.Find only returns active objects, so an inactive DataObjectHost
					// falls through to a new instance.
					GameObject dataHost = GameObject.Find("DataObjectHost");
					if(dataHost != null)
					{
                        currentDataObject = dataHost.GetComponent<DataObject>();
                        currentDataObject.name = "Data Object (Clone)";
                        DataObject.instance = currentDataObject;
                    }
					else
					{
                        currentDataObject = Instantiate(dataObjectPrefab).GetComponent<DataObject>();
                    }
				}
                break;
            case DataObject.MatchType.Remote:
                if(playerType == 0) //Host
                {
					if (DataObject.instance != null)
					{
                        currentDataObject = DataObject.instance;
					}
					else
					{
						GameObject dataHost = GameObject.Find("DataObjectHost");
						if (dataHost != null)
						{
                            currentDataObject = dataHost.GetComponent<DataObject>();
                            currentDataObject.name = "Data Object (Clone)";
                            DataObject.instance = currentDataObject;
                        }
						else
						{
                            currentDataObject = Instantiate(dataObjectPrefab).GetComponent<DataObject>();
                        }
					}
                }
                else if(playerType == 1) //Client
                {
                    // The client renames the existing instance to DataObjectHost and unregisters
                    // it, so a later host or local set-up can adopt that object through the Find
                    // fallback.
                    if(DataObject.instance != null)
                    {
                        DataObject.instance.gameObject.name = "DataObjectHost";
                        DataObject.instance = null;
                        currentDataObject = Instantiate(dataObjectPrefab).GetComponent<DataObject>();
                    }
                    else
                    {
                        currentDataObject = Instantiate(dataObjectPrefab).GetComponent<DataObject>();
                    }
                    // The IP is stored in the settings and also written to lastIP.txt under
                    // persistentDataPath, replacing any earlier contents.
                    currentDataObject.matchSettings.lastIP = ipField.text;

                    //Also cache it incase we want to use it again...
                    StreamWriter writer = new StreamWriter(string.Format("{0}/lastIP.txt", Application.persistentDataPath), false);
                    writer.WriteLine(currentDataObject.matchSettings.lastIP);
                    writer.Close();
                }
                break;
            case DataObject.MatchType.Scripted:
            case DataObject.MatchType.Recording:
                if (DataObject.instance != null)
                {
                    currentDataObject = DataObject.instance;
                }
                else
                {
                    GameObject dataHost = GameObject.Find("DataObjectHost");
                    if (dataHost != null)
                    {
                        currentDataObject = dataHost.GetComponent<DataObject>();
                        currentDataObject.name = "Data Object (Clone)";
                        DataObject.instance = currentDataObject;
                    }
                    else
                    {
                        currentDataObject = Instantiate(dataObjectPrefab).GetComponent<DataObject>();
                    }
                }
                break;
            default:
                // Values outside the four handled match types throw before any settings are
                // touched.
                throw new InvalidOperationException("Unknown matchtype");
        }
        currentDataObject.matchSettings.matchType = newType;
        // playerType is applied for every match type, not only for remote ones.
        currentDataObject.matchSettings.remotePlayerType = (DataObject.RemotePlayerType)playerType;

        switch(newType)
        {
            case DataObject.MatchType.Recording:
                var name = scriptedGameName.text;
                if (string.IsNullOrWhiteSpace(name))
                {
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                }
                break;
        }
    }

    public void CheckSquadronID()
    {
        if(p1SquadID.text == "")
        {
            p1SquadID.text = "P1";
        }
        if(p2SquadID.text == "")
        {
            p2SquadID.text = "P2";
        }
    }
    
    /// <summary>
    /// Copies the active customisation manager's current values into a new CamoData, so later edits
    /// in the customiser do not change the snapshot already stored for that side.
    /// </summary>
    public void CreateCustomCamoInstance(bool isRAF)
    {
        CamoData data = new CamoData();

        data.UseCustomCamo = true;

        data.BlendSharpness = customisationUI._activeCustomManager.BlendSharpness;
        data.CamoAngle = customisationUI._activeCustomManager.CamoAngle;
        data.CamoNoiseBlur = customisationUI._activeCustomManager.CamoNoiseBlur;
        data.CamoNoiseScale = customisationUI._activeCustomManager.CamoNoiseScale;
        data.CamoOffsetX = customisationUI._activeCustomManager.CamoOffsetX;
        data.CamoOffsetY = customisationUI._activeCustomManager.CamoOffsetY;
        data.CamoOffsetZ = customisationUI._activeCustomManager.CamoOffsetZ;
        data.CamoScale = customisationUI._activeCustomManager.CamoScale;
        data.camoTypeX = customisationUI._activeCustomManager.camoTypeX;
        data.camoTypeY = customisationUI._activeCustomManager.camoTypeY;
        data.camoTypeZ = customisationUI._activeCustomManager.camoTypeZ;
        data.CustomColor01 = customisationUI._activeCustomManager.CustomColor01;
        data.CustomColor02 = customisationUI._activeCustomManager.CustomColor02;
        data.CustomColor03 = customisationUI._activeCustomManager.CustomColor03;
        data.CustomColor04 = customisationUI._activeCustomManager.CustomColor04;
        data.CustomColor05 = customisationUI._activeCustomManager.CustomColor05;
        data.SingleDirectionToUse = customisationUI._activeCustomManager.SingleDirectionToUse;
        data.UseSingleDirection = customisationUI._activeCustomManager.UseSingleDirection;
        

        if (isRAF)
        {
            _rafCustomCamo = data;
        }

        else
        {
            _lwCustomCamo = data;
        }
    }

    /// <summary>
    /// Must be called before CreateDataObject, which reads the value.
    /// </summary>
    public void SetPlayerType(int _playerType)
    {
        playerType = _playerType;
    }

    public void PopulateDataObject()
    {
        // The prefab copy created here does not register itself through this code; only
        // CreateDataObject assigns DataObject.instance.
        if (!DataObject.instance)
        {
            currentDataObject = GameObject.Instantiate(dataObjectPrefab).GetComponent<DataObject>();
        }
        else
        {
            currentDataObject = DataObject.instance;
        }

        
        WriteSettingsFromUI();

        // Remote matches do not load the scene here; the host's path through SendMatchSettings
        // does that.
        if (currentDataObject.matchSettings.matchType != DataObject.MatchType.Remote)
        {
            EventAggregator.Emit(EventDef.ShowCurtain, (Action)(() => { SceneManager.LoadSceneAsync("MatchScene"); }));
        }
    }

    #region Write in Data

    /// <summary>
    /// Each input is parsed into a local value, falling back to a default when the text is empty,
    /// and all values are then passed to the DataObject in one SetSettings call; non-numeric text
    /// makes the parse throw and nothing is written.
    /// </summary>
    public void WriteSettingsFromUI()
    {
        float tempFlight;
        float tempPlan;
        float tempReview;
        float tempDist;
        float tempBear;
        float tempLWHeading;
        
        bool tempGTP = true;
        bool tempDP = false;
        int tempPTP;
        int tempPtD;
        int tempRP;
        float tempRSH;
        int tempLP;
        float tempLSH;
        bool tempFF;
        bool tempRG;
        // Used only when the time-of-day dropdown or its presets are not assigned.
        float[] tempTimeOfDayOptions = new float[3] { 63, 0.135f, 0.03f }; // Defaults
        if (flightTime.text != "")
        {
            tempFlight = float.Parse(flightTime.text);
        }
        else
        {
            tempFlight = 0;
        }
        if (planTime.text != "")
        {
            tempPlan = float.Parse(planTime.text);
        }
        else
        {
            tempPlan = 0;
        }
        if(reviewTime.text != "")
        {
            tempReview = float.Parse(reviewTime.text);
        }
        else
        {
            tempReview = 0;
        }
        if(distanceToLW.text != "")
        {
            tempDist = float.Parse(distanceToLW.text);
        }
        else
        {
            tempDist = 0;
        }
        if(bearingToLW.text != "")
        {
            tempBear = float.Parse(bearingToLW.text);
        }
        else
        {
            tempBear = 0;
        }
        if(lwHeading.text != "")
        {
            tempLWHeading = float.Parse(lwHeading.text);
        }
        else
        {
            // An empty heading defaults to 180, while the other numeric fields default to 0.
            tempLWHeading = 180;
        }
        // tempGTP starts true, so any other objective value also leaves the match set to
        // get-to-point.
        if (objective.value == 1)
        {
            tempGTP = true;
            tempDP = false;
        }
        else if (objective.value == 0)
        {
            tempGTP = false;
            tempDP = true;
        }

        int tempTL;
        if(turnLimitField.text != "")
        {
            tempTL = int.Parse(turnLimitField.text);
        }
        else
        {
            tempTL = 0;
        }

        if(planesToReach.text != "")
        {
            tempPTP = int.Parse(planesToReach.text);
        }
        else
        {
            tempPTP = 0;
        }
        if(planesToDestroy.text != "")
        {
            tempPtD = int.Parse(planesToDestroy.text);
        }
        else
        {
            tempPtD = 0;
        }
        if(rafNoOfPlanes.text != "")
        {
            tempRP = int.Parse(rafNoOfPlanes.text);
        }
        else
        {
            tempRP = 0;
        }

        if(rafStartingHeight.text != "")
        {
            tempRSH = float.Parse(rafStartingHeight.text);
        }
        else
        {
            tempRSH = 0;
        }

        string tempRP1; //Player1 squad ID
        if(p1SquadID.text != "")
        {
            tempRP1 = p1SquadID.text;
        }
        else
        {
            tempRP1 = "P1";
        }

        if(luftNoOfPlanes.text != "")
        {
            tempLP = int.Parse(luftNoOfPlanes.text);
        }
        else
        {
            tempLP = 0;
        }

        if(luftStartingHeight.text != "")
        {
            tempLSH = float.Parse(luftStartingHeight.text);
        }
        else
        {
            tempLSH = 0;
        }

        string tempLP1; //Player2 squad ID
        if(p2SquadID.text != "")
        {
            tempLP1 = p2SquadID.text;
        }
        else
        {
            tempLP1 = "P2";
        }

        float tempGameplaySpeed;
        if(gameplaySpeed.text != "")
        {
            tempGameplaySpeed = float.Parse(gameplaySpeed.text);
        }
        else
        {
            // Empty gameplay speed falls back to 100 and empty damage loss to 0.3.
            tempGameplaySpeed = 100;
        }

        float tempDamageLossPerSecond;
        if(damageLossPerSecond.text != "")
        {
            tempDamageLossPerSecond = float.Parse(damageLossPerSecond.text);
        }
        else
        {
            tempDamageLossPerSecond = 0.3f;
        }

        if (friendlyFireToggle.isOn == true)
        {
            tempFF = true;
        }
        else
        {
            tempFF = false;
        }

        // The friendly-collision toggle is carried in tempRG and passed in the argument slot after
        // the turn limit.
        if (friendlyCollisionToggle.isOn == true)
        {
            tempRG = true;
        }
        else
        {
            tempRG = false;
        }


        int tempRPlanePref = rafplaneType.value;
        int tempLPlanePref = lwplaneType.value;

        bool tempHostIsRAF = HostIsRAFToggle.isOn;

        bool tempIsHotseat = IsHotseatToggle.isOn;

        // When advantageLW is assigned and set to 0 to 3, its preset replaces the typed bearing,
        // heading and distance. For example, value 1 gives bearing 45, heading 180 and distance
        // 10. Any other value leaves the typed values in effect.
        if(advantageLW)
        {
            //0 = opposing flights on parallel headings, LW is 5 degrees left of camera, 500m diff
            //1 = opposing flights on parallel heading, LW is 45 degrees left of camera, 10m diff
            //2 = opposing flights in converging formation, 500m diff
            //3 = LW bearing 180, heading 0, 500m diff
            switch (advantageLW.value)
            {
                case 0:
                    tempBear = 5;
                    tempLWHeading = 180;
                    tempDist = 500;
                    break;
                case 1:
                    tempBear = 45;
                    tempLWHeading = 180;
                    tempDist = 10;
                    break;
                case 2:
                    tempBear = 0;
                    tempLWHeading = 0;
                    tempDist = 500;
                    break;
                case 3:
                    tempBear = 180;
                    tempLWHeading = 0;
                    tempDist = 500;
                    break;
            }
        }

        if (timeOfDay != null && timeOptions != null)
        {
            // The dropdown value is used directly as the array index, which assumes the dropdown's
            // options match timeOptions one for one.
            tempTimeOfDayOptions = timeOptions[timeOfDay.value].getOptions();
        }

        CamoData tempRAFCustomCamo = _rafCustomCamo;
        CamoData tempLWCustomCamo = _lwCustomCamo;

        //And now send these to the DataObject.

        if (currentDataObject)
        {
            // The argument order is positional and has to match SetSettings exactly; the literal
            // true takes the place after friendly fire, and the remote-ghost toggle is not read.
            currentDataObject.SetSettings(
                tempFlight, tempPlan, tempReview,
                tempDist, tempGTP, tempDP,
                tempPTP, tempPtD, tempRP,
                tempRSH, tempLP, tempLSH,
                tempFF, true, tempTimeOfDayOptions,
                tempGameplaySpeed, tempTL, tempRG,
                tempRP1, tempLP1,
                tempRPlanePref, tempLPlanePref,
                tempDamageLossPerSecond, tempHostIsRAF, tempIsHotseat,
                tempBear, tempLWHeading,
                tempRAFCustomCamo, tempLWCustomCamo);
        }
    }
    #endregion

    public void RandomiseStartPositions()
    {
        // Integer Random.Range excludes its upper bound, so the Luftwaffe height is 300 to 1799,
        // and the RAF height is that value plus -350 to 349.
        luftStartingHeight.text = UnityEngine.Random.Range(300, 1800).ToString();
        rafStartingHeight.text = (int.Parse(luftStartingHeight.text) + UnityEngine.Random.Range(-350, 350)).ToString();

        // Value 5 matches no preset in WriteSettingsFromUI, so the random distance, bearing and
        // heading typed below are the ones that get saved.
        advantageLW.value = 5;
        distanceToLW.text = UnityEngine.Random.Range(100, 1000).ToString();
        bearingToLW.text = UnityEngine.Random.Range(0, 359).ToString();
        lwHeading.text = UnityEngine.Random.Range(0, 359).ToString();
    }
}
