using System.Collections.Generic;
using Example;
using GartaLin;
using GartaLin.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleLevelIsWonThroughClicks()
        {
            var lines = new List<string>();
            Assert.True(Program.Run(lines.Add), string.Join("\n", lines));

            var stock = TestWorld.Service<ResourceManager>();
            Assert.Equal(1, stock.GetCount(Resource.eType.FOOD));
            Assert.Equal(1, stock.GetCount(Resource.eType.MATERIALS));
            Assert.Equal(3, stock.GetCount(Resource.eType.GOLD));
            Assert.True(lines.Exists(l => l.EndsWith("goals: Clear the stones (done) | Collect gold: 3/3 (done)")), string.Join("\n", lines));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void GoldBehindStonesWaitsAsOrderUntilTheyAreCleared()
        {
            TestWorld.Load(ExampleLevel.BuildMap);
            var tasks = TestWorld.Service<TaskService>();
            var gold = GameObject.Find("goldpile");
            uFrame.Kernel.uFrameKernel.Instance.Publish(new PushResourcesCmd { resources = new[] { new Resource(Resource.eType.FOOD, 1) } });

            // With nothing ordered on the stones the gold pile is out of reach.
            ExampleLevel.Click(gold);
            Assert.Null(tasks.GetTaskForTarget(gold.GetComponent<GartaLin.Classes.ResourceMapEntity>()));

            ExampleLevel.Click(GameObject.Find("stones"));
            ExampleLevel.Click(gold);
            var order = tasks.GetTaskForTarget(gold.GetComponent<GartaLin.Classes.ResourceMapEntity>());
            Assert.Equal(Task.eTaskStatus.RUNNING, order.status);
            Assert.True(EngineHost.RunUntil(() => order.status == Task.eTaskStatus.PREPARING, 30f));
            Assert.False(GameObject.Find("stones"));
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
