/*
 * Runs each gameplay scenario in a freshly loaded level and checks what the task, worker,
 * resource, score and input services do, with the engine clock advanced through EngineHost. Scenes
 * are built inside the World callback, so tests keep the objects they create in locals that are
 * assigned there and read after World returns. Lists from Events are subscribed only after the
 * level has started, so they hold just the messages published later in the test. Most facts end by
 * checking that EngineHost recorded no exceptions during the run.
 */
using System;
using System.Linq;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Components;
using GartaLin.Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    /// <summary>
    /// Clicks through InputService on a row of path points at y = 0; the main building stands at
    /// x = 0 and every building houses one worker.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// The example's kernel in scene "level_1" with path points every 2 units from 0 to 12, and
        /// whatever build adds, run until the level has started.
        /// </summary>
        static void World(Action build)
        {
            // Load blocks until LevelGameStart is seen or two seconds pass, so once World returns
            // the level is running and its services can be resolved.
            TestWorld.Load(() =>
            {
                // Each point links to the one before it, making one straight road. Buildings,
                // targets and blocks are placed on these x values so that PointAt can find them by
                // exact position.
                Road(0, 2, 4, 6, 8, 10, 12);
                build();
            });
        }

        /// <summary>
        /// A building with three states at level 1, so it can still be upgraded and is not
        /// completed on load.
        /// </summary>
        static T Building<T>(string name, float x) where T : BaseBuilding
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0.5f, 0);
            // The three children are the building's states. Together with level 1 they leave a
            // level above the current one.
            new GameObject("state0").transform.parent = go.transform;
            new GameObject("state1").transform.parent = go.transform;
            new GameObject("state2").transform.parent = go.transform;
            var building = go.AddComponent<T>();
            // Set while still inside the scene-build callback, right after AddComponent.
            building.level = 1;
            if (building is LivingBuilding living)
            {
                // Only living buildings get a prefab here. The main building needs none, yet the
                // tests still find its worker at x = 0.
                living.workerPrefab = ExampleLevel.WorkerPrefab();
            }
            return building;
        }

        /// <summary>
        /// A clickable map object configured by its id in balance.ini.
        /// </summary>
        static T Target<T>(string id, float x) where T : ResourceMapEntity
        {
            var go = new GameObject(id);
            go.transform.position = new Vector3(x, 0.5f, 0);
            // Gives the object a 2D shape. InputFrameBlocksMapObjectsAndHoverShowsHints reads it
            // back through GetObjectUnderMouse.
            go.AddComponent<BoxCollider2D>();
            var target = go.AddComponent<T>();
            // For example, Target("stones", 8) gets guid "stones-1".
            target.guid = id + "-1";
            return target;
        }

        static void Click(Component target)
        {
            // Works on the GameObject, so any component of the target can be passed.
            ExampleLevel.Click(target.gameObject);
        }

        [Fact]
        public void ClickTakesCostAndNearestWorkerBringsProduceToNearestDropOff()
        {
            LivingBuilding house = null;
            ResourceMapEntity stones = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                house = Building<LivingBuilding>("house", 12);
                Building<StorageBuilding>("storage", 10);
                stones = Target<ResourceMapEntity>("stones", 8);
            });
            // One food is the price of a stones click; paying it leaves the stock at 0.
            Give(Resource.eType.FOOD, 1);
            // Subscribed before the click, so the single ShowFloatResources it publishes is caught
            // with its "-" prefix.
            var shown = Events<ShowFloatResources>();

            Click(stones);

            var task = Service<TaskService>().GetTaskForTarget(stones);
            Assert.NotNull(task);
            Assert.Equal(0, Stock(Resource.eType.FOOD));
            Assert.Equal("-", shown.Single().prefix);
            Assert.Contains(Object.FindObjectsOfType<FloatResourceEntity>(), x => x.GetComponentInChildren<Text>().text == "-1");

            Assert.True(EngineHost.RunUntil(() => task.status == Task.eTaskStatus.RUNNING, 10));
            // The house at 12 is 4 units from the stones at 8, and the main building at 0 is 8
            // units away, so the house's worker is the one chosen.
            var worker = Service<WorkerManager>().GetWorkersForTask(task).Single();
            Assert.Same(house, worker.home);
            EngineHost.RunSeconds(1.5f);
            var bar = Object.FindObjectOfType<TimebarEntity>();
            Assert.Same(stones, bar.target);
            // After 1.5 seconds of running, the timebar is expected to be about half full.
            Assert.InRange(bar.progress, 0.4f, 0.6f);

            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.MATERIALS) == 1, 10));
            Assert.False(stones.gameObject.activeSelf);
            Assert.Equal(Task.eTaskStatus.FINISHED, task.status);
            // The storage at 10 is 2 units from the stones and the main building is 8 units away,
            // so delivery ends within half a unit of x = 10.
            Assert.InRange(worker.transform.position.x, 9.5f, 10.5f);
            Assert.Null(Object.FindObjectOfType<TimebarEntity>());
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void RefusalsShowTheirHint()
        {
            LivingBuilding house = null;
            ResourceMapEntity stones = null, tree = null;
            GameObject rock = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                house = Building<LivingBuilding>("house", 12);
                stones = Target<ResourceMapEntity>("stones", 2);
                tree = Target<ResourceMapEntity>("tree", 4);
                rock = Block(10);
            });
            var hints = Events<ShowHintCmd>();
            var blocked = Events<ShowErrorPathCmd>();
            var errors = Events<ShowTaskMarkerErrorCmd>();
            // Clears the hints before each click so that hints.Last() belongs to this click. It
            // also checks that no task was created.
            Func<ResourceMapEntity, string> refusal = target =>
            {
                hints.Clear();
                Click(target);
                Assert.Null(Service<TaskService>().GetTaskForTarget(target));
                return hints.Last().overrideHeader;
            };

            // No food is given in this world, so the stones are refused, with FOOD as the single
            // requirement.
            Assert.Equal("Not enough resources", refusal(stones));
            Assert.Equal(Resource.eType.FOOD, hints.Last().overrideRequire.Single().Type);
            Assert.Same(stones, errors.Last().target);

            // Moved to 12, behind the rock at 10. With the house's worker marked busy, only the
            // main building's worker at 0 remains, and its route crosses the blocked point.
            tree.transform.position = new Vector3(12, 0.5f, 0);
            var free = Service<WorkerManager>().GetAllWorkers().Single(w => w.home == house);
            free.workerStatus = WorkerEntity.eWorkerStatus.BUSY;
            Assert.Equal("The way is blocked", refusal(tree));
            // Single: across all the refusals, only this one publishes a ShowErrorPathCmd.
            Assert.Same(rock, blocked.Single().path.GetBlockerObject());

            // Back at 4 the route is clear. A MAINHERO target gives no header but still shows its
            // requirements.
            tree.transform.position = new Vector3(4, 0.5f, 0);
            tree.workerType = WorkerEntity.eWorkerType.MAINHERO;
            Assert.Null(refusal(tree));
            Assert.True(hints.Last().showRequire);
            tree.workerType = WorkerEntity.eWorkerType.WORKER;
            // Three workers are asked for while the world holds only two.
            tree.workerCount = 3;
            Assert.Equal("More workers are needed", refusal(tree));

            // The house's worker is still BUSY from earlier, so an ALLWORKERS job finds no free
            // hands.
            tree.workerType = WorkerEntity.eWorkerType.ALLWORKERS;
            tree.workerCount = 1;
            Assert.Equal("All workers are busy", refusal(tree));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// The main building with its one worker at x = 0 and stones at x = 8, their food paid for.
        /// </summary>
        static ResourceMapEntity PaidStonesBesideMainBuilding()
        {
            ResourceMapEntity stones = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                stones = Target<ResourceMapEntity>("stones", 8);
            });
            // Given after the level has started, so it lands in the running level's stock.
            Give(Resource.eType.FOOD, 1);
            return stones;
        }

        [Fact]
        public void SecondClickAfterAPauseCancelsAndRefunds()
        {
            var stones = PaidStonesBesideMainBuilding();

            Click(stones);
            // A second click straight away does not cancel: the task stays PREPARING and the food
            // stays paid.
            Click(stones);
            var task = Service<TaskService>().GetTaskForTarget(stones);
            Assert.Equal(Task.eTaskStatus.PREPARING, task.status);
            Assert.Equal(0, Stock(Resource.eType.FOOD));

            EngineHost.RunSeconds(0.5f);
            // After half a second, the same click cancels the task, refunds the one food, removes
            // the task and its marker, and leaves the stones in place.
            Click(stones);
            Assert.Equal(Task.eTaskStatus.CANCELLED, task.status);
            Assert.Equal(1, Stock(Resource.eType.FOOD));
            Assert.Null(Service<TaskService>().GetTaskForTarget(stones));
            Assert.Empty(Object.FindObjectsOfType<TaskMarkerEntity>());
            var worker = Service<WorkerManager>().GetAllWorkers().Single();
            // The worker walks back to the main building at 0 and stops there.
            Assert.True(EngineHost.RunUntil(() => worker.transform.position.x < 0.1f && !worker.mover.IsHaveTarget(), 10));
            Assert.True(stones.gameObject.activeSelf);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void JobForTwoWaitsForBothAndDeliversAndRepairsOnce()
        {
            ResourceMapEntity tree = null;
            ResourceRepairable bridge = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                Building<LivingBuilding>("house", 12);
                tree = Target<ResourceMapEntity>("tree", 4);
                bridge = Target<ResourceRepairable>("bridge", 6);
                bridge.level = 1;
                for (int i = 0; i < 3; i++)
                {
                    new GameObject("state").transform.parent = bridge.transform;
                }
            });
            // Set after World returns and before the click, so the click creates one task per
            // worker.
            tree.workerCount = 2;

            Click(tree);
            var tasks = Service<TaskService>().GetTasksForTarget(tree);
            Assert.Equal(new[] { 0, 1 }, tasks.Select(t => t.slotIndex));
            // The main building's worker is 4 units from the tree and the house's worker is 8
            // units away. One waits at the tree while the other is still on its way.
            Assert.True(EngineHost.RunUntil(() => tasks.Any(t => t.status == Task.eTaskStatus.WAITING_OTHERS), 10));
            Assert.Contains(tasks, t => t.status == Task.eTaskStatus.PREPARING);
            Assert.True(EngineHost.RunUntil(() => tasks.All(t => t.status == Task.eTaskStatus.RUNNING), 10));

            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.MATERIALS) > 0, 15));
            // The extra 5 seconds show that the tree pays out exactly twice, once per slot, and no
            // more.
            EngineHost.RunSeconds(5);
            Assert.Equal(2, Stock(Resource.eType.MATERIALS));

            var scores = Events<PushScoreCmd>();
            // Together with the 2 materials from the tree, this makes 3 materials and 1 gold in
            // stock before the bridge is clicked.
            Give(Resource.eType.MATERIALS, 1);
            Give(Resource.eType.GOLD, 1);
            Click(bridge);
            Assert.Equal(2, bridge.GetWorkerCount());
            Assert.True(EngineHost.RunUntil(() => Service<TaskService>().GetTaskForTarget(bridge) == null, 20));
            Assert.Equal(2, bridge.level);
            // The repair raises the bridge from level 1 to 2 and pushes exactly one score command.
            Assert.Single(scores);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void VeryBigStoneWorkEndsSoonerWithAnotherWorker()
        {
            VeryBigStone stone = null;
            // Runs one job on the stone and returns the game time from RUNNING to FINISHED.
            Func<int, float> work = workers =>
            {
                stone.workerCount = workers;
                // Reset before every click, so repeated runs start from the same amount of work.
                stone.interactCount = 12;
                Click(stone);
                var task = Service<TaskService>().GetTaskForTarget(stone);
                Assert.True(EngineHost.RunUntil(() => task.status == Task.eTaskStatus.RUNNING, 10));
                var start = Time.time;
                Assert.True(EngineHost.RunUntil(() => task.status == Task.eTaskStatus.FINISHED, 20));
                Assert.Empty(EngineHost.exceptions);
                return Time.time - start;
            };
            // The main building and three houses give four workers, enough for duration(4).
            Action build = () =>
            {
                Building<MainBuilding>("main", 0);
                Building<LivingBuilding>("house", 8);
                Building<LivingBuilding>("house", 10);
                Building<LivingBuilding>("house", 12);
                // Built under the id "tree" even though it is a VeryBigStone.
                stone = Target<VeryBigStone>("tree", 4);
            };
            Func<int, float> duration = workers =>
            {
                // Every call reloads the world, so stone points to a new object each time.
                World(build);
                return work(workers);
            };

            // One worker takes about 12 seconds and two take about 7, so adding a worker roughly
            // halves the time.
            Assert.InRange(duration(1), 11.5f, 13f);
            Assert.InRange(duration(2), 6.5f, 8f);
            // Checks the stone left by duration(2) before the next reload replaces it.
            Assert.False(stone.gameObject.activeSelf);
            // Four workers take more off than the work needs, so it ends as they start.
            Assert.InRange(duration(4), 0f, 0.5f);

            // A stone that stays is worked again as the first time, with the same entry points.
            World(build);
            // Set after the reload so that the same stone stays active for two runs in a row.
            stone.deactivateOnFinished = false;
            Assert.InRange(work(2), 6.5f, 8f);
            Assert.InRange(work(2), 6.5f, 8f);
            stone.enterPoints = new Vector3[3];
            // With three entry points, index 5 is out of range.
            Assert.False(stone.HaveEntryPoint(5));
        }

        [Fact]
        public void RestorableWithoutWorkSendsItsWorkerHome()
        {
            ResourceRestoreable bush = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                bush = Target<ResourceRestoreable>("berrybush", 8);
            });

            Click(bush);
            var task = Service<TaskService>().GetTaskForTarget(bush);
            EngineHost.RunSeconds(1);
            var worker = Service<WorkerManager>().GetWorkersForTask(task).Single();
            // Disabled while its worker is on the way. One Step is enough for the cancel to show.
            bush.Disable();
            EngineHost.Step();

            Assert.Equal(Task.eTaskStatus.CANCELLED, task.status);
            Assert.Null(worker.GetCurrentTask());
            Assert.True(EngineHost.RunUntil(() => worker.transform.position.x < 0.1f && !worker.mover.IsHaveTarget(), 10));
            Assert.True(worker.IsFree());
            // Nothing is paid for or harvested, so the food stays at 0.
            Assert.Equal(0, Stock(Resource.eType.FOOD));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ScaredWorkerDropsItsJobAndFleesHome()
        {
            var stones = PaidStonesBesideMainBuilding();

            Click(stones);
            var task = Service<TaskService>().GetTaskForTarget(stones);
            EngineHost.RunSeconds(1);
            var worker = Service<WorkerManager>().GetWorkersForTask(task).Single();
            // The cancel and refund are checked right after this call, with no Step in between.
            worker.StartScary();

            Assert.Equal(Task.eTaskStatus.CANCELLED, task.status);
            Assert.Equal(1, Stock(Resource.eType.FOOD));
            // While fleeing, the worker is neither free nor able to be scared again. It becomes
            // free once it is home at x = 0.
            Assert.False(worker.IsFree());
            Assert.False(worker.CanBeScared());
            Assert.True(EngineHost.RunUntil(() => worker.IsFree(), 10));
            Assert.InRange(worker.transform.position.x, -0.1f, 0.1f);
            Assert.True(stones.gameObject.activeSelf);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ScoreAndCountersAddUpAndAWinLeavesRecords()
        {
            // Called before World, so the level starts with an empty profile manager and options.
            FreshProfiles();
            ResourceMapEntity bush = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                bush = Target<ResourceMapEntity>("berrybush", 4);
            });

            Click(bush);
            Assert.True(EngineHost.RunUntil(() => !bush.gameObject.activeSelf, 15));
            Publish(new PushPointsEvent { points = 1000f });
            Publish(new AchievementCounterEvent { ev = "BOMB_REMOVED" });
            // An event without a count adds 1, so BOMB_REMOVED reaches 1 + 2 = 3.
            Publish(new AchievementCounterEvent { ev = "BOMB_REMOVED", count = 2 });
            // The score ends 10 above the 1000 pushed points.
            Assert.Equal(1010, Service<ScoreService>().score);
            var profile = UserProfileManager.GetInstance().GetCurrentProfile();
            // The single click in this level is counted once.
            Assert.Equal(1, profile.GetCounter("TASK_CREATED"));
            Assert.Equal(3, profile.GetCounter("BOMB_REMOVED"));
            Assert.False(profile.IsLevelPassed(1));

            // Rounded before the win, so the recorded time must lie between one second less and
            // this value.
            var time = (int)Math.Round(Time.time);
            Publish(new LevelGameWin());

            // A new manager instead of GetInstance, so the records are checked through a second
            // manager and not the one used during play.
            profile = new UserProfileManager().GetCurrentProfile();
            Assert.True(profile.IsLevelPassed(1));
            Assert.Equal(1010, profile.GetScore(1));
            Assert.InRange(profile.GetTime(1), time - 1, time);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void AJobFinishingWhileAnotherIsWorkedLeavesThatOneToItsWorker()
        {
            ResourceMapEntity bush = null, tree = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                Building<LivingBuilding>("house", 12);
                Building<LivingBuilding>("hut", 6);
                bush = Target<ResourceMapEntity>("berrybush", 2);
                tree = Target<ResourceMapEntity>("tree", 10);
            });

            Click(tree);
            // The tree is clicked first, so its job is under way when the bush job is ordered.
            Click(bush);
            var task = Service<TaskService>().GetTaskForTarget(tree);
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.FOOD) == 2, 20));
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.MATERIALS) > 0, 20));
            // The extra 10 seconds show that the tree pays out exactly 2 and no more.
            EngineHost.RunSeconds(10);
            Assert.Equal(2, Stock(Resource.eType.MATERIALS));
            Assert.Equal(Task.eTaskStatus.FINISHED, task.status);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void OrderBehindABlockerWaitsWithItsMarkerUntilThePathClears()
        {
            ResourceMapEntity stones = null, tree = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                stones = Target<ResourceMapEntity>("stones", 6);
                // Linking the stones to the point at 6 makes them the blocker between the main
                // building at 0 and the tree at 10.
                PointAt(6).objectLinks = new[] { stones.gameObject };
                tree = Target<ResourceMapEntity>("tree", 10);
            });
            Give(Resource.eType.FOOD, 1);

            Click(stones);
            Click(tree);
            var order = Service<TaskService>().GetTaskForTarget(tree);
            // The tree's order is RUNNING at once, but its marker is not normal and carries index
            // 1.
            Assert.Equal(Task.eTaskStatus.RUNNING, order.status);
            var marker = Object.FindObjectsOfType<TaskMarkerEntity>().Single(m => ReferenceEquals(m.target, tree));
            Assert.False(marker.isNormal);
            Assert.Equal(1, marker.index);

            // Once the stones are gone, the order becomes PENDING and its marker turns normal. The
            // stock then reaches 3 after both jobs deliver.
            Assert.True(EngineHost.RunUntil(() => order.status == Task.eTaskStatus.PENDING, 15));
            Assert.False(stones.gameObject.activeSelf);
            Assert.True(marker.isNormal);
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.MATERIALS) == 3, 20));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void StockReportsTotalsShortfallsAndTheMaximum()
        {
            World(() => { });
            var changes = Events<EventResourcesChanged>();
            var full = Events<EventMaxResourcesReached>();
            var manager = Service<ResourceManager>();
            Give(Resource.eType.GOLD, 3);
            Give(Resource.eType.GOLD, 2);
            // 3 + 2 gold: the last change event reports 5.
            Assert.Equal(5, changes.Last().Count);

            // Asking for 7 gold with 5 in stock leaves a shortfall of 2. A FOOD need of 0 adds no
            // entry, so Single holds.
            var need = manager.GetNotEnoughResources(new[] { new Resource(Resource.eType.GOLD, 7), new Resource(Resource.eType.FOOD, 0) });
            Assert.Equal(2, need.Single().Count);
            Assert.False(manager.HasResources(new[] { new Resource(Resource.eType.GOLD, 6) }));

            // Adding maxCount on top of 5 stops the stock at maxCount and publishes one
            // EventMaxResourcesReached for GOLD.
            Give(Resource.eType.GOLD, manager.maxCount);
            Assert.Equal(manager.maxCount, Stock(Resource.eType.GOLD));
            Assert.Equal(Resource.eType.GOLD, full.Single().type);
        }

        [Fact]
        public void InputFrameBlocksMapObjectsAndHoverShowsHints()
        {
            ResourceMapEntity bush = null;
            World(() =>
            {
                Building<MainBuilding>("main", 0);
                bush = Target<ResourceMapEntity>("berrybush", 4);
            });
            var input = Service<InputService>();
            var hints = Events<ShowHintCmd>();
            var hidden = Events<HideHintCmd>();

            // While the "cutscene" frame is pushed, the click creates no task and shows no hint.
            input.Push("cutscene");
            Click(bush);
            Assert.Null(Service<TaskService>().GetTaskForTarget(bush));
            Assert.Empty(hints);
            Assert.Equal("cutscene", input.GetCurrentFrame());
            // Popping the only frame leaves no current frame.
            input.Pop();
            Assert.Null(input.GetCurrentFrame());

            Click(bush);
            Assert.Same(bush, hints.Single().target);
            Assert.Same(bush.gameObject, input.GetObjectUnderMouse());
            Assert.NotNull(Service<TaskService>().GetTaskForTarget(bush));
            // Cleared so that only a hide caused by the pointer move is counted.
            hidden.Clear();
            // Moves the pointer to the point (8, 5), away from the bush at 4. One Step then hides
            // the bush's hint.
            EngineHost.SetPointer(Camera.main.WorldToScreenPoint(new Vector3(8, 5, 0)));
            EngineHost.Step();
            Assert.Same(bush, hidden.Single().target);
        }
    }
}
