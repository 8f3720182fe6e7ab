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
    // buttons run. `--campaign squadron-leader` flies a Squadron Leader mission; `--campaign manager` drafts,
    // auto-resolves a mission, sends pilots off and saves slot 0 of the data-driven campaign.
    public static class Campaigns
    {
        // Scene data the campaign paths read: the default squadrons.
        public static void Prepare()
        {
            UnityEngine.Object.FindObjectOfType<SquadronManager>().Set("defaultSquadrons", new List<DefaultSquadronSO>(Resources.LoadAll<DefaultSquadronSO>("Squadrons")));
        }

        // CampaignFileMenu.HandleGenerateCampaignButton without its pilot display.
        public static void NewSquadronLeaderCampaign()
        {
            DataManager.DeleteAllSquadronFiles();
            SquadronManager.Instance.ClearSquadrons();
            SquadronManager.Instance.ClearCurrentPilotRoster();
            SquadronManager.Instance.CreatePilotsForCurrentSquadron();
            Call(typeof(SquadronLeaderManager), null, "ClearData");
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

        // The draft window of the campaign menu: offers from the campaign's draft lists, a bought token replaced.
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
                    .Set("_sectionAssignment", Add<CampaignSectionAssignment>(window.transform, "SectionAssignment", false, true));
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

        // What the section assignment screen confirms: the pilots in order, PilotsPerSection to a section.
        public static List<SquadronFlight> Compose(List<CampaignPilotToken> pilots)
        {
            CampaignDefinition def = CampaignManager.Instance.CampaignData._campaignDefinition;
            var flights = new List<SquadronFlight>();
            for (int f = 0, p = 0; f < def.SquadronFlights; f++)
            {
                var flight = new SquadronFlight { FlightID = "ABCD"[f] + " Flight", BelongingSquadronID = SquadronManager.Instance.CurrentSquadron.SquadronID };
                for (int s = 0; s < def.SectionsPerFlight; s++)
                {
                    var section = new SquadronSection(flight.FlightID) { SectionID = flight.FlightID + " section " + (s + 1) };
                    for (int i = 0; i < def.PilotsPerSection && p < pilots.Count; i++)
                    {
                        section.AddPilot(pilots[p++]);
                    }
                    section.SectionLeaderID = section.Pilots.FirstOrDefault()?._associatedPilot.ID;
                    flight.FlightLeaderID ??= section.SectionLeaderID;
                    flight.AddSection(section);
                }
                flights.Add(flight);
            }
            CampaignManager.Instance.SetDailyComposition(flights);
            return flights;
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
            return string.Join(" | ", window.GetComponentsInChildren<TextMeshProUGUI>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text));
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
            if (job == "squadron-leader")
            {
                SquadronLeaderDay();
            }
            else if (job == "manager")
            {
                CampaignDay();
            }
            else
            {
                Console.Error.WriteLine("--campaign squadron-leader|manager");
                return 2;
            }
            EngineLoop.Shutdown();
            return 0;
        }

        static void Print(string line) => Console.WriteLine("[campaign] " + line);

        static void SquadronLeaderDay()
        {
            NewSquadronLeaderCampaign();
            SquadronLeaderManager leader = SquadronLeaderManager.Instance;
            List<CampaignPilotToken> section = SquadronManager.Instance.CurrentSquadron.GetPilotsAsList().Take(2).ToList();
            leader.SetDayStarted();
            leader.AdvanceTimeStep();
            Print($"Day {leader.SQLData.DayCounter} slot {leader.SQLData.TimeSlot}: scramble {string.Join(", ", section.Select(p => p._associatedPilot.Name))}");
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
            List<CampaignPilotToken> hired = draft.AvailablePilotsForHire.Take(4).ToList().Where(draft.TryHirePilotToken).ToList();
            List<SquadronAircraftData> bought = draft.AvailableAircraftForPurchase.Take(4).ToList().Where(draft.TryPurchaseAircraftToken).ToList();
            Print($"hired {string.Join(", ", hired.Select(p => p._associatedPilot.Name))}; bought {string.Join(", ", bought.Select(a => a.airframeType))}");
            for (int i = 0; i < hired.Count; i++)
            {
                bought[i].SetPilot(hired[i]);
            }
            Compose(hired);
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
