/*
 * Checks path finding and movement on a row of path points: walking tasks, routes round blockers,
 * clicks on targets behind blockers, ladder climbs, dog wandering, obstacle targets and locations.
 * World builds each level through TestWorld.Load, first the road and the main building with its
 * worker prefab, then the test's own objects. Tests give Point an x, a y and existing points to
 * link, and use what Block returns as the blocking object. Walk and RunUntil drive frames until
 * the brain is idle and fail when the limit runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Classes.CharacterActions;
using GartaLin.Classes.Path;
using GartaLin.Services;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    /// <summary>
    /// Path points every 2 units from x = 0 to 8 at y = 0, linked in a row; the main building
    /// stands at x = 0 with one worker.
    /// </summary>
    public class PathTests
    {
        /// <summary>
        /// Logs every arrival it is told of: the point's x and the mover's map layer at that time.
        /// </summary>
        class Recorder : MonoBehaviour
        {
            /// <summary>
            /// Entries read "x:layer" in arrival order, so a test can compare the whole walk with
            /// one array.
            /// </summary>
            public List<string> log = new List<string>();

            /// <summary>
            /// This method is reached through a path point's objectWeakLinks, which the walk test
            /// points at this object; data carries the mover and the point reached.
            /// </summary>
            public void OnPathCompleted(Hashtable data)
            {
                var mover = (Mover)data["mover"];
                // The layer is read from the mover's MapEntity at arrival, so a point that changes
                // the layer shows the change in its own entry.
                log.Add(((PathPoint)data["point"]).transform.position.x + ":" + (int)mover.GetComponent<MapEntity>().sortingLayer);
            }
        }

        static void World(Action build)
        {
            TestWorld.Load(() =>
            {
                // Points at x 0, 2, 4, 6 and 8 form the road, and the main building stands on the
                // first.
                Road(0, 2, 4, 6, 8);
                var main = Building("main", 0).AddComponent<MainBuilding>();
                // Level 1 with the worker prefab yields the single worker that Worker expects.
                main.level = 1;
                main.workerPrefab = WorkerPrefab();
                // The test's objects are built last, so they can reach the road's points through
                // PointAt.
                build();
            });
        }

        static GameObject Building(string name, float x)
        {
            var go = new GameObject(name);
            // Buildings and targets sit at y 0.5, above road points at y 0.
            go.transform.position = new Vector3(x, 0.5f, 0);
            new GameObject("state0").transform.parent = go.transform;
            new GameObject("state1").transform.parent = go.transform;
            new GameObject("state2").transform.parent = go.transform;
            return go;
        }

        /// <summary>
        /// The example's worker with the animator states a ladder climb plays.
        /// </summary>
        static GameObject WorkerPrefab()
        {
            var go = ExampleLevel.WorkerPrefab();
            var animator = go.GetComponent<Animator>();
            // These states go on the default layer; the ladder test adds the same names on layer 1
            // for skin 1.
            animator.AddState("Idle");
            animator.AddState("LadderUp", 0.5f, "ladder");
            animator.AddState("LadderDown", 0.5f, "ladder");
            animator.AddState("LadderBagUpFlip", 0.5f, "ladder");
            return go;
        }

        static T Target<T>(string id, float x) where T : ResourceMapEntity
        {
            // Each target gets a collider, an animator and a guid of id plus "-1", so two targets
            // made with the same id share a guid until one is changed.
            var go = new GameObject(id);
            go.transform.position = new Vector3(x, 0.5f, 0);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Animator>();
            var target = go.AddComponent<T>();
            target.guid = id + "-1";
            return target;
        }

        static WorkerEntity Worker()
        {
            // Single fails the test unless exactly one worker exists.
            return Service<WorkerManager>().GetAllWorkers().Single();
        }

        static void Walk(WorkerEntity worker, params BrainTask[] tasks)
        {
            // The brain is reset, the tasks are queued in the given order, and the run waits, up
            // to a limit of 30, until no task is current or queued.
            worker.ResetBrain();
            foreach (var task in tasks)
            {
                worker.brain.PushTask(task);
            }
            Assert.True(EngineHost.RunUntil(() => worker.brain.GetCurrentTask() == null && worker.brain.GetTaskCount() == 0, 30));
        }

        [Fact]
        public void WorkerWalksPointByPointToItsSlotAndBackHome()
        {
            ResourceMapEntity tree = null;
            Recorder recorder = null;
            World(() =>
            {
                recorder = new GameObject("recorder").AddComponent<Recorder>();
                tree = Target<ResourceMapEntity>("tree", 8);
                // Enter points are offsets from the tree at (8, 0.5); index 1 gives (8.5, 0),
                // where the worker must stop.
                tree.enterPoints = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
                foreach (var p in Object.FindObjectsOfType<PathPoint>())
                {
                    p.objectWeakLinks = new[] { recorder.gameObject };
                }
                // Point 4 gets its own sorting layer, so its entry shows layer 1 where the others
                // show 0, on the way out and on the way back.
                PointAt(4).sortingLayerId = (int)MapEntity.eVirtualSortingLayer.BACKGROUND;
            });
            var worker = Worker();

            Walk(worker, new CharacterTaskExitHome(), new CharacterTaskMoveTo(tree.gameObject, 1, true));
            Assert.Equal(new[] { "0:0", "2:0", "4:1", "6:0", "8:0" }, recorder.log);
            Assert.True(Vector2.Distance(worker.transform.position, new Vector2(8.5f, 0)) < 0.1f);

            recorder.log.Clear();
            Walk(worker, new CharacterTaskReturnHome());
            Assert.Equal(new[] { "8:0", "6:0", "4:1", "2:0", "0:0" }, recorder.log);
            Assert.True(Vector2.Distance(worker.transform.position, new Vector2(0, 0.5f)) < 0.1f);
            // Back home, the worker stands at the main building's (0, 0.5) with its sprite hidden.
            Assert.False(worker.GetComponent<SpriteRenderer>().enabled);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void RouteGoesRoundABlockerWhenItCanAndOtherwiseNamesIt()
        {
            PathPoint detour = null;
            GameObject rock = null;
            World(() =>
            {
                rock = Block(4);
                // The detour at (4, 2) sits above the rock at x 4 and links to the points at 2 and
                // 6.
                detour = Point(4, 2, PointAt(2), PointAt(6));
            });
            // Each request publishes a fresh PathRequestEvent and reads the path that the handler
            // wrote into it.
            Func<Path> request = () =>
            {
                var ev = new PathRequestEvent { from = new Vector3(0, 0.5f, 0), to = new Vector3(8, 0.5f, 0) };
                Publish(ev);
                return ev.result;
            };

            var path = request();
            Assert.False(path.IsBlocked());
            // The detour is taken, 0 → 2 → (4, 2) → 6 → 8, for a length of 2 + 2.83 + 2.83 + 2 ≈
            // 9.66.
            Assert.Equal(new[] { 0f, 2f, 4f, 6f, 8f }, path.walkPoints.Select(p => p.x));
            Assert.Equal(2f, path.walkPoints[2].y);
            Assert.InRange(path.GetLength(), 9.65f, 9.67f);

            // With the detour's links cleared, the route goes through (4, 0); it stays valid and
            // names the rock as its blocker.
            detour.links = new PathPoint[0];
            path = request();
            Assert.True(path.IsValid());
            Assert.Same(rock, path.GetBlockerObject());
            Assert.Equal(0f, path.walkPoints[2].y);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ClickBehindBlockersPointsAtTheNearestAndQueuesOnceEachHasATask()
        {
            ResourceMapEntity near = null, far = null, tree = null;
            World(() =>
            {
                near = Target<ResourceMapEntity>("stones", 2);
                PointAt(2).objectLinks = new[] { near.gameObject };
                far = Target<ResourceMapEntity>("stones", 4);
                // Both stones were made with id "stones", so far's guid is changed to keep the two
                // apart.
                far.guid = "stones-2";
                PointAt(4).objectLinks = new[] { far.gameObject };
                tree = Target<ResourceMapEntity>("tree", 8);
            });
            Give(Resource.eType.FOOD, 2);
            // Events collects every published event of its type, so these lists count what the
            // clicks raise.
            var arrows = Events<ShowArrowCmd>();
            var errors = Events<ShowErrorPathCmd>();
            var changes = Events<EventPathChanged>();
            var tasks = Service<TaskService>();

            // A tree click behind both stones creates no task; it points an arrow at the nearer
            // stone and reports a path naming both blockers in order.
            ExampleLevel.Click(tree.gameObject);
            Assert.Null(tasks.GetTaskForTarget(tree));
            Assert.Same(near, arrows.Single().target);
            Assert.Equal(new[] { near.gameObject, far.gameObject }, errors.Single().path.GetAllBlockerObjects());

            // With only the near stone ordered, the tree is still refused.
            ExampleLevel.Click(near.gameObject);
            ExampleLevel.Click(tree.gameObject);
            Assert.Null(tasks.GetTaskForTarget(tree));

            // Once both stones have tasks, the tree click queues its own task, which is already
            // RUNNING.
            ExampleLevel.Click(far.gameObject);
            ExampleLevel.Click(tree.gameObject);
            var order = tasks.GetTaskForTarget(tree);
            Assert.Equal(Task.eTaskStatus.RUNNING, order.status);

            // The near stone goes first, followed by exactly one path change. The tree order stays
            // RUNNING, drops to PENDING while the far stone is cleared, and then finishes.
            Assert.True(EngineHost.RunUntil(() => !near.gameObject.activeSelf, 20));
            EngineHost.Step(2);
            Assert.Single(changes);
            Assert.Equal(Task.eTaskStatus.RUNNING, order.status);
            Assert.True(EngineHost.RunUntil(() => order.status == Task.eTaskStatus.PENDING, 20));
            Assert.False(far.gameObject.activeSelf);
            Assert.True(EngineHost.RunUntil(() => order.status == Task.eTaskStatus.FINISHED, 30));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void WorkerWithABagClimbsTheLadderBetweenItsPoints()
        {
            GameObject top = null, up = null;
            World(() =>
            {
                var bottom = PointAt(4);
                // The upper point (4, 3) stands above the road point at 4; the point at (6, 3)
                // links only to the upper point.
                var upper = Point(4, 3, bottom);
                Point(6, 3, upper);
                up = new GameObject("up");
                up.transform.position = new Vector3(4, 2.8f, 0);
                var down = new GameObject("down");
                down.transform.position = new Vector3(4, 0.2f, 0);
                var ladder = new GameObject("ladder");
                ladder.transform.position = new Vector3(4, 1.5f, 0);
                var entity = ladder.AddComponent<LadderEntity>();
                entity.downGameObject = down;
                entity.upGameObject = up;
                // Both ends of the climb carry the ladder in objectWeakLinks; up and down mark its
                // ends at y 2.8 and 0.2 on x = 4.
                bottom.objectWeakLinks = new[] { ladder };
                upper.objectWeakLinks = new[] { ladder };
                top = new GameObject("top");
                // The destination (6, 3.5) lies on the upper level, so the route must climb.
                top.transform.position = new Vector3(6, 3.5f, 0);
            });
            var worker = Worker();
            // Carrying materials makes the climb play LadderBagUpFlip.
            worker.SetCarrying(new[] { new Resource(Resource.eType.MATERIALS, 1) });
            // The worker wears skin 1: the climb plays on that animator layer.
            foreach (var state in new[] { "Idle", "LadderUp", "LadderDown", "LadderBagUpFlip" })
            {
                worker.animator.AddState(state, 0.5f, state == "Idle" ? "" : "ladder", 1);
            }
            worker.SetSkinIndex(1);
            bool climbed = false, atTop = false;

            worker.ResetBrain();
            worker.brain.PushTask(new CharacterTaskExitHome());
            worker.brain.PushTask(new CharacterTaskMoveTo(top, 0, true));
            Assert.True(EngineHost.RunUntil(() =>
            {
                // climbed turns true while the worker is on the ladder playing the bag climb on
                // layer 1; atTop turns true only if the worker reaches the up mark after that.
                if (worker.isOnLadder && worker.animator.GetCurrentAnimatorStateInfo(1).IsName("LadderBagUpFlip"))
                {
                    climbed = true;
                }
                if (Vector2.Distance(worker.transform.position, up.transform.position) < 0.01f)
                {
                    atTop = climbed;
                }
                return worker.brain.GetCurrentTask() == null && worker.brain.GetTaskCount() == 0;
            }, 30));

            Assert.True(climbed);
            Assert.True(atTop);
            // At the end the worker is off the ladder, idle on layer 1 and at the top target.
            Assert.False(worker.isOnLadder);
            Assert.True(worker.animator.GetCurrentAnimatorStateInfo(1).IsName("Idle"));
            Assert.True(Vector2.Distance(worker.transform.position, top.transform.position) < 0.1f);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void IdleDogWandersOnlyToPointsItCanReach()
        {
            DogEntity dog = null;
            World(() =>
            {
                // A rock at 6 cuts the road, so reachable picks from x 0 stay at 4 or below.
                Block(6);
                var prefab = EngineHost.MakePrefab(new GameObject("dog"));
                prefab.AddComponent<SpriteRenderer>();
                prefab.AddComponent<Animator>();
                dog = prefab.AddComponent<DogEntity>();
                dog.isNeedHideHome = false;
                dog.idleCount = 1;
                // The idle wait is fixed at 0.2, so its length doesn't vary between picks.
                dog.idleTimerMin = dog.idleTimerMax = 0.2f;
                // The dog is instantiated from the prefab at x 4, between the main building and
                // the rock.
                dog = Object.Instantiate(prefab, new Vector3(4, 0.5f, 0), Quaternion.identity).GetComponent<DogEntity>();
            });
            // The seed makes the 40 draws repeat on every run; from x 0 they hit only the points
            // at 2 and 4.
            UnityEngine.Random.InitState(4);
            var service = Service<PathService>();
            var points = Enumerable.Range(0, 40).Select(i => service.GetRandomDogPoint(new Vector3(0, 0.5f, 0))).Distinct();
            Assert.Equal(new[] { PointAt(2).gameObject, PointAt(4).gameObject }, points.OrderBy(p => p.transform.position.x));

            var visited = new HashSet<float>();
            EngineHost.RunUntil(() =>
            {
                // Whenever the dog stands idle with no target, its rounded x is logged; the
                // condition never returns true, so the run lasts the full 30.
                if (dog.brain.GetTaskCount() == 0 && dog.brain.GetCurrentTask() == null && !dog.mover.IsHaveTarget())
                {
                    visited.Add((float)Math.Round(dog.transform.position.x));
                }
                return false;
            }, 30);
            Assert.Contains(2f, visited);
            Assert.Contains(4f, visited);
            Assert.True(visited.Max() <= 4);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ObstacleGoesToATargetWhoseOwnPointIsFree()
        {
            CharacterObstacle thief = null;
            GameObject blocked = null, free = null;
            World(() =>
            {
                blocked = new GameObject("blocked");
                blocked.transform.position = new Vector3(8, 0.5f, 0);
                // The rock at 8 sits on the blocked target's own point, while the free target
                // stands on the point at 0.
                Block(8);
                free = new GameObject("free");
                free.transform.position = new Vector3(0, 0.5f, 0);
                thief = Target<CharacterObstacle>("tree", 4);
                thief.multipleTargets = new[] { blocked, free };
            });
            var service = Service<PathService>();
            // The plain check ignores a blocker on the destination's point, but the inclusive one
            // counts it, and the thief heads for the free target.
            Assert.True(service.PathIsValidAndUnblocked(thief.gameObject, blocked));
            Assert.False(service.PathIsValidAndUnblockedInclusive(thief.gameObject, blocked));

            Assert.True(EngineHost.RunUntil(() => Vector2.Distance(thief.transform.position, free.transform.position) < 0.1f && !thief.mover.IsHaveTarget(), 10));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ObjectsKnowWhetherTheyLieInTheMainOrTheAdditionalLocation()
        {
            ResourceMapEntity behindRock = null, dungeon = null;
            World(() =>
            {
                // behindRock at 8 is cut off by the rock at 6 yet counts as main.
                Block(6);
                behindRock = Target<ResourceMapEntity>("tree", 8);
                // The points at 20 and 22 link only to each other and not to the road, so the
                // dungeon target there counts as additional.
                Point(22, 0, Point(20, 0));
                dungeon = Target<ResourceMapEntity>("tree", 22);
            });

            Assert.Equal(LocationService.ELocation.MainLocation, behindRock.GetLocation());
            Assert.Equal(LocationService.ELocation.AdditionalLocation, dungeon.GetLocation());
            Assert.Equal(LocationService.ELocation.MainLocation, Object.FindObjectOfType<MainBuilding>().GetLocation());
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
