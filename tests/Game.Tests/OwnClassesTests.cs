using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreNor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class OwnClassesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public OwnClassesTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(_dir, "data");
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = null;
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void NewPilotsAvoidTakenNamesUntilEveryCombinationIsUsed()
        {
            // With avoidance working, the first repeat comes only once every first/last name
            // combination has been handed out.
            var taken = new List<string>();
            string name;
            while (!taken.Contains(name = new PilotData(NationType.New_Zealand, taken).Name) && taken.Count < 5000)
            {
                taken.Add(name);
            }

            int firstNames = taken.Select(n => n.Split(' ')[0]).Distinct().Count();
            int lastNames = taken.Select(n => n.Split(' ')[1]).Distinct().Count();
            Assert.Equal(firstNames * lastNames, taken.Count);
        }

        [Fact]
        public void BroadcastDamageLowersHealthRaisesHealthChangeAndDetonatesAtZero()
        {
            HasHealth health = null;
            EngineLoop.BuildScene(() =>
            {
                health = new GameObject("Target").AddComponent<HasHealth>();
                health.StartingHealth = 40f;
            });
            var changes = new List<float>();
            int detonations = 0;
            health.HealthChange += (h, info) => changes.Add(h.CurrentHealth);
            health.Detonate += (h, info) => detonations++;
            var hit = new IncomingDamageInformation(20f, Vector3.zero, null);

            health.gameObject.BroadcastMessage("ReceiveDamage", hit, SendMessageOptions.RequireReceiver);
            Assert.Equal((false, 0), (health._hasDetonated, detonations));
            health.gameObject.BroadcastMessage("ReceiveDamage", hit, SendMessageOptions.RequireReceiver);
            Assert.Equal((true, 1), (health._hasDetonated, detonations));
            Assert.Equal(new[] { 20f, 0f }, changes);
        }

        [Fact]
        public void OutputLoggerAppendsAcrossLoggersOnTheSameFile()
        {
            new OutputLogger("MatchLog.txt").LogLines(new List<string> { "-- Turn Inputs: 1 --", "{}" });
            new OutputLogger("MatchLog.txt").LogLines(new List<string> { "-- Turn Inputs: 2 --" });

            Assert.Equal(new[] { "-- Turn Inputs: 1 --", "{}", "-- Turn Inputs: 2 --" },
                File.ReadAllLines(Path.Combine(_dir, "data", "MatchLog.txt")));
        }
    }
}
