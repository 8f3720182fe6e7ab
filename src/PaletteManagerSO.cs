/*
 * Holds the team color palettes as a single scene instance and hands the right one to callers,
 * either by air force or by air section, under one of two coloring schemes. Each palette property
 * returns a palette read from a text config under streaming assets when one was loaded, and
 * otherwise the palette on the assigned ScriptableObject asset. Awake registers the instance,
 * Start optionally loads the config and hooks the airspace-cleared event, and Update fires the
 * refresh delegate once on the first frame and then every frame while live updates are switched
 * on. Palettes picked for a section are cached by squadron ID until the airspace is cleared, so a
 * section keeps its first palette until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed class PaletteManagerSO : MonoBehaviour
{
    //---************************** TEXT COLOR

    [SerializeField] Color _friendlyTextColor;
    [SerializeField] Color _enemyTextColor;

    #region If ColoringScheme == FriendlyVsEnemy

    [Space(10)]
    [Header("-- for FriendlyVsEnemy coloring scheme--")]
    [SerializeField] PaletteScriptableObject _PaletteControllable;
    /// <summary>
    /// Filled only by LoadConfig from a palette file. While null, the matching property falls back
    /// to the asset's palette. The same pairing holds for every internal field below.
    /// </summary>
    PaletteData _internalPaletteControllable = null;

    [SerializeField] PaletteScriptableObject _PaletteFriendly;
    PaletteData _internalPaletteFriendly = null;

    [SerializeField] PaletteScriptableObject _PaletteEnemy;
    PaletteData _internalPaletteEnemy = null;

    #endregion

    #region If ColoringScheme == RAFvsLuftwaffe

    [Space(10)]
    [Header("-- for RAFvsLuftwaffe coloring scheme--")]
    [SerializeField] PaletteScriptableObject _PaletteRAF;
    PaletteData _internalPaletteRAF = null;

    [SerializeField] PaletteScriptableObject _PaletteControllingPlayerRAF;
    PaletteData _internalPaletteControllingPlayerRAF = null;

    [SerializeField] PaletteScriptableObject _PaletteLW;
    PaletteData _internalPaletteLW = null;

    [SerializeField] PaletteScriptableObject _PaletteControllingPlayerLW;
    PaletteData _internalPaletteControllingPlayerLW = null;

    #endregion


    /// <summary>
    /// Serialises the reads of _instance in Instance with the check and set in Awake.
    /// </summary>
    private static readonly object padlock = new object();
    public delegate void RefreshColors();
    /// <summary>
    /// The handlers called by NotifyRefreshColors. SubscribeToRefresh keeps each handler in the
    /// list at most once.
    /// </summary>
    public RefreshColors NotifyRefreshColors_Delegate;
    /// <summary>
    /// Flipped by the backslash key. While true, Update calls every subscriber each frame.
    /// </summary>
    bool _updateRefreshColors = false;
    /// <summary>
    /// Makes Update send one notification on its first run, after this object's Start has had the
    /// chance to load the config.
    /// </summary>
    bool _firstRefreshComplete = false;



    /// <summary>
    /// When false, only the assets and the inspector scheme are used until RefreshConfig is called.
    /// </summary>
    [SerializeField] bool _automaticallyLoadConfigFromFile = true;
    /// <summary>
    /// Inspector default. LoadConfig replaces it only when the file's ColoringScheme value parses
    /// as a member of the enum.
    /// </summary>
    [SerializeField] ColoringScheme _coloringScheme = ColoringScheme.FriendlyVsEnemy;

    static PaletteManagerSO _instance = null;
    /// <summary>
    /// Returns the registered instance, which may be null. It logs an error when the instance is
    /// null, unless the application is already quitting.
    /// </summary>
    public static PaletteManagerSO Instance
    {
        get
        {
            lock (padlock)
            {
                if (_instance == null)
                {
                    if (!Quitting)
                    {
                        Debug.LogError("Palette Manager instance is null");
                    }
                }
                return _instance;
            }
        }
    }



    /// <summary>
    /// Quit is hooked before the duplicate check, so every instance that wakes also sets the
    /// quitting flag. The first instance to wake becomes the instance; any later one removes
    /// itself.
    /// </summary>
    private void Awake()
    {
        Application.quitting += Quit;
        lock (padlock)
        {
            if (_instance != null)
            {
                // Destroys the whole GameObject, not just this component, so any other components
                // on a duplicate go with it.
                Destroy(this.gameObject);
                Debug.LogError("Palette Manager found duplicate, destroyed self.");
            }
            else
            {
                _instance = this;
            }
        }


    }

    /// <summary>
    /// Static so that the static Instance getter can read it, and so it outlives any one instance.
    /// </summary>
    static bool Quitting = false;
    static void Quit()
    {
        Quitting = true;
    }

    //---**********************************************
    //---*** Getters
    //---**********************************************

    public PaletteData PaletteControllable
    {
        // A palette loaded from the config takes precedence. Without one, the serialized asset
        // must be assigned, or dereferencing it throws. The other six properties follow the same
        // rule.
        get
        {
            if (_internalPaletteControllable != null)
            {
                return _internalPaletteControllable;
            }
            return _PaletteControllable._palette;
        }
    }

    public PaletteData PaletteFriendly
    {
        get
        {
            if (_internalPaletteFriendly != null)
            {
                return _internalPaletteFriendly;
            }
            return _PaletteFriendly._palette;
        }
    }

    public PaletteData PaletteEnemy
    {
        get
        {
            if (_internalPaletteEnemy != null)
            {
                return _internalPaletteEnemy;
            }
            return _PaletteEnemy._palette;
        }
    }

    public PaletteData PaletteRAF
    {
        get
        {
            if (_internalPaletteRAF != null)
            {
                return _internalPaletteRAF;
            }

            return _PaletteRAF._palette;
        }
    }

    public PaletteData PaletteControllingPlayerRAF
    {
        get
        {
            if (_internalPaletteControllingPlayerRAF != null)
            {
                return _internalPaletteControllingPlayerRAF;
            }

            return _PaletteControllingPlayerRAF._palette;
        }
    }

    public PaletteData PaletteLW
    {
        get
        {
            if (_internalPaletteLW != null)
            {
                return _internalPaletteLW;
            }

            return _PaletteLW._palette;
        }
    }

    public PaletteData PaletteControllingPlayerLW
    {
        get
        {
            if (_internalPaletteControllingPlayerLW != null)
            {
                return _internalPaletteControllingPlayerLW;
            }

            return _PaletteControllingPlayerLW._palette;
        }
    }


    //---**********************************************
    //---*** Functional


    void Start()
    {
        // Loading here, before Update's first-frame notification, means the first refresh already
        // uses the config overrides.
        if (_automaticallyLoadConfigFromFile)
        {
            LoadConfig();
        }

        // Clearing the airspace empties the per-squadron cache, so sections asked for afterwards
        // get a palette chosen under the current scheme and players.
        CyreNor.Airspace.OnAirspaceCleared += HandleAirspaceCleared;
    }

    void OnDestroy()
    {
        // Detaches the handler so the event no longer calls into this destroyed manager.
        CyreNor.Airspace.OnAirspaceCleared -= HandleAirspaceCleared;
    }

    void Update()
    {
        // One refresh on the first frame, so subscribers start out with the loaded colors even
        // when live updates are off.
        if (!_firstRefreshComplete)
        {
            NotifyRefreshColors();
            _firstRefreshComplete = true;
        }

        // Backslash toggles live updates and writes the matching status text into
        // UpdatingColorsWarning for the inspector.
        if (Input.GetKeyDown(KeyCode.Backslash))
        {
            _updateRefreshColors = !_updateRefreshColors;

            if (_updateRefreshColors)
            {
                UpdatingColorsWarning = "WARNING! COLOR UPDATES LIVE YOU FOOL!";
                Debug.LogWarning("Palette Manager started updating colors live", this.transform);
            }
            else
            {
                UpdatingColorsWarning = "+++ COLOR UPDATES ARE NOT LIVE +++";
            }
        }

        // While live, every subscriber runs each frame, so changes to the palette data they read
        // show up on the next frame.
        if (_updateRefreshColors)
        {
            NotifyRefreshColors();
        }
    }

    /// <summary>
    /// Shown in the inspector as a text area. It is overwritten each time backslash is pressed.
    /// </summary>
    [Space(10)]
    [TextArea]
    public string UpdatingColorsWarning;





    #region Config File


    /// <summary>
    /// Re-reads the config, then notifies subscribers so they read the newly loaded palettes.
    /// Section palettes already in the cache keep pointing at the palettes they were given until
    /// the airspace is cleared.
    /// </summary>
    public void RefreshConfig()
    {
        LoadConfig();
        NotifyRefreshColors();
    }



    /// <summary>
    /// Reads the PaletteConfig chunk of Config/PaletteConfig.txt under streaming assets. Every key
    /// is optional: a missing key, an unparsable scheme, or a palette file that fails to load
    /// leaves the current value as it was. If the chunk is missing, nothing changes at all.
    /// </summary>
    void LoadConfig()
    {
       

        ParserFile.CParserFile parserFile = new ParserFile.CParserFile(Application.streamingAssetsPath + "/Config/PaletteConfig.txt");
        ParserFile.CParserFileChunk chunk = parserFile.GetChunk("PaletteConfig");

        if (chunk != null)
        {
            // One string is reused for every key. GetString fills it by ref, and each use is
            // guarded by GetString's bool result.
            string _internalName = "";
            bool result;



            // new ColoringScheme() is the zero member, RAFvsLuftwaffe, but it is applied only when
            // parsing succeeds.
            ColoringScheme newColoringScheme = new ColoringScheme();
            result = (chunk.GetString("ColoringScheme", ref _internalName));
            if (result)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric text, so "0"
                // selects RAFvsLuftwaffe and "1" selects FriendlyVsEnemy.
                result = (Enum.TryParse<ColoringScheme>(_internalName, out newColoringScheme));
            }
            if (result)
            {
                _coloringScheme = newColoringScheme;
            }


            // Each palette key names a file in the same Config folder, including its extension.
            // PaletteDataFromFilename returns null on any exception, and a null result keeps the
            // earlier palette.
            result = (chunk.GetString("PaletteControllable", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteControllable = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteControllingPlayerLW", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteControllingPlayerLW = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteControllingPlayerRAF", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteControllingPlayerRAF = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteEnemy", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteEnemy = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteFriendly", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteFriendly = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteLW", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteLW = paletteDataFromFilename;
                }
            }

            result = (chunk.GetString("PaletteRAF", ref _internalName));
            if (result)
            {
                PaletteData paletteDataFromFilename = PaletteDataFromFilename(_internalName);
                if (paletteDataFromFilename != null)
                {
                    _internalPaletteRAF = paletteDataFromFilename;
                }
            }

        }
    }


    /// <summary>
    /// Builds a new PaletteData from the Palette chunk of the named file. Each value is parsed with
    /// ColorUtility.TryParseHtmlString, which takes forms such as #RRGGBB, #RRGGBBAA or a color
    /// name. A key that is missing or fails to parse leaves that field as new PaletteData() left
    /// it.
    /// </summary>
    PaletteData PaletteDataFromFilename(string filename)
    {
        string versionConfigPath = Application.streamingAssetsPath + "/Config/" + filename;
        Debug.Log("Load palette config: " + versionConfigPath);
        try
        {
            ParserFile.CParserFile parserFile = new ParserFile.CParserFile(versionConfigPath);

            ParserFile.CParserFileChunk chunk;

            PaletteData newPaletteData = new PaletteData();

            chunk = parserFile.GetChunk("Palette");
            if (chunk != null)
            {
                string _internalName = "";

                // Reused for each key. It is only written into the palette when TryParseHtmlString
                // reports success.
                Color _internalColor;

                if (chunk.GetString("MovingGhostColorsMaterialColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._movingGhostColors.materialColor = _internalColor;
                    }
                }



                if (chunk.GetString("StaticGhostColorsMaterialColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._staticGhostColors.materialColor = _internalColor;
                    }
                }


                if (chunk.GetString("StaticGhostColorsUndersideColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._staticGhostColors.undersideColor = _internalColor;
                    }
                }
                if (chunk.GetString("PlanningTrailColorsProjectionLineColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._planningTrailColors.ProjectionLineColor = _internalColor;
                    }
                }
                if (chunk.GetString("ReviewTrailColorsHistoryLineColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._reviewTrailColors.HistoryLineColor = _internalColor;
                    }
                }
                if (chunk.GetString("HeightStickColorsGhostHigherThanColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._heightStickColors.GhostHigherThanColor = _internalColor;
                    }
                }
                if (chunk.GetString("HeightStickColorsGhostLowerThanColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._heightStickColors.GhostLowerThanColor = _internalColor;
                    }
                }
                if (chunk.GetString("HeightStickColorsHigherThanColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._heightStickColors.HigherThanColor = _internalColor;
                    }
                }
                if (chunk.GetString("HeightStickColorsLowerThanColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._heightStickColors.LowerThanColor = _internalColor;
                    }
                }
                if (chunk.GetString("GroupBadgeColorsImageColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._groupBadgeColors.ImageColor = _internalColor;
                    }
                }
                if (chunk.GetString("GroupBadgeColorsImageColor2", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._groupBadgeColors.ImageColor2 = _internalColor;
                    }
                }
                if (chunk.GetString("ReticleColorsMarkerColor1", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._reticleColors.MarkerColor1 = _internalColor;
                    }
                }
                if (chunk.GetString("ReticleColorsMarkerColor2", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._reticleColors.MarkerColor2 = _internalColor;
                    }
                }
                if (chunk.GetString("OutlineColorsOutlineColor1", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._outlineColors.OutlineColor1 = _internalColor;
                    }
                }
                if (chunk.GetString("OutlineColorsOutlineColor2", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._outlineColors.OutlineColor2 = _internalColor;
                    }
                }
                if (chunk.GetString("MenuTabColorTabColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._menuTabColor.TabColor = _internalColor;
                    }
                }
                if (chunk.GetString("PlayerBarColorBarColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._playerBarColor.BarColor = _internalColor;
                    }
                }
                if (chunk.GetString("HUDTextColorTextColor", ref _internalName))
                {
                    if (ColorUtility.TryParseHtmlString(_internalName, out _internalColor))
                    {
                        newPaletteData._hudTextColor.TextColor = _internalColor;
                    }
                }
            }
            // Returned even when the file has no Palette chunk; in that case every field keeps its
            // constructed default.
            return newPaletteData;
        }

        catch (Exception e)
        {
            // Any exception while reading or filling the palette is logged and becomes null, which
            // LoadConfig treats as "keep the current palette".
            Debug.LogError(e);
            return null;
        }

    }

    #endregion


    void HandleAirspaceCleared()
    {
        _masterSectionToPaletteIndex.Clear();
    }



    /// <summary>
    /// Maps a squadron ID to the palette first chosen for it. SubscribeAirSection adds entries, and
    /// HandleAirspaceCleared empties the map.
    /// </summary>
    Dictionary<string, PaletteData> _masterSectionToPaletteIndex = new Dictionary<string, PaletteData>();



    //---********************************************************
    //---********************************************************



    #region New basic refresh colors

    public static void SubscribeToRefresh(RefreshColors entityToSubscribe)
    {
        // Removing first keeps a single copy per handler: removing a delegate that is not in the
        // list does nothing, so subscribing twice still leaves one entry.
        Instance.NotifyRefreshColors_Delegate -= entityToSubscribe;
        Instance.NotifyRefreshColors_Delegate += entityToSubscribe;
    }

    public static void Unsubscribe(RefreshColors entityToUnsubscribe)
    {
        // Removes one copy of the handler; a handler that was never subscribed leaves the list
        // unchanged.
        Instance.NotifyRefreshColors_Delegate -= entityToUnsubscribe;
    }

    public void NotifyRefreshColors()
    {
        // The delegate is null when nobody has subscribed.
        if (NotifyRefreshColors_Delegate != null)
        {
            NotifyRefreshColors_Delegate();
        }
    }

    #endregion


    /// <summary>
    /// RAFvsLuftwaffe picks palettes by air force. FriendlyVsEnemy picks them by how a section
    /// relates to the first local player. The numeric values follow this member order.
    /// </summary>
    enum ColoringScheme
    {
        RAFvsLuftwaffe,
        FriendlyVsEnemy
    }


    /// <summary>
    /// Sections that share a squadron ID share one palette: the first request chooses it and later
    /// requests read the cache. This reads _instance directly, so the manager must already have
    /// woken.
    /// </summary>
    public static PaletteData GetPaletteViaAirSection(CyreNor.AirSection sectionToColor)
    {
        PaletteData returnPalette = null;
        if (_instance._masterSectionToPaletteIndex.ContainsKey(sectionToColor._SquadronID))
        {
            returnPalette = _instance._masterSectionToPaletteIndex[sectionToColor._SquadronID];
        }
        else
        {
            returnPalette = SubscribeAirSection(sectionToColor);
        }

        return returnPalette;
    }


    public static PaletteData GetPaletteViaAirforce(CyreNor.AirForceType airForceType)
    {
        // Scenario-editor scenes and bot matches always color by air force, whatever scheme is
        // configured.
        if (_instance._coloringScheme == ColoringScheme.RAFvsLuftwaffe || CyreNor.ScrambleEngineManager.ActiveGameplayManager is CyreNor.ScenarioEditorManager || CyreNor.ScrambleEngineManager.RunMatchesAsBotMatches)
        {
            if (airForceType == CyreNor.AirForceType.RoyalAirForce)
            {
                return _instance.PaletteRAF;
            }
            else if (airForceType == CyreNor.AirForceType.Luftwaffe)
            {
                return _instance.PaletteLW;
            }
        }
        else if (_instance._coloringScheme == ColoringScheme.FriendlyVsEnemy)
        {
            // The first local player's first plane sets the friendly air force. Any exception
            // while reaching it, such as having no players or no planes, falls through to the
            // enemy palette.
            try
            {
                if (CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers[0].MyPlanes()[0].info.airForce == airForceType)
                {
                    return _instance.PaletteFriendly;
                }
            }
            catch
            {

            }


            return _instance.PaletteEnemy;

        }
        // Reached on the air-force path when airForceType is neither of the two handled values.
        return null;
    }


    /// <summary>
    /// Chooses a palette for the section and caches it under its squadron ID. Under air-force
    /// coloring, a section controlled by a LocalPlayerManager gets its air force's
    /// controlling-player palette. Under FriendlyVsEnemy, for example with local player 0 flying
    /// RAF: that player's own section gets PaletteControllable, another RAF section gets
    /// PaletteFriendly, and a Luftwaffe section gets PaletteEnemy. With no local players, every
    /// section gets PaletteEnemy.
    /// </summary>
    static PaletteData SubscribeAirSection(CyreNor.AirSection sectionToSubscribe)
    {
        // Guards the Dictionary.Add below, which throws on a key that is already present.
        if (_instance._masterSectionToPaletteIndex.ContainsKey(sectionToSubscribe._SquadronID))
        {
            Debug.LogError("Section " + sectionToSubscribe._SquadronID + " is already subscribed.");
            return _instance._masterSectionToPaletteIndex[sectionToSubscribe._SquadronID];
        }

        PaletteData returnPalette = null;



        if (_instance._coloringScheme == ColoringScheme.RAFvsLuftwaffe || CyreNor.ScrambleEngineManager.ActiveGameplayManager is CyreNor.ScenarioEditorManager || CyreNor.ScrambleEngineManager.RunMatchesAsBotMatches)
        {
            if (sectionToSubscribe._AirForce == CyreNor.AirForceType.RoyalAirForce)
            {
                if (sectionToSubscribe._ControllingPlayer is CyreNor.LocalPlayerManager)
                {
                    returnPalette = _instance.PaletteControllingPlayerRAF;
                }
                else
                {
                    returnPalette = _instance.PaletteRAF;
                }
            }
            else if (sectionToSubscribe._AirForce == CyreNor.AirForceType.Luftwaffe)
            {
                if (sectionToSubscribe._ControllingPlayer is CyreNor.LocalPlayerManager)
                {
                    returnPalette = _instance.PaletteControllingPlayerLW;
                }
                else
                {
                    returnPalette = _instance.PaletteLW;
                }
            }
        }
        else if (_instance._coloringScheme == ColoringScheme.FriendlyVsEnemy)
        {
            // Ownership is matched by player ID, and the friendly air force is taken from the
            // first local player's first section; each index is guarded by a Count check.
            if (CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers.Count > 0 && sectionToSubscribe._ControllingPlayerID == CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers[0].PlayerID)
            {
                returnPalette = _instance.PaletteControllable;
            }
            else if(CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers.Count > 0 && CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers[0].MySections.Count > 0 && sectionToSubscribe._AirForce == CyreNor.ScrambleEngineManager.PlayerModel.LocalPlayers[0].MySections[0]._AirForce)
            {
                returnPalette = _instance.PaletteFriendly;
            }
            else
            {
                returnPalette = _instance.PaletteEnemy;
            }
        }

        // A null result, from an unhandled air force, is cached too, so that squadron keeps
        // getting null until the airspace is cleared.
        _instance._masterSectionToPaletteIndex.Add(sectionToSubscribe._SquadronID, returnPalette);
        return returnPalette;
    }





	/// <summary>
	/// Reads the HUD text color from the palette GetPaletteViaAirforce picks, so that palette must
	/// not be null.
	/// </summary>
	public static Color GetAirforceTextColor(CyreNor.AirForceType airforceToWrite)
    {
        return GetPaletteViaAirforce(airforceToWrite)._hudTextColor.TextColor;
    }

}


/// <summary>
/// Serializable so Unity stores it inside PaletteScriptableObject assets. PaletteDataFromFilename
/// also builds instances from config text.
/// </summary>
[System.Serializable]
public class PaletteData
{
    public MovingGhostColors _movingGhostColors;
    public StaticGhostColors _staticGhostColors;
    public GhostOutlineColors _ghostOutlineColors;
    public PlanningTrailColors _planningTrailColors;
    public ReviewTrailColors _reviewTrailColors;
    public HeightStickColors _heightStickColors;
    public GroupBadgeColors _groupBadgeColors;
    public ReticleColors _reticleColors;
    public OutlineColors _outlineColors;
    public MenuTabColor _menuTabColor;
    public PlayerBarColor _playerBarColor;
    public HUDTextColor _hudTextColor;
}
