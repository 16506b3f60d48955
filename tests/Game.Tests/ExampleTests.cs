/*
 * Runs the example program end to end, collecting each printed line. It checks that the program
 * reports success, leaves one food, one material and three gold, and prints both goals as done.
 */
using System.Collections.Generic;
using Example;
using GartaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleLevelIsWonThroughClicks()
        {
            var lines = new List<string>();
            // On failure, the collected lines become the assertion message.
            Assert.True(Program.Run(lines.Add), string.Join("\n", lines));

            Assert.Equal(1, Stock(Resource.eType.FOOD));
            Assert.Equal(1, Stock(Resource.eType.MATERIALS));
            Assert.Equal(3, Stock(Resource.eType.GOLD));
            Assert.True(lines.Exists(l => l.EndsWith("goals: Clear the stones (done) | Collect gold: 3/3 (done)")), string.Join("\n", lines));
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
