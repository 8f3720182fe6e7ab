/*
 * Collects timed command-line options into a static pending list, builds the editor and game-over
 * objects the scene needs, then replays the options frame by frame as a component. Option runs
 * while arguments are parsed and must come before Build. Build copies the pending list into the
 * one Scenarios component it creates and then clears the list. Update counts frames from 1 and
 * performs each action whose frame matches, through the same methods the screens' buttons call.
 * LateUpdate writes the editor UI's visible texts to the console whenever they change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNor;
using TMPro;
using UnityEngine;
using static Example.Host;

namespace Example
{
    // The scenario screens' part of the main scene: the nav grid, the editor manager template with its UI, save
    // menu, change-airframe widget, section and aircraft-slot templates; and the objectives list of the game-over
    // screen. Those screens are not laid out, so its options do what a player does on them through the methods
    // their buttons call (the main menu's Instant Action, the single-player screen's scenario list and Start, the
    // editor's buttons), and it prints the editor UI's texts when they change.
    public sealed class Scenarios : MonoBehaviour
    {
        /// <summary>
        /// Each option carries the frame it runs on after a final '@'. SECTION and SLOT count from
        /// 1 because the editor code below subtracts one from each.
        /// </summary>
        public const string Usage = " [--instant-action@FRAME] [--scenario NAME@FRAME] [--editor-add-section RAF|LW|RAF-bombers|LW-bombers@FRAME]... [--editor-airframe SECTION[.SLOT]:TYPE@FRAME]..."
            + " [--editor-save [NAME]@FRAME]... [--editor-load FILE@FRAME]...  (SECTION, SLOT: from 1)";
        /// <summary>
        /// Local offsets of the editor formation slots; formation n takes the first n entries, so
        /// six formations are built and the largest uses all six offsets.
        /// </summary>
        static readonly Vector3[] Slots = { new Vector3(0, 0, 0), new Vector3(-20, 0, -15), new Vector3(20, 0, -15), new Vector3(40, 0, -30), new Vector3(-40, 0, -30), new Vector3(60, 0, -45) };
        /// <summary>
        /// Options read before Build, in argument order; the list is static because Option runs
        /// before any Scenarios component exists.
        /// </summary>
        static readonly List<(int frame, string option, string value)> s_Pending = new List<(int, string, string)>();
        /// <summary>
        /// This component's own copy of the pending actions, filled by Build.
        /// </summary>
        List<(int frame, string option, string value)> _actions;
        /// <summary>
        /// Frames counted by Update, which increments first; the first Update sees 1, so an action
        /// set for frame 0 never runs.
        /// </summary>
        int _frame;
        /// <summary>
        /// Editor texts as last seen by LateUpdate, so only changes are printed.
        /// </summary>
        string _shown;

        /// <summary>
        /// Consumes args[i] if it is one of the options in Usage, queues it and returns true. Any
        /// other argument, or a valued option with nothing after it, returns false and leaves i
        /// unchanged. For a valued option i is advanced past the value, so the caller's own
        /// increment lands on the next option.
        /// </summary>
        public static bool Option(string[] args, ref int i)
        {
            if (args[i].StartsWith("--instant-action@"))
            {
                // The frame follows the first '@': "--instant-action@120" queues frame 120 with a
                // null value.
                s_Pending.Add((int.Parse(args[i].Substring(args[i].IndexOf('@') + 1)), "--instant-action", null));
                return true;
            }
            if (!new[] { "--scenario", "--editor-add-section", "--editor-airframe", "--editor-save", "--editor-load" }.Contains(args[i]) || i + 1 >= args.Length)
            {
                return false;
            }
            string v = args[i + 1];
            // The value is split at its last '@', so "Name@30" gives frame 30 and value "Name",
            // and a name may itself contain '@'. "--editor-save @40" queues an empty name. A value
            // without '@' makes the frame parse throw.
            s_Pending.Add((int.Parse(v.Substring(v.LastIndexOf('@') + 1)), args[i++], v.Substring(0, v.LastIndexOf('@'))));
            return true;
        }

        /// <summary>
        /// Builds the editor templates under the prefab root and hands the manager to the engine,
        /// then builds the objectives list and finally the player that runs the queued options. It
        /// must run after every Option call, since it takes the pending list as it stands at that
        /// point.
        /// </summary>
        public static void Build()
        {
            Transform root = EngineLoop.PrefabRoot;
            GameObject grid = Go("Navgrid");
            grid.AddComponent<Navgrid_Base>().Set("_ref_gridMeshRenderer", grid.AddComponent<MeshRenderer>());

            var formations = new List<Formation>();
            for (int n = 1; n <= Slots.Length; n++)
            {
                Formation formation = Add<Formation>(root, "EditorFormation" + n);
                // Slot i sits at Slots[i] relative to its formation; formation 3, for example, has
                // a slot at the centre and one 20 units to either side, 15 units back.
                formation.planesInFormation = Slots.Take(n).Select((p, i) => { Transform t = Go("Slot" + i, formation.transform).transform; t.localPosition = p; return t; }).ToList();
                formations.Add(formation);
            }
            GameObject slot = Add<ScenarioEditorAircraftSlot>(root, "AircraftSlot").gameObject;
            // RAF and Luftwaffe sections are given the same formation list.
            GameObject section = Add<ScenarioEditorSection>(root, "EditorSection")
                .Set("_aircraftSlotPrefab", slot).Set("_RAFFormations", formations).Set("_LWFormations", formations).gameObject;
            // Airframe types offered per side; the same lists go to the manager and to the
            // change-airframe widget, whose dropdown the --editor-airframe option searches by
            // text.
            var raf = new List<AirframeType> { AirframeType.Spitfire, AirframeType.Hurricane, AirframeType.Gladiator, AirframeType.Defiant };
            var lw = new List<AirframeType> { AirframeType.Me109, AirframeType.Me110, AirframeType.Bomber_110, AirframeType.Stuka, AirframeType.He111 };
            ScenarioEditorManager manager = Add<ScenarioEditorManager>(root, "ScenarioEditorManager")
                .Set("_sectionPrefab", section).Set("_availableRAFTypes", raf).Set("_availableLWTypes", lw);

            // The editor UI is a child of the manager object, so it is part of the manager
            // template handed to the engine below.
            Transform ui = Go("ScenarioEditorUI", manager.transform, true, true).transform;
            GameObject saveMenu = Go("SaveMenu", ui, false, true);
            saveMenu.AddComponent<ScenarioEditorSaveMenu>().Set("_scenarioEditorManager", manager)
                .Set("_inputField", Add<TMP_InputField>(saveMenu.transform, "NameField", ui: true))
                .Set("_infoText", Add<TextMeshProUGUI>(saveMenu.transform, "InfoText", ui: true));
            GameObject widget = Go("ChangeAirframeWidget", ui, false, true);
            widget.AddComponent<ChangeAirframeWidget>().Set("_dropDown", Add<TMP_Dropdown>(widget.transform, "Dropdown", ui: true))
                .Set("_typesRAF", raf).Set("_typesLW", lw);
            GameObject confirm = Go("ConfirmWindow", ui, false, true);
            // The editor UI receives each menu, text and canvas group it uses; the confirm text is
            // a child of the confirm window.
            manager.Set("_scenarioEditorUI", ui.gameObject.AddComponent<ScenarioEditorUI>()
                .Set("_scenarioEditorManager", manager).Set("_rootCanvas", ui.gameObject.AddComponent<Canvas>())
                .Set("_landingMenu", Go("LandingMenu", ui, false, true)).Set("_newScenarioMenu", Go("NewScenarioMenu", ui, false, true))
                .Set("_saveMenu", saveMenu).Set("_loadMenu", Go("LoadMenu", ui, false, true)).Set("_addMenu", Go("AddMenu", ui, false, true))
                .Set("_statusAreaGroup", Add<CanvasGroup>(ui, "StatusArea", ui: true))
                .Set("_actionText", Add<TextMeshProUGUI>(ui, "ActionText", ui: true))
                .Set("_cameraText", Add<TextMeshProUGUI>(ui, "CameraText", ui: true))
                .Set("_selectionText", Add<TextMeshProUGUI>(ui, "SelectionText", ui: true))
                .Set("_actionAreaGroup", Add<CanvasGroup>(ui, "ActionArea", ui: true))
                .Set("_nullSelectionActionMenu", Go("NullSelectionMenu", ui, true, true)).Set("_selectionActionMenu", Go("SelectionMenu", ui, false, true))
                .Set("_confirmWindow", confirm).Set("_confirmWindowText", Add<TextMeshProUGUI>(confirm.transform, "ConfirmText", ui: true))
                .Set("_saveFileNameText", Add<TextMeshProUGUI>(ui, "SaveFileNameText", ui: true))
                .Set("_focusUI", Add<CanvasGroup>(ui, "FocusUI", ui: true)));
            MainScene.Engine.Set("_scenarioEditorManagerPrefab", manager.gameObject);

            BuildObjectivesList(root);
            // The pending list is copied before it is cleared, so options queued after Build never
            // reach this player.
            Go("ScenarioEditorPlayer").AddComponent<Scenarios>()._actions = new List<(int, string, string)>(s_Pending);
            s_Pending.Clear();
        }

        /// <summary>
        /// Gives the game-over screen's match-progress controller an objective entry template with
        /// name and value texts, plus one labelled container per side in the overlay, and turns
        /// objective display on.
        /// </summary>
        static void BuildObjectivesList(Transform root)
        {
            ObjectiveDisplay display = Add<ObjectiveDisplay>(root, "ObjectiveDisplay", ui: true);
            display.Set("_textBox_ObjectiveName", Add<TextMeshProUGUI>(display.transform, "Name", ui: true))
                   .Set("_textBox_ObjectiveValue", Add<TextMeshProUGUI>(display.transform, "Value", ui: true));
            Transform overlay = ((GameObject)MainScene.GameOver.Get("_ref_overlayContainer")).transform;
            ((MatchProgressController)MainScene.GameOver.Get("_matchProgressController"))
                .Set("_opt_displayObjectives", true).Set("_objectiveDisplay_Prefab", display)
                .Set("_rafObjectivesContainer", Labelled(overlay, "RAFObjectives", "RAF objectives:"))
                .Set("_lwObjectivesContainer", Labelled(overlay, "LWObjectives", "Luftwaffe objectives:"));
        }

        /// <summary>
        /// Creates a named container under parent, gives it a Label text child, and returns the
        /// container for the objective entries.
        /// </summary>
        static Transform Labelled(Transform parent, string name, string label)
        {
            Transform container = Go(name, parent, true, true).transform;
            Add<TextMeshProUGUI>(container, "Label", ui: true).text = label;
            return container;
        }

        /// <summary>
        /// Runs every action queued for the current frame, in queue order. The editor manager is
        /// read once before the loop, so an editor opened by an action in this frame is only seen
        /// from the next frame on.
        /// </summary>
        void Update()
        {
            _frame++;
            ScenarioEditorManager manager = ScrambleEngineManager.ActiveGameplayManager as ScenarioEditorManager;
            foreach ((int _, string option, string value) in _actions.Where(a => a.frame == _frame))
            {
                if (option == "--instant-action")
                {
                    // The main menu's Instant Action button, on a menu left inactive: its scene is not written.
                    Go("MainMenu", null, false).AddComponent<MainScrambleMenu>().HandleInstantActionButton();
                    continue;
                }
                if (option == "--scenario")
                {
                    // Prints the list the single-player screen would show, then picks the entry
                    // whose name equals the value exactly; a name not in the list is reported and
                    // skipped.
                    List<ScenarioDefinition> builtIn = ScenarioDefinition.GetAllBuiltInScenarios();
                    Console.WriteLine($"[frame {_frame}] SCREEN scenarios: {string.Join(" | ", builtIn.Select(b => b.ScenarioName))}");
                    ScenarioDefinition chosen = builtIn.FirstOrDefault(b => b.ScenarioName == value);
                    if (chosen == null)
                    {
                        Console.WriteLine($"[frame {_frame}] SCENARIO not in the list: {value}");
                        continue;
                    }
                    ReplayManager.Instance.SetOriginType(ReplayOriginType.SinglePlayerMission);
                    ScrambleEngineManager.LoadMatch(chosen);
                    continue;
                }
                // Every remaining option needs the editor to be the active gameplay manager.
                if (manager == null)
                {
                    Console.WriteLine($"[frame {_frame}] EDITOR not open: {option} ignored");
                    continue;
                }
                var ui = (ScenarioEditorUI)manager.Get("_scenarioEditorUI");
                switch (option)
                {
                    case "--editor-add-section":
                        ((Action)(value == "RAF" ? manager.CreatSquadronRAF : value == "LW" ? manager.CreateSquadronLW
                            : value == "RAF-bombers" ? manager.CreateBomberRAF : manager.CreateBomberLW))();
                        break;
                    case "--editor-airframe":
                        // "2.3:Stuka" selects slot 3 of the second spawned section and picks the
                        // dropdown entry whose text is Stuka; "2:Stuka" selects the whole section.
                        string[] at = value.Split(':')[0].Split('.');
                        ScenarioEditorSection section = manager.SpawnedSections[int.Parse(at[0]) - 1];
                        SelectionTargettingController.Instance.SetSelectedObject(at.Length > 1 ? section.ScenarioEditorAircraftSlots[int.Parse(at[1]) - 1] : section);
                        // Searched including inactive objects, since the widget may be hidden.
                        ChangeAirframeWidget widget = ui.GetComponentInChildren<ChangeAirframeWidget>(true);
                        // The widget is activated for the change and deactivated again straight
                        // after.
                        manager.ActivateWidget(widget);
                        var dropDown = (TMP_Dropdown)widget.Get("_dropDown");
                        // An unknown type name gives index -1, which is passed on unchanged.
                        widget.HandleDropDownChanged(dropDown.options.FindIndex(o => o.text == value.Split(':')[1]));
                        manager.DeactivateWidget(widget);
                        break;
                    case "--editor-save":
                        // Opens the save menu, enters the name, saves with false and hides the
                        // menu again.
                        ScenarioEditorSaveMenu save = ui.GetComponentInChildren<ScenarioEditorSaveMenu>(true);
                        ui.HandleSaveMenuButton();
                        save.SetInputFieldText(value);
                        save.Save(false);
                        ui.HandleHideFullScreenMenu(save.gameObject);
                        break;
                    case "--editor-load":
                        // The load menu's LoadScenario skips a null selection.
                        ScenarioDefinition selected = ScenarioDefinition.ReadScenarioDefinitionFromFile(false, value) ?? ScenarioDefinition.ReadScenarioDefinitionFromFile(true, value);
                        if (selected == null)
                        {
                            Console.WriteLine($"[frame {_frame}] EDITOR not found: {value}");
                            break;
                        }
                        manager.LoadScenario(selected);
                        break;
                }
            }
        }

        /// <summary>
        /// Joins the non-empty texts of the editor UI's active TextMeshPro components and prints
        /// them when they differ from the last value. _shown is stored even when it is null, so
        /// closing and reopening the editor prints its texts again.
        /// </summary>
        void LateUpdate()
        {
            Component ui = (ScrambleEngineManager.ActiveGameplayManager as ScenarioEditorManager)?.Get("_scenarioEditorUI") as Component;
            string texts = ui == null ? null : string.Join(" | ", ui.GetComponentsInChildren<TextMeshProUGUI>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text));
            if (texts != _shown && !string.IsNullOrEmpty(texts))
            {
                Console.WriteLine($"[frame {_frame}] SCREEN editor: {texts}");
            }
            _shown = texts;
        }
    }
}
