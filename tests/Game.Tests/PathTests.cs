using System.Linq;
using GartaLin;
using GartaLin.Classes.Path;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PathTests
    {
        static PathPoint Point(float x, float y, params PathPoint[] links)
        {
            var p = new GameObject("point").AddComponent<PathPoint>();
            p.transform.position = new Vector3(x, y, 0);
            p.links = links;
            return p;
        }

        [Fact]
        public void RouteGoesRoundBlockerOrNamesIt()
        {
            EngineHost.Reset();
            var kernel = new GameObject("kernel");
            kernel.AddComponent<uFrameKernel>();
            var service = kernel.AddComponent<PathService>();
            new GameObject("scene").AddComponent<GameScene>();
            var a = Point(0, 0);
            var b = Point(1, 0, a);
            var c = Point(2, 0, b);
            var stone = new GameObject("stone");
            stone.transform.position = new Vector3(1, 0.2f, 0);
            b.objectLinks = new[] { stone };
            var home = new GameObject("home");
            var tree = new GameObject("tree");
            tree.transform.position = new Vector3(2.1f, 0, 0);
            EngineHost.Step(3);

            var path = service.PathRequest(home, tree);
            Assert.True(path.IsValid());
            Assert.Equal(new[] { a, b, c }, path.points);
            Assert.Same(stone, path.GetBlockerObject());
            Assert.True(service.PathIsValidAndUnblocked(home, stone));

            kernel.GetComponent<PathService>().Publish(new PathRemoveObjectLinkCmd { target = stone });
            Assert.True(service.PathIsValidAndUnblocked(home, tree));
        }
    }
}
