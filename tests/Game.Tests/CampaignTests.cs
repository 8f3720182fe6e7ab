/*
 * Drives the campaign and squadron-leader modes end to end through the built main scene, stepping
 * the engine loop by hand. Each test instance gets its own temporary folder as persistentDataPath
 * and a fixed random seed. The constructor builds the scene and runs three frames, so every test
 * starts from a fresh profile. A test that calls Start again imitates a restart on the same
 * folder, which is how saving and loading are checked. Dispose tears the scene down and deletes
 * both the temporary folder and the save folder that CampaignLoader keeps in a static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CyreNor;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CampaignTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own random
        /// folder and never sees files another test saved under persistentDataPath.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public CampaignTests()
        {
            // A fixed seed makes the randomised parts of a campaign come out the same on every
            // run, which the exact values asserted below depend on.
            UnityEngine.Random.InitState(1940);
            Start();
        }

        // The main scene as the start builds it, on a fresh profile; SquadronManager's first start creates the
        // campaign manager, which reads the shipped campaign.
        private void Start()
        {
            // Start is also called in the middle of a test. The reset drops the running scene
            // while the files in _dir stay, so the scene built next reads what the previous one
            // saved.
            EngineLoop.Reset();
            Application.persistentDataPath = _dir;
            MainScene.Build();
            Campaigns.Prepare();
            // Three frames let the scene's start-up run, including the step that creates
            // CampaignManager.Instance, before any test touches the managers.
            EngineLoop.Run(3);
        }

        // CampaignLoader keeps the save folder of the first persistentDataPath it saw: clear it as well.
        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(_dir, true);
            // The field is private and static, so it is read by reflection and outlives this
            // instance. If it were not deleted, a later test's fresh profile could find this
            // test's campaign. The folder may not exist when nothing was saved.
            string saves = (string)typeof(CampaignLoader).GetField("_campaignDirectoryPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (Directory.Exists(saves))
            {
                Directory.Delete(saves, true);
            }
        }

        /// <summary>
        /// Read afresh on each use, so after a restart it gives the reloaded squadron's pilot
        /// tokens rather than the old ones.
        /// </summary>
        private static List<CampaignPilotToken> Pilots => SquadronManager.Instance.CurrentSquadron.GetPilotsAsList();

        /// <summary>
        /// The asserts tie one slot to several forms. DayCounter 1, slot 1 shows as "Day 2 at
        /// 1100", is logged as TimeStep 11 and names its replay "Day_1 time_1". Slot 2 of the same
        /// day shows as "Day 2 at 1400" and names "Day_1 time_2".
        /// </summary>
        [Fact]
        public void SquadronLeaderMissionIsFlownAndItsResultReplayAndSquadronFilesReadBack()
        {
            Campaigns.FileMenu().HandleGenerateCampaignButton();
            SquadronLeaderManager leader = SquadronLeaderManager.Instance;
            List<CampaignPilotToken> section = Pilots.Take(2).ToList();
            // Starting the day and taking one step puts the leader on slot 1, the slot that the
            // report and the replay name below refer to.
            leader.SetDayStarted();
            leader.AdvanceTimeStep();

            leader.FightScenario(section);
            Assert.True(Campaigns.PlayMatch(), "the mission is played to its end");
            string shown = Campaigns.BattleReport();
            // Marking the report shown and taking one step moves the leader to slot 2, which is
            // what the saved SquadronLeader.json holds below.
            leader.SetShownAfterActionReport();
            leader.AdvanceTimeStep();

            // Exactly one sortie is logged, and lines receives one text line per pilot of that
            // sortie.
            MatchLog report = Campaigns.SortieHistory(out List<string> lines).Single();
            Assert.StartsWith("Day 2 at 1100 | ", shown);
            Assert.All(section, p => Assert.Contains(" | " + p._associatedPilot.Name + " | ", shown));
            Assert.Equal(11, report.TimeStep);
            // The battle results must list the section's pilots in the order they were sent.
            Assert.Equal(section.Select(p => p._associatedPilot.ID), report.DogfightResult.PilotBattleResults.BattleResultsList.Select(r => r.pilotID));
            Assert.Equal("Day_1 time_1", report.replay.Metadata.ReplayName);
            Assert.True(File.Exists(Path.Combine(_dir, "Replays/User/Day_1 time_1.txt")));
            SquadronData saved = DataManager.LoadSquadronsFromDisk().Single();
            foreach (PilotBattleResult result in report.DogfightResult.PilotBattleResults.BattleResultsList)
            {
                CampaignPilotToken pilot = SquadronManager.Instance.CurrentSquadron.GetPilotByID(result.pilotID);
                // Only pilots who lost health are checked for state: a destroyed aircraft means
                // Dead, and any other loss means Hospitalized. Unhurt pilots are not checked.
                if (result.PilotLostHealth > 0)
                {
                    Assert.Equal(result.InPlayMode == InPlayMode.Destroyed ? PilotCampaignState.Dead : PilotCampaignState.Hospitalized, pilot.state);
                }
                Assert.True(pilot._stamina <= 80, "a mission costs PerMissionStaminaDeduction");
                CampaignPilotToken onDisk = saved.GetPilotByID(result.pilotID);
                // The squadron read back from disk must agree with the live one on state, stamina
                // and whether the pilot is alive, so the save was written after the results were
                // applied.
                Assert.Equal((pilot.state, pilot._stamina, pilot._associatedPilot.IsAlive), (onDisk.state, onDisk._stamina, onDisk._associatedPilot.IsAlive));
            }
            var data = JsonUtility.FromJson<SquadronLeaderData>(File.ReadAllText(Path.Combine(_dir, "SquadronLeader.json")));
            // After the second step the file holds day 1 and slot 2, the match is no longer marked
            // finished, and the losses equal those of this one battle.
            Assert.Equal((1, 2, false, report.DogfightResult.PlayerSideCasualties), (data.DayCounter, data.TimeSlot, data.HasFinishedSQLMatch, data.TotalPlayerLosses));

            // Each line starts "<replay name>: <pilot name>: ". "Day_1 time_1: " is 14 characters
            // long, so IndexOf(": ", 14) skips the separator after the replay name and finds the
            // one after the pilot's name, and adding 2 keeps that separator. The lines must also
            // follow the section's order.
            Assert.Equal(section.Select(p => "Day_1 time_1: " + p._associatedPilot.Name + ": "), lines.Select(l => l.Substring(0, l.IndexOf(": ", 14) + 2)));

            // The next start's Continue goes on with the saved campaign and flies its next slot.
            var pilots = Pilots.Select(p => (p._associatedPilot.ID, p.state, p._stamina)).ToList();
            // The tuples taken just before are compared after the restart, because Pilots will
            // then read the reloaded squadron. Continue must bring back the same ids, states and
            // stamina in the same order.
            Start();
            Campaigns.FileMenu().HandleContinueButton();
            leader = SquadronLeaderManager.Instance;
            Assert.Equal(pilots, Pilots.Select(p => (p._associatedPilot.ID, p.state, p._stamina)));
            // Only Available pilots are sent, which leaves out anyone the first mission killed or
            // put in hospital.
            leader.FightScenario(Pilots.Where(p => p.state == PilotCampaignState.Available).Take(2).ToList());
            Assert.True(Campaigns.PlayMatch(), "the next mission is played to its end");
            Assert.StartsWith("Day 2 at 1400 | ", Campaigns.BattleReport());
            // The sortie history survives the restart and keeps both sorties in order.
            Assert.Equal(new[] { "Day_1 time_1", "Day_1 time_2" }, Campaigns.SortieHistory(out lines).Select(l => l.replay.Metadata.ReplayName));
        }

        [Fact]
        public void CampaignIsDraftedFlownAutoResolvedAndGoesOnAfterSaveAndLoad()
        {
            CampaignManager campaign = CampaignManager.Instance;
            // The first pilot offered in a new campaign is checked by name, which shows the
            // shipped campaign was read.
            Assert.Equal("Hugh Ashdown", campaign.CampaignData.AvailablePilotTokens[0]._associatedPilot.Name);
            CampaignTokenAcquisitionManager draft = Campaigns.BuildDraftWindow();
            List<CampaignPilotToken> hired = draft.AvailablePilotsForHire.Take(4).ToList();
            List<SquadronAircraftData> bought = draft.AvailableAircraftForPurchase.Take(4).ToList();
            // The hired and bought lists are taken before pressing. The asserts below check that
            // the pressed offers join the squadron and leave the offer lists.
            Campaigns.PressOffers(draft, "_pilotHireIconContainer", 4);
            Campaigns.PressOffers(draft, "_aircraftPurchaseIconContainer", 4);
            Assert.Equal((16, 4), (Pilots.Count, SquadronManager.Instance.CurrentSquadron.GetAircraftsAsList().Count));
            Assert.All(hired, p => Assert.Contains(p, Pilots));
            Assert.Equal((8, 8), (draft.AvailablePilotsForHire.Count, draft.AvailableAircraftForPurchase.Count));
            for (int i = 0; i < 4; i++)
            {
                // Aircraft i is given pilot i, so the first two aircraft belong to hired[0] and
                // hired[1].
                bought[i].SetPilot(hired[i]);
            }
            // Flight 0 is led by hired[0] and its second section by hired[2], so the sections are
            // the pairs hired[0..1] and hired[2..3]. scrambled is a copy of the first pair.
            List<SquadronFlight> flights = Campaigns.AssignSections(draft, hired);
            Assert.Equal((hired[0]._associatedPilot.ID, hired[2]._associatedPilot.ID), (flights[0].FlightLeaderID, flights[0].Sections[1].SectionLeaderID));
            List<CampaignPilotToken> scrambled = flights[0].Sections[0].Pilots.ToList();

            // The first scenario goes through an ordinary match. After one more step, the next
            // offered scenario is resolved by SimulateScenario without any match.
            AdvanceToMission(campaign);
            campaign.FightScenario();
            Assert.True(Campaigns.PlayMatch(), "a flown mission is an ordinary match played to its end");
            campaign.AdvanceTimeStep();
            AdvanceToMission(campaign);
            DogfightResult result = campaign.SimulateScenario(scrambled);

            // MatchHistory holds exactly one entry, and it is stamped with the current step, the
            // step of the auto-resolved scenario.
            Assert.Equal(campaign.CampaignData._currentCampaignTimeStep, campaign.MatchHistory.Single().TimeStep);
            // Enemy losses are credited as kills to the scrambled pair. Player losses are counted
            // among aircraft 0 and 1, the pair's own aircraft.
            Assert.Equal(result.EnemySideCasualties, scrambled.Sum(p => p._associatedPilot.Stats.Kills));
            Assert.Equal(result.PlayerSideCasualties, bought.Take(2).Count(a => a.Status == SquadronAircraftData.AircraftSquadronStatus.Destroyed));
            Assert.All(scrambled, p => Assert.True(p._hasBeenToMissionThisTimeStep));
            campaign.SaveCampaign();
            // The snapshot is taken after saving, so it is what the load must reproduce.
            string state = Snapshot(campaign.CampaignData);

            Start();
            campaign = CampaignManager.Instance;
            EngineLoop.Step();
            Assert.Equal(state, Snapshot(campaign.CampaignData));
            CampaignPilotToken resting = Pilots.First(p => p.state == PilotCampaignState.Available);
            // Setting a pilot to rest and then interrupting the rest must put the pilot back to
            // Available and leave morale 10 below its maximum.
            campaign.SetPilotToRest(resting);
            campaign.SetPilotInterrupted(resting);
            Assert.Equal((PilotCampaignState.Available, resting._maxMorale - 10), (resting.state, resting._morale));
        }

        /// <summary>
        /// Takes at most 40 steps looking for an offered scenario. The bound ends the loop if no
        /// scenario comes, and NotNull then fails the test instead of letting it hang.
        /// </summary>
        private static void AdvanceToMission(CampaignManager campaign)
        {
            for (int i = 0; i < 40 && campaign.CampaignData._availableScenario == null; i++)
            {
                campaign.AdvanceTimeStep();
            }
            Assert.NotNull(campaign.CampaignData._availableScenario);
        }

        /// <summary>
        /// Joins what a save must keep into one string, so one equality compares it all and a
        /// failure shows the whole difference. The string holds the time step, the three resource
        /// pools, the offered pilot names, each pilot's state and stats, and each aircraft's
        /// status, wear and pilot. An aircraft without a pilot gives an empty id.
        /// </summary>
        private static string Snapshot(CampaignData data) => string.Join("\n", new[]
            {
                $"{data._currentCampaignTimeStep} {data._pilotStaminaManager._resourcePoints} {data._pilotHealthManager._resourcePoints} {data._aircraftWearManager._resourcePoints}",
                string.Join(",", data.AvailablePilotTokens.Select(p => p._associatedPilot.Name))
            }
            .Concat(data._campaignSquadron.GetPilotsAsList().Select(p => $"{p._associatedPilot.ID} {p.state} {p._health} {p._stamina} {p._experiencePoints} {p._associatedPilot.Stats.Kills}"))
            .Concat(data._campaignSquadron.GetAircraftsAsList().Select(a => $"{a.AircraftSerialNumber} {a.Status} {a.WearValue} {a.pilotToken?._associatedPilot.ID ?? ""}")));

        [Fact]
        public void FatigueDrainsOnMissionsRecoversWhenIdleAndActivitiesReturnPilots()
        {
            CampaignManager campaign = CampaignManager.Instance;
            // Pilots without campaign traits are chosen so that no trait shifts the amounts
            // asserted below. The sleeper is the first pilot outside them and is given
            // SOUNDSLEEPER.
            List<CampaignPilotToken> p = Pilots.Where(t => !t._associatedPilot.Traits.Any(trait => trait.IsCampaignTrait)).Take(6).ToList();
            CampaignPilotToken sleeper = Pilots.Except(p).First();
            sleeper._associatedPilot.AddTrait(PilotTraitLibrary.GetTraitDefinitionViaID("SOUNDSLEEPER"));
            p[0].SetHasBeenToMission();
            p[1]._stamina = sleeper._stamina = 40;
            p[2]._stamina = 30;
            p[4]._health = 30;
            p[5]._morale = 50;
            int restPoints = campaign.CampaignData._pilotStaminaManager._resourcePoints;
            campaign.SetPilotToRest(p[2]);
            campaign.SetPilotToTraining(p[3]);
            campaign.SetPilotToHospital(p[4]);
            campaign.SetPilotToOnLeave(p[5]);
            // The four assignments together take one point from the stamina pool.
            Assert.Equal(restPoints - 1, campaign.CampaignData._pilotStaminaManager._resourcePoints);

            campaign.AdvanceTimeStep();
            // From the same 40, the idle pilot gains 5 and the SOUNDSLEEPER pilot gains 10 in one
            // step. The pilot marked as flown ends at 75.
            Assert.Equal((75f, 45f, 50f), (p[0]._stamina, p[1]._stamina, sleeper._stamina));
            Assert.Equal(new[] { PilotCampaignState.Resting, PilotCampaignState.Training, PilotCampaignState.Hospitalized, PilotCampaignState.OnLeave },
                p.Skip(2).Select(t => t.state));
            campaign.AdvanceTimeStep();
            // After two steps, rest has taken stamina from 30 to 80, training has added 50
            // experience with stamina at 80, and leave has taken morale from 50 to 90. The
            // hospital stay ends only after four steps, with health at 90 from 30.
            Assert.Equal((PilotCampaignState.Available, 80f), (p[2].state, p[2]._stamina));
            Assert.Equal((PilotCampaignState.Available, 50f, 80f), (p[3].state, p[3]._experiencePoints, p[3]._stamina));
            Assert.Equal((PilotCampaignState.Available, 90f), (p[5].state, p[5]._morale));
            Assert.Equal(PilotCampaignState.Hospitalized, p[4].state);
            campaign.AdvanceTimeStep();
            campaign.AdvanceTimeStep();
            Assert.Equal((PilotCampaignState.Available, 90f), (p[4].state, p[4]._health));
        }

        [Fact]
        public void DayRolloverRecoversSquadronLeaderPilotsAndGivesTheCampaignANewSchedule()
        {
            Campaigns.FileMenu().HandleGenerateCampaignButton();
            SquadronLeaderManager leader = SquadronLeaderManager.Instance;
            List<CampaignPilotToken> p = Pilots;
            // Four pilots are prepared for the rollover: one tired, one on leave, one in hospital
            // with time set to 2, and one dead.
            p[0]._stamina = 50;
            p[1].state = PilotCampaignState.OnLeave;
            p[1]._stamina = 20;
            p[2].state = PilotCampaignState.Hospitalized;
            p[2].SetTimeUntilAvailable(2);
            p[3].SetPilotDead();
            p[3]._stamina = 0;
            leader.SetDayStarted();
            for (int i = 0; i < 4; i++)
            {
                leader.AdvanceTimeStep();
            }
            // Four steps after the day starts roll over to DayCounter 2 and slot 0, with the new
            // day not yet started.
            Assert.Equal((2, 0, false), (leader.SQLData.DayCounter, leader.SQLData.TimeSlot, leader.SQLData.HasDayStarted));
            // Both living pilots end at 60, from 50 and from 20, while the dead pilot stays at 0.
            Assert.Equal((60f, 60f, 0f), (p[0]._stamina, p[1]._stamina, p[3]._stamina));
            Assert.Equal(PilotCampaignState.Hospitalized, p[2].state);
            for (int i = 0; i < 4; i++)
            {
                leader.AdvanceTimeStep();
            }
            // The hospital time of 2 outlasts one rollover and ends by the second, and by then the
            // saved file shows DayCounter 3.
            Assert.Equal(PilotCampaignState.Available, p[2].state);
            Assert.Equal(3, JsonUtility.FromJson<SquadronLeaderData>(File.ReadAllText(Path.Combine(_dir, "SquadronLeader.json"))).DayCounter);

            // The campaign manager keeps its own day. It stays on day 0 for five steps, then day 1
            // opens at time "800" with a briefing and four scheduled tasks but no scenario offered
            // yet.
            CampaignManager campaign = CampaignManager.Instance;
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(0, campaign.GetCurrentCampaignDay());
                campaign.AdvanceTimeStep();
            }
            Assert.Equal((1, true, "800", 4), (campaign.GetCurrentCampaignDay(), campaign.Briefing, campaign.GetCurrentCampaignTime(), campaign.DailySchedule.ScheduledTasks.Count));
            Assert.Null(campaign.CampaignData._availableScenario);
        }

        [Fact]
        public void RostersGivePilotsWithNationRankAndTraitsAndAirframes()
        {
            CampaignDefinition shipped = CampaignDefinition.CampaignDefinitionFromFile(CampaignDefinition.GetCampaignFolders()[0]);
            PilotData wrona = shipped.InitialPilotRoster[3];
            Assert.Equal((8, "Kazimierz Wrona", NationType.Polish, Rank.FlightOfficer, 3), (shipped.InitialPilotRoster.Count, wrona.Name, wrona.Nationality, wrona.Rank, wrona.ImageID));
            Assert.Equal(new[] { "Keen Eye", "Tail Watcher" }, wrona.Traits.Select(t => t.Name));
            Assert.Equal(new[] { 4, 4 }, shipped.InitialAircraftRoster.GroupBy(a => a.airframeType).Select(g => g.Count()));
            Assert.All(shipped.InitialAircraftRoster, a => Assert.Equal(AirForceType.RoyalAirForce, a.airForce));

            File.WriteAllText(Path.Combine(_dir, "CampaignDefinition.txt"), "[InitialPilots]\nPilotRoster P.txt\n[InitialAircraft]\nAircraftRoster A.txt\n");
            // The pilot file holds a comment line, a pilot line with a numeric nation and rank, a
            // line with too few fields, and one more line. Only the numeric line ends up in the
            // roster, with 1 giving Polish and 2 giving SergeantPilot. The aircraft file names one
            // airframe with a space and one by the number 3.
            File.WriteAllText(Path.Combine(_dir, "P.txt"), "// comment\nAnna Kowal,1,2,0,\nNo Rank,British\nNever Read,British,PilotOfficer,0,\n");
            File.WriteAllText(Path.Combine(_dir, "A.txt"), "Me 109\n3\n");
            CampaignDefinition edited = CampaignDefinition.CampaignDefinitionFromFile(_dir + "/");
            PilotData anna = edited.InitialPilotRoster.Single();
            Assert.Equal(("Anna Kowal", NationType.Polish, Rank.SergeantPilot, 0), (anna.Name, anna.Nationality, anna.Rank, anna.Traits.Count));
            // "Me 109" becomes Me109, and 3 becomes Hurricane.
            Assert.Equal(new[] { AirframeType.Me109, AirframeType.Hurricane }, edited.InitialAircraftRoster.Select(a => a.airframeType));
        }
    }
}
