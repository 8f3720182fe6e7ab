using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyreNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Host;

namespace Example
{
    // The campaign jobs from the start: the few objects their menu scenes would hold, and the chains their
    // buttons run. `--campaign squadron-leader` starts a new Squadron Leader campaign (the Restart button) and flies a
    // mission, `squadron-leader-continue` goes on with the saved one (the Continue button); `--campaign manager` drafts,
    // auto-resolves a mission, sends pilots off and saves slot 0 of the data-driven campaign.
    public static class Campaigns
    {
        // Scene data the campaign paths read: the default squadrons.
        public static void Prepare()
        {
            UnityEngine.Object.FindObjectOfType<SquadronManager>().Set("defaultSquadrons", new List<DefaultSquadronSO>(Resources.LoadAll<DefaultSquadronSO>("Squadrons")));
        }

        // The campaign file menu, whose scene is not written, so it stays closed: its Continue and Restart buttons'
        // handlers, and the pilot display it shows with the campaign's day and losses (which Restart rebuilds).
        public static CampaignFileMenu FileMenu()
        {
            CampaignFileMenu menu = null;
            EngineLoop.BuildScene(() =>
            {
                Transform display = Go("CampaignPilotDisplay", null, true, true).transform;
                display.gameObject.AddComponent<Canvas>();
                CampaignCreationPilotDisplay pilots = display.gameObject.AddComponent<CampaignCreationPilotDisplay>();
                foreach (string text in new[] { "_daysText", "_rafAircraftLost", "_lwAircraftLost" })
                {
                    pilots.Set(text, Add<TextMeshProUGUI>(display, text, ui: true));
                }
                pilots._pilotLeftEntryPrefab = pilots._pilotRightEntryPrefab = PilotEntry();
                foreach (string side in new[] { "_left", "_right" })
                {
                    var anchors = new[] { "Top", "Bottom" }.Select(a => Go(side + a, display, true, true).GetComponent<RectTransform>()).ToList();
                    anchors[0].localPosition = new Vector3(0, 100, 0);
                    pilots.Set(side + "PilotsContainer", Go(side + "Pilots", display, true, true).transform).Set(side + "SideAnchors", anchors);
                }
                Transform root = Go("CampaignFileMenu", null, false, true).transform;
                menu = root.gameObject.AddComponent<CampaignFileMenu>().Set("_creationPilotDisplay", pilots)
                    .Set("_campaignCreatedContainer", Go("CampaignCreated", root, false, true)).Set("_startCampaignButton", Go("StartCampaign", root, false, true))
                    .Set("_campaignInfoContainer", Go("CampaignInfo", root, false, true)).Set("_continueOrRestartContainer", Go("ContinueOrRestart", root, true, true));
            });
            EngineLoop.Step();
            return menu;
        }

        // A pilot's card: name, portrait, flag, kills, days in hospital, stamina pips and trait icons.
        static PilotManagementMenuEntry PilotEntry()
        {
            Transform entry = Go("PilotEntry", EngineLoop.PrefabRoot, true, true).transform;
            Transform token = Go("Token", entry, true, true).transform;
            GameObject kills = Go("Kills", token, true, true);
            return entry.gameObject.AddComponent<PilotManagementMenuEntry>().Set("_pilotTokenGameObject", token.gameObject)
                .Set("_pilotName", Add<TextMeshProUGUI>(token, "Name", ui: true)).Set("_pilotImage", Add<Image>(token, "Portrait", ui: true))
                .Set("_flagImage", Add<Image>(token, "Flag", ui: true)).Set("_killIconsContainer", kills)
                .Set("_pilotKillCount", Add<TextMeshProUGUI>(kills.transform, "Count", ui: true)).Set("_pilotHurtIcon", Go("Hurt", token, true, true))
                .Set("_pilotHurtDayCounter", Add<TextMeshProUGUI>(token, "HurtDays", ui: true)).Set("_pilotDeadIcon", Go("Dead", token, true, true))
                .Set("_pilotStaminaContainer", Go("Stamina", token, true, true).transform).Set("_traitIconsContainer", Go("Traits", token, true, true))
                .Set("_slantedListEntryComponent", entry.gameObject.AddComponent<SlantedListEntry>().Set("_offsetThisContent", token.GetComponent<RectTransform>()));
        }

        // A mission still undecided after concedeAfterTurn turns is called off with the match-phase UI's end-match button.
        public static bool PlayMatch(int maxFrames = 200000, int concedeAfterTurn = 40)
        {
            for (int i = 0; i < maxFrames && ScrambleEngineManager.CurrentMatchState != MatchState.Postmatch; i++)
            {
                EngineLoop.Step();
                if (ScrambleEngineManager.CurrentMatchState == MatchState.Planning && SimulationMaster.CurrentTurnIndex >= concedeAfterTurn)
                {
                    ScrambleEngineManager.EndMatchImmediately();
                }
            }
            return ScrambleEngineManager.CurrentMatchState == MatchState.Postmatch;
        }

        // The draft window of the campaign menu: offers from the campaign's draft lists, a bought token replaced; its close
        // button opens the section assignment screen.
        public static CampaignTokenAcquisitionManager BuildDraftWindow()
        {
            CampaignTokenAcquisitionManager draft = null;
            EngineLoop.BuildScene(() =>
            {
                GameObject window = Go("DraftWindow", null, true, true);
                draft = window.AddComponent<CampaignTokenAcquisitionManager>().Set("_substitutesBoughtTokens", true)
                    .Set("_pilotHireIconPrefab", Icon("PilotHireIcon")).Set("_aircraftPurchaseIconPrefab", Icon("AircraftPurchaseIcon"))
                    .Set("_pilotHireIconContainer", Go("Pilots", window.transform, true, true).transform)
                    .Set("_aircraftPurchaseIconContainer", Go("Aircraft", window.transform, true, true).transform)
                    .Set("_closeWindowButton", Add<Button>(window.transform, "Close", ui: true))
                    .Set("_sectionAssignment", SectionAssignment());
            });
            EngineLoop.Step();
            return draft;
        }

        static GameObject Icon(string name)
        {
            Transform icon = Go(name, EngineLoop.PrefabRoot, true, true).transform;
            Add<TextMeshProUGUI>(icon, "Name", ui: true);
            Add<TextMeshProUGUI>(icon, "Trait", ui: true);
            Add<Button>(icon, "Button", ui: true);
            return icon.gameObject;
        }

        // The section assignment screen: pilot icons (name, aircraft, rank, state), a flight per SquadronFlights with a
        // drop zone for each of its sections, the flight and section names, and the campaign menu its confirm refreshes.
        static CampaignSectionAssignment SectionAssignment()
        {
            Transform pilot = Go("PilotIcon", EngineLoop.PrefabRoot, true, true).transform;
            foreach (string text in new[] { "Name", "Aircraft", "Rank", "State" })
            {
                Add<TextMeshProUGUI>(pilot, text, ui: true);
            }
            Add<Button>(pilot, "Button", ui: true);
            Transform flight = Go("Flight", EngineLoop.PrefabRoot, true, true).transform;
            Add<TextMeshProUGUI>(flight, "Name", ui: true);
            Go("Sections", flight, true, true);
            Transform section = Go("Section", EngineLoop.PrefabRoot, true, true).transform;
            Add<TextMeshProUGUI>(section, "Name", ui: true);
            Go("Frame", section, true, true);
            Add<UIDroppableZone>(section, "Pilots", ui: true).Capacity = 2;
            Transform screen = Go("SectionAssignment", null, false, true).transform;
            return screen.gameObject.AddComponent<CampaignSectionAssignment>().Set("_pilotPrefab", pilot.gameObject.AddComponent<DraggableUIElement>())
                .Set("_pilotsContainer", Add<UIDroppableZone>(screen, "Pilots", ui: true)).Set("_flightPrefab", flight.gameObject)
                .Set("_flightsContainer", Go("Flights", screen, true, true).transform).Set("_sectionPrefab", section.gameObject)
                .Set("_closeSectionAssignmentButton", Add<Button>(screen, "Close", ui: true)).Set("_menuManager", CampaignMenu())
                .Set("_flightNames", new List<string> { "A", "B" }).Set("_sectionNames", new List<string> { "Red", "Yellow", "Blue", "Green" });
        }

        // The campaign menu's texts and the buttons UpdateCampaignState shows or hides; the menu itself (its clock and
        // briefings on each time step) is not opened here.
        static CampaignMenuManager CampaignMenu()
        {
            CampaignMenuManager menu = Add<CampaignMenuManager>(null, "CampaignMenu", false, true);
            foreach (string text in new[] { "_currentDateText", "_pilotsAvailableText", "_aircraftAvailableText", "_aircraftRepairingText",
                "_restPointsDisplayText", "_repairPointsDisplayText", "_availableScenarioSummaryText" })
            {
                menu.Set(text, Add<TextMeshProUGUI>(menu.transform, text, ui: true));
            }
            foreach (string button in new[] { "_fightScenarioButton", "_advanceTimeButton", "_manageSquadronButton" })
            {
                menu.Set(button, Add<Button>(menu.transform, button, ui: true));
            }
            return menu.Set("_scenarioAvailableAlert", Go("ScenarioAlert", menu.transform, true, true))
                .Set("_scramblePilotsManager", Add<CampaignScrambleSquadrons>(menu.transform, "Scramble", false, true));
        }

        // Presses the buttons of the first `count` offer icons in a draft list (`_pilotHireIconContainer` or
        // `_aircraftPurchaseIconContainer`).
        public static void PressOffers(CampaignTokenAcquisitionManager draft, string container, int count)
        {
            var icons = (Transform)draft.Get(container);
            Enumerable.Range(0, count).Select(i => icons.GetChild(i).GetComponentInChildren<Button>()).ToList().ForEach(b => b.onClick.Invoke());
            EngineLoop.Step();
        }

        // Closes the draft window, which opens the section assignment screen; drops the pilots, in order, into the
        // sections' free places (a section's first pilot leads it) and confirms. Returns the day's flights as set.
        public static List<SquadronFlight> AssignSections(CampaignTokenAcquisitionManager draft, List<CampaignPilotToken> pilots)
        {
            var screen = (CampaignSectionAssignment)draft.Get("_sectionAssignment");
            ((Button)draft.Get("_closeWindowButton")).onClick.Invoke();
            EngineLoop.Step();
            var icons = ((UIDroppableZone)screen.Get("_pilotsContainer")).Elements.ToList();
            var zones = ((Transform)screen.Get("_flightsContainer")).GetComponentsInChildren<UIDroppableZone>().ToList();
            foreach (CampaignPilotToken pilot in pilots)
            {
                icons.First(i => i.elementInformation == pilot).AttachToDroppableZone(zones.First(z => z.CanReceiveElement()), pilot);
            }
            ((Button)screen.Get("_closeSectionAssignmentButton")).onClick.Invoke();
            return CampaignManager.Instance.DailySchedule.SquadronFlights;
        }

        // The pilot management menu's battle report window, shown as its button shows it: its texts as a player reads them.
        public static string BattleReport()
        {
            Transform window = Go("BattleReport", null, true, true).transform;
            TextMeshProUGUI time = Add<TextMeshProUGUI>(window, "Time", ui: true);
            Transform entries = Go("Entries", window, true, true).transform;
            Go("Header", entries, true, true);
            Transform row = Go("ReportEntry", EngineLoop.PrefabRoot, true, true).transform;
            Transform stamina = Go("Stamina", row, true, true).transform;
            for (int i = 0; i < 10; i++)
            {
                Add<Image>(stamina, "Pip" + i, ui: true);
            }
            AfterActionReportEntry entry = row.gameObject.AddComponent<AfterActionReportEntry>()
                .Set("_pilotStatusIcon", Add<Image>(row, "PilotStatus", ui: true)).Set("_aircraftStatusIcon", Add<Image>(row, "AircraftStatus", ui: true))
                .Set("_pilotImage", Add<Image>(row, "Portrait", ui: true)).Set("_pilotNationalityFlagIcon", Add<Image>(row, "Flag", ui: true))
                .Set("_pilotName", Add<TextMeshProUGUI>(row, "Name", ui: true)).Set("_pilotStaminaText", Add<TextMeshProUGUI>(row, "StaminaText", ui: true))
                .Set("_bulletsText", Add<TextMeshProUGUI>(row, "Bullets", ui: true)).Set("_pilotStaminaContainer", stamina)
                .Set("_pilotKillsContainer", Go("Kills", row, true, true).transform).Set("_pilotKillsPrefab", Add<Image>(row, "Kill", false, true))
                .Set("_pilotDamagedContainer", Go("Damaged", row, true, true).transform).Set("_pilotDamagedPrefab", Add<Image>(row, "Damage", false, true));
            window.gameObject.AddComponent<BattleReportWindow>().Set("_masterContainer", window.gameObject).Set("_afterActionReportEntriesContainer", entries)
                .Set("_afterActionReportEntryPrefab", entry).Set("_afterActionReportTimeText", time).Show();
            return Texts(window.gameObject);
        }

        // The sortie history's own reader of MatchResults/.
        public static List<MatchLog> SortieHistory(out List<string> pilotLines)
        {
            var lines = Enumerable.Range(0, 6).Select(i => Add<TextMeshProUGUI>(null, "Detail" + i, ui: true)).ToList();
            SortieHistoryMenuController menu = Go("SortieHistory", null, false).AddComponent<SortieHistoryMenuController>().Set("detailPilotsList", lines);
            var logs = (List<MatchLog>)Call(typeof(SortieHistoryMenuController), menu, "LoadSortieHistory");
            pilotLines = new List<string>();
            foreach (MatchLog log in logs)
            {
                menu.UpdatePilotResultsDetails(log.DogfightResult.PilotBattleResults);
                pilotLines.AddRange(lines.Where(t => t.gameObject.activeSelf).Select(t => log.replay.Metadata.ReplayName + ": " + t.text));
            }
            return logs;
        }

        static object Call(Type type, object target, string method)
            => type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

        public static int Run(string job)
        {
            MainScene.Build();
            Prepare();
            EngineLoop.Run(3);
            if (job == "squadron-leader" || job == "squadron-leader-continue")
            {
                SquadronLeaderDay(job == "squadron-leader-continue");
            }
            else if (job == "manager")
            {
                CampaignDay();
            }
            else
            {
                Console.Error.WriteLine("--campaign squadron-leader|squadron-leader-continue|manager");
                return 2;
            }
            EngineLoop.Shutdown();
            return 0;
        }

        static void Print(string line) => Console.WriteLine("[campaign] " + line);

        static IEnumerable<string> Offers(CampaignTokenAcquisitionManager draft, string container)
            => ((Transform)draft.Get(container)).GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "Name").Select(t => t.text);

        static void PrintScreen(string screen, GameObject root) => Print($"SCREEN {screen}: " + Texts(root));

        // A screen's texts as a player reads them (a closed menu's root may be inactive: its shown children count).
        static string Texts(GameObject root)
            => string.Join(" | ", root.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.gameObject.activeSelf && !string.IsNullOrEmpty(t.text)).Select(t => t.text.Replace("\n", " ")));

        // The campaign file menu's Restart (a new campaign) or Continue; a day not yet started is started and a time step
        // passes, then the first two available pilots fly a mission and the after-action report is shown.
        static void SquadronLeaderDay(bool resume)
        {
            CampaignFileMenu menu = FileMenu();
            if (resume)
            {
                menu.HandleContinueButton();
            }
            else
            {
                menu.HandleGenerateCampaignButton();
            }
            EngineLoop.Step();
            PrintScreen("campaign file", ((CampaignCreationPilotDisplay)menu.Get("_creationPilotDisplay")).gameObject);
            SquadronLeaderManager leader = SquadronLeaderManager.Instance;
            List<CampaignPilotToken> pilots = SquadronManager.Instance.CurrentSquadron.GetPilotsAsList();
            pilots.Where(p => p.state != PilotCampaignState.Available).ToList().ForEach(p => Print($"{p._associatedPilot.Name}: {p.state}, back in {p._timeUntilAvailable}, stamina {p._stamina}"));
            if (!leader.SQLData.HasDayStarted)
            {
                leader.SetDayStarted();
                leader.AdvanceTimeStep();
            }
            List<CampaignPilotToken> section = pilots.Where(p => p.state == PilotCampaignState.Available).Take(2).ToList();
            Print($"Day {leader.SQLData.DayCounter} slot {leader.SQLData.TimeSlot}: scramble {string.Join(", ", section.Select(p => $"{p._associatedPilot.Name} (stamina {p._stamina})"))}");
            leader.FightScenario(section);
            PlayMatch();
            Print("battle report: " + BattleReport());
            leader.SetShownAfterActionReport();
            leader.AdvanceTimeStep();
            SortieHistory(out List<string> lines);
            lines.ForEach(Print);
            section.ForEach(p => Print($"{p._associatedPilot.Name}: {p.state}, stamina {p._stamina}"));
        }

        static void CampaignDay()
        {
            CampaignManager campaign = CampaignManager.Instance;
            CampaignTokenAcquisitionManager draft = BuildDraftWindow();
            List<CampaignPilotToken> hired = draft.AvailablePilotsForHire.Take(4).ToList();
            List<SquadronAircraftData> bought = draft.AvailableAircraftForPurchase.Take(4).ToList();
            PressOffers(draft, "_pilotHireIconContainer", 4);
            PressOffers(draft, "_aircraftPurchaseIconContainer", 4);
            SquadronData squadron = SquadronManager.Instance.CurrentSquadron;
            hired = hired.Where(squadron.GetPilotsAsList().Contains).ToList();
            bought = bought.Where(squadron.GetAircraftsAsList().Contains).ToList();
            Print($"hired {string.Join(", ", hired.Select(p => p._associatedPilot.Name))}; bought {string.Join(", ", bought.Select(a => a.airframeType))}");
            Print($"offers: {string.Join(", ", Offers(draft, "_pilotHireIconContainer"))}; {string.Join(", ", Offers(draft, "_aircraftPurchaseIconContainer"))}");
            for (int i = 0; i < hired.Count; i++)
            {
                bought[i].SetPilot(hired[i]);
            }
            foreach (SquadronFlight flight in AssignSections(draft, hired))
            {
                Print($"Flight {flight.FlightID}, led by {hired.FirstOrDefault(p => p._associatedPilot.ID == flight.FlightLeaderID)?._associatedPilot.Name ?? "nobody"}: "
                    + string.Join("; ", flight.Sections.Select(s => $"{s.SectionID} ({string.Join(", ", s.Pilots.Select(p => p._associatedPilot.Name))})")));
            }
            PrintScreen("campaign menu", ((CampaignMenuManager)((CampaignSectionAssignment)draft.Get("_sectionAssignment")).Get("_menuManager")).gameObject);
            var intel = Go("IntelFeed").AddComponent<CampaignIntelFeedTextReader>();
            foreach (CampaignScheduleTask task in campaign.DailySchedule.ScheduledTasks)
            {
                Print($"{task.scenarioTimeOccurrence.Hours}:{task.scenarioTimeOccurrence.Minutes:00} {task.taskType}: {intel.GetTextFromCommandOrder(task)} {intel.GetTextFromScheduleTask(task)}");
            }
            while (campaign.CampaignData._availableScenario == null)
            {
                campaign.AdvanceTimeStep();
            }
            Print("mission at " + campaign.GetCampaignTimeFromTimestep(campaign.CampaignData._currentCampaignTimeStep));
            DogfightResult result = campaign.SimulateScenario(hired.Take(2).ToList());
            Print($"auto-resolved: winner {result.WinningAirforce}, own losses {result.PlayerSideCasualties}, enemy losses {result.EnemySideCasualties}");
            List<CampaignPilotToken> idle = SquadronManager.Instance.CurrentSquadron.GetPilotsAsList().Where(p => p.state == PilotCampaignState.Available && !hired.Contains(p)).Take(4).ToList();
            campaign.SetPilotToRest(idle[0]);
            campaign.SetPilotToTraining(idle[1]);
            campaign.SetPilotToHospital(idle[2]);
            campaign.SetPilotToOnLeave(idle[3]);
            campaign.AdvanceTimeStep();
            idle.ForEach(p => Print($"{p._associatedPilot.Name}: {p.state}, back in {p._timeUntilAvailable}"));
            campaign.SaveCampaign();
            Print("saved slot 0 at " + campaign.GetCampaignTimeFromTimestep(campaign.CampaignData._currentCampaignTimeStep));
        }
    }
}
