using System.Collections.Generic;
using CyreNor;
using CyreNor.AISystem;
using CyreNor.Options;
using Enviro;
using Torletro.PlayerLogin;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using static Example.Host;

namespace Example
{
    // The main scene: the engine manager and the managers, cameras and screens the code looks up, with the
    // serialized fields a designer would set and the data assets they reference loaded from Assets/Resources.
    public static class MainScene
    {
        public static ScrambleEngineManager Engine { get; private set; }
        public static BannerMessageManager Banner { get; private set; }
        public static GameOverScreen GameOver { get; private set; }
        public static PauseMenuButtons PauseMenu { get; private set; }

        public static MatchRules DefaultRules => new MatchRules
        {
            TurnCount = 15, PlanningSeconds = 3, ReviewSeconds = 0, ObserveSeconds = 0, TurnSimTime = 2.3f, BoundsRadius = 3000
        };

        public static void Build(bool botMatches = false)
        {
            // The AI thinks on its own thread: a reset waits for it before tearing the scene down.
            EngineLoop.Resetting -= WaitForAI;
            EngineLoop.Resetting += WaitForAI;
            Templates.Build();
            EngineLoop.BuildScene(() =>
            {
                BuildEngine(botMatches);
                BuildManagers();
                BuildCamera();
                BuildScreens();
                DebugTools.Build(Engine);
                Scenarios.Build();
            });
        }

        static void BuildEngine(bool botMatches)
        {
            GameObject root = Go("ScrambleEngineManager");
            Engine = root.AddComponent<ScrambleEngineManager>();
            AIManager ai = Add<AIManager>(root.transform, "AIManager");
            ai.Set("_debugUI", Add<AIManagerUI>(root.transform, "AIManagerUI", false, true))
              .Set("_globalAISettings", Load<AISettings>("AI/Settings"))
              .Set("_defaultAIPersonality", Load<AIPlayerPersonality>("AI/Personality_Default"))
              .Set("_allPersonalities", new List<AIPlayerPersonality> { Load<AIPlayerPersonality>("AI/Personality_Default") });
            FlightPathManager paths = Add<FlightPathManager>(root.transform, "FlightPathManager", false);
            paths.Set("_automaticallyLoadConfigFromFile", true);
            Engine.Set("_setUpScreensManager", Add<SetUpScreensManager>(root.transform, "SetUpScreensManager"))
                  .Set("_playerModel", Add<PlayerModel>(root.transform, "PlayerModel"))
                  .Set("_aiManager", ai)
                  .Set("_flightPathManager", paths)
                  .Set("_controlsInputPanel", ControlsPanel(root.transform))
                  .Set("_matchManagerPrefab", Resources.Load<GameObject>("Templates/MatchManager"))
                  .Set("_defaultMatchRules", DefaultRules)
                  .Set("_opt_AllowFkeysInBuilds", true);
            Engine._runMatchesAsBotMatches = botMatches;
        }

        // The flight controls panel with blank art. Its own LateUpdate stands in for the base class's cached redraw, so
        // it redraws when the selection changes, as set in the scene.
        static ControlSurfacesPanel ControlsPanel(Transform parent)
            => Blank(Add<ControlSurfacesPanel>(parent, "ControlSurfacesPanel", ui: true).Set("_updateWhenSelectionChanges", true).Set("_cacheUpdates", false));

        static void BuildManagers()
        {
            Go("UIMaster").AddComponent<UIMaster>();
            GameObject events = Go("EventSystem");
            events.AddComponent<UIFocusManager>().Set("_rewiredEventSystem", events.AddComponent<UnityEngine.EventSystems.EventSystem>());
            Go("Airspace").AddComponent<Airspace>();
            Go("TurretMaster").AddComponent<TurretMaster>();
            Go("GunMaster").AddComponent<GunMaster>();
            Go("ProjectileMaster").AddComponent<ProjectileMaster>()._ForceDamageOnBigSphereEnter = true;
            Go("PlayerIdentityManager").AddComponent<PlayerIdentityManager>();
            GameObject server = Go("ScrambleServerManager");
            server.AddComponent<ScrambleServerManager>()
                  .Set("_multiplayerScenarioDefinitionWrapper", server.AddComponent<MultiplayerScenarioDefinitionWrapper>());
            Go("FlightModel").AddComponent<FlightModel>().StallParameters = Load<StallDefinition>("Stall");
            Go("GameplayParameters").AddComponent<GameplayParameters>().Set("_data", Load<GameplayParametersData>("GameplayParameters"));
            PaletteManagerSO palettes = Go("PaletteManager").AddComponent<PaletteManagerSO>().Set("_automaticallyLoadConfigFromFile", true);
            foreach (string p in new[] { "RAF", "LW", "ControllingPlayerRAF", "ControllingPlayerLW", "Friendly", "Enemy", "Controllable" })
            {
                palettes.Set("_Palette" + p, Load<PaletteScriptableObject>("Palettes/" + p));
            }
            Go("PrefabLibrary").AddComponent<PrefabLibrary>().LibraryData = Load<PrefabLibraryData>("PrefabLibraryData");
            Go("FmodMasterController").AddComponent<FmodMasterController>();
            Go("ShipManager").AddComponent<ShipManager>().Set("_shipPrefabs", new List<GameObject> { Resources.Load<GameObject>("Templates/Ship") });
            EnviroManager enviro = Go("EnviroManager").AddComponent<EnviroManager>();
            enviro.Time = Load<EnviroTimeModule>("Atmospherics/ClearDawn/Time");
            enviro.Sky = Load<EnviroSkyModule>("Atmospherics/ClearDawn/Sky");
            enviro.Lighting = Load<EnviroLightingModule>("Atmospherics/ClearDawn/Lighting");
            enviro.Fog = Load<EnviroFogModule>("Atmospherics/ClearDawn/Fog");
            enviro.VolumetricClouds = Load<EnviroVolumetricCloudsModule>("Atmospherics/ClearDawn/VolumetricClouds");
            enviro.FlatClouds = Load<EnviroFlatCloudsModule>("Atmospherics/ClearDawn/FlatClouds");
            enviro.Reflections = Load<EnviroReflectionsModule>("Atmospherics/ClearDawn/Reflections");
            GameObject atmospherics = Go("AtmosphericsManager");
            AtmosphericsCameraHeightAffector height = atmospherics.AddComponent<AtmosphericsCameraHeightAffector>()
                .Set("_blenderMaterial", new Material((Shader)null)).Set("_oceanMaterial", new Material((Shader)null));
            height.enabled = false;
            AtmosphericsManager atmos = atmospherics.AddComponent<AtmosphericsManager>().Set("_heightAffector", height)
                .Set("_presets", new List<AtmosphericPreset> { Load<AtmosphericPreset>("Atmospherics/ClearDawn"), Load<AtmosphericPreset>("Atmospherics/ClearNoon") });
            atmos.enabled = false;
            Go("ReplayManager").AddComponent<ReplayManager>();
            Go("StatTracker").AddComponent<StatTracker>();
            Go("OptionsModel").AddComponent<OptionsModel>();
            // The plane-selection controller reads the player's selection keys. A bot-match scene keeps it disabled: with no
            // player section its handler for the planning phase throws (MainPlayer().MySections[0]) and the match stops.
            Go("SelectionTargettingController").AddComponent<SelectionTargettingController>().enabled = !Engine._runMatchesAsBotMatches;
            Go("SquadronLeaderManager").AddComponent<SquadronLeaderManager>();
            Go("ScenarioLibrary").AddComponent<ScenarioLibrary>().Set("_instantActionSettings", Load<EditorScenarioRandomizationSetting>("InstantAction"));
            Go("PilotTraitLibrary").AddComponent<PilotTraitLibrary>().Set("_savedTraitObjects", Traits()).Set("_availableTraitObjects", Traits());
            Go("SquadronManager").AddComponent<SquadronManager>()
                .Set("defaultRAFCamo", Load<CustomPaintjobSO>("Camo/DefaultRAF")).Set("defaultLWCamo", Load<CustomPaintjobSO>("Camo/DefaultLW"));
            Engine.Set("_statTracker", Object.FindObjectOfType<StatTracker>());
        }

        static List<PilotTrait_ScriptObj> Traits() => new List<PilotTrait_ScriptObj>(Resources.LoadAll<PilotTrait_ScriptObj>("Traits"));

        static void BuildCamera()
        {
            GameObject cam = Go("Main Camera");
            Camera camera = cam.AddComponent<Camera>();
            cam.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            cam.AddComponent<Light>();
            Engine._mainCamera = camera;
            Engine._masterScrambleCam = cam.AddComponent<ScrambleCam>().Set("_myCamera", camera);
        }

        static void WaitForAI()
        {
            (Object.FindObjectOfType<AIManager>()?.Get("_aiProcessThread") as System.Threading.Thread)?.Join();
        }

        static void BuildScreens()
        {
            Transform canvas = Go("Canvas", null, true, true).transform;
            canvas.gameObject.AddComponent<Canvas>();
            GameObject banner = Go("BannerMessage", canvas, true, true);
            RectTransform curtain = Add<RectTransform>(banner.transform, "Curtain");
            Banner = banner.AddComponent<BannerMessageManager>()
                .Set("_curtain", curtain).Set("_canvasGroup", banner.AddComponent<CanvasGroup>())
                .Set("_curtainText", Add<TextMeshProUGUI>(curtain, "CurtainText", ui: true))
                .Set("_buttonHoldText", Add<TextMeshProUGUI>(curtain, "ButtonHoldText", ui: true))
                .Set("_alphaTransitionDuration", 0.2f).Set("_transitionInDuration", 0.3f)
                .Set("_transitionHoldDuration_default", 0.75f).Set("_transitionOutDuration", 0.3f);
            Banner.buttonActionToAdvance = 108;
            Engine._bannerMessageObject = Banner;

            GameObject scrubber = Go("HistoryScrubber", canvas, true, true);
            GameObject sliderGo = Go("Slider", scrubber.transform, true, true);
            scrubber.AddComponent<HistoryScrubber>()
                .Set("ScrubberUIObject", Go("Scrubber", scrubber.transform, true, true))
                .Set("SliderUIObject", sliderGo.AddComponent<Slider>()).Set("SliderCanvasGroup", sliderGo.AddComponent<CanvasGroup>())
                .Set("fameCountText", Add<TextMeshProUGUI>(scrubber.transform, "FrameCount", ui: true))
                .Set("_turnCountText", Add<TextMeshProUGUI>(scrubber.transform, "TurnCount", ui: true))
                .Set("_reviewLengthText", Add<TextMeshProUGUI>(scrubber.transform, "ReviewLength", ui: true))
                .Set("_leaveReviewText", Add<TextMeshProUGUI>(scrubber.transform, "LeaveReview", ui: true))
                .Set("_reviewLengthImage", Add<Image>(scrubber.transform, "ReviewLengthImage", ui: true))
                .Set("_toggleDurationButtonGroup", Go("DurationButtons", scrubber.transform, true, true));

            GameObject over = Go("GameOverScreen", canvas, true, true);
            GameObject render = Go("Render", over.transform, true, true);
            GameObject overlay = Go("Overlay", render.transform, true, true);
            MatchProgressController progress = Add<MatchProgressController>(over.transform, "MatchProgress", false, true);
            MatchProgressEntry icon = Add<MatchProgressEntry>(EngineLoop.PrefabRoot, "MatchProgressIcon", ui: true)
                .Set("_baseImage", Add<Image>(EngineLoop.PrefabRoot, "Base", ui: true)).Set("_statusOverlay", Add<Image>(EngineLoop.PrefabRoot, "Status", ui: true));
            ((Image)icon.Get("_baseImage")).transform.SetParent(icon.transform, false);
            ((Image)icon.Get("_statusOverlay")).transform.SetParent(icon.transform, false);
            progress.Set("_matchProgressFighterIcon", icon).Set("_matchProgressBomberIcon", icon);
            GameOver = over.AddComponent<GameOverScreen>()
                .Set("_ref_masterRenderParent", render).Set("_ref_overlayContainer", overlay)
                .Set("_ref_matchExitContainter", Go("MatchExit", render.transform, false, true))
                .Set("_ref_saveReplayButtonComponent", Add<Button>(render.transform, "SaveReplay", ui: true))
                .Set("_matchProgressController", progress)
                .Set("_rafFightersContainer", Go("RAFFighters", overlay.transform, true, true).transform)
                .Set("_rafBombersContainer", Go("RAFBombers", overlay.transform, true, true).transform)
                .Set("_luftFightersContainer", Go("LWFighters", overlay.transform, true, true).transform)
                .Set("_luftBombersContainer", Go("LWBombers", overlay.transform, true, true).transform)
                .Set("winnerText", Add<TextMeshProUGUI>(overlay.transform, "WinnerText", ui: true))
                .Set("rafWinText", "RAF victory").Set("lwWinText", "Luftwaffe victory").Set("drawText", "Draw");
            foreach (System.Reflection.FieldInfo f in typeof(UIBaseObject).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                if (f.Name.StartsWith("_displayIn"))
                {
                    f.SetValue(GameOver, true);
                }
            }
            GameOver.buttonsParentGob = Go("Buttons", render.transform, true, true);
            GameOver.statsGob = Go("Stats", overlay.transform, true, true);
            Engine.Set("_gameOverScreen", GameOver);

            GameObject pause = Go("PauseMenu", canvas, true, true);
            RectTransform panel = Add<RectTransform>(pause.transform, "Panel", ui: true);
            PauseMenu = pause.AddComponent<PauseMenuButtons>().Set("_uiBaseObject", panel)
                .Set("_canvasGroup", panel.gameObject.AddComponent<CanvasGroup>()).Set("_backgroundCanvasGroup", pause.AddComponent<CanvasGroup>())
                .Set("_blocker", Go("Blocker", pause.transform, true, true));
            foreach ((string label, string field, UnityEngine.Events.UnityAction click) in new (string, string, UnityEngine.Events.UnityAction)[] {
                ("Resume", "_selectOnOpen", PauseMenu.HandleResumeGame), ("Options", "_optionsButton", PauseMenu.HandleOptionsButton),
                ("Manual", "_manualButton", PauseMenu.HandleManualButton), ("Exit to menu", null, PauseMenu.HandleExitToMenu) })
            {
                Button button = Add<Button>(panel, label, ui: true);
                Add<TextMeshProUGUI>(button.transform, "Label", ui: true).text = label;
                button.onClick.AddListener(click);
                if (field != null)
                {
                    PauseMenu.Set(field, button);
                }
            }
            Replays.BuildSaveDialog(canvas);
        }
    }
}
