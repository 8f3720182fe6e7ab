using System.Collections.Generic;
using System.Linq;
using CyreNor;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class PilotNameTests
    {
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
    }
}
