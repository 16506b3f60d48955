/*
 * Drives buildings, workers, spells, dungeon trips, effects and pickups through small levels built
 * in code, advancing simulated time and asserting on scene objects and services. Each test builds
 * its map inside World, which loads a scene through TestWorld.Load and gives the interface camera
 * a fade before the test's own build step runs. Make, Prepared and MainBuildingOfLevel create the
 * map objects, Work pushes a task and waits for it to be gone, and States reads which state child
 * is showing. The static fade is rewritten by every World call and read later, which works because
 * the assembly turns off parallel test runs.
 */
using System;
using System.Linq;
using Example;
using GartaLin;
using Assets.Game.Classes;
using GartaLin.Classes;
using GartaLin.Components;
using GartaLin.Services;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UniRx;
using Object = UnityEngine.Object;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    public class BuildingTests
    {
        /// <summary>
        /// The fade of the level loaded last; the dungeon test reads its alpha to see the screen go
        /// dark during the location switch and clear again afterwards.
        /// </summary>
        static CanvasGroup fade;

        /// <summary>
        /// A level (by default one without goals or starting stock) built by build, with a screen
        /// fade for the interface camera.
        /// </summary>
        static void World(Action build, string scene = "level_0")
        {
            // The fade is wired up inside the load callback, before build(), so it is already on
            // the interface camera when the test's own objects are created.
            TestWorld.Load(() =>
            {
                fade = new GameObject("fade").AddComponent<CanvasGroup>();
                // UIFade sits on the same object as the CanvasGroup kept in fade, so the alpha the
                // tests read belongs to that object.
                TestWorld.kernel.GetComponentInChildren<InterfaceCamera>().UiFade = fade.gameObject.AddComponent<UIFade>();
                build();
            }, scene);
        }

        /// <summary>
        /// Adds an effect template to the kernel's FXService (before the kernel starts).
        /// </summary>
        static void Effect<T>(string name) where T : FXEntity
        {
            // The name given is the effect name tests play later, for example "fx-lightblink"
            // through FXService.Play. The "particles" child carries a ParticleSystemRenderer, and
            // T goes on the template root before AddEffects registers it.
            var go = EngineHost.MakePrefab(new GameObject(name));
            ExampleLevel.Child(go, "particles").AddComponent<ParticleSystemRenderer>();
            AddEffects(go.AddComponent<T>());
        }

        /// <summary>
        /// A map object with a sprite and the given number of state children (each direct child is
        /// a state); slots go into the last state.
        /// </summary>
        static T Make<T>(string name, float x, int states = 0, int slots = 0, float y = 0) where T : Component
        {
            // Example: states 3 and slots 3 give children state0, state1 and state2, with slot0 to
            // slot2 under state2 only, because the inner condition i == states - 1 fails for every
            // earlier state. With states 0 the object has no children, as the bushes, stones and
            // equipment here use.
            var go = new GameObject(name);
            // y lets a test put objects on the lower location at -20, as the dungeon tests do.
            go.transform.position = new Vector3(x, y, 0);
            for (int i = 0; i < states; i++)
            {
                var state = new GameObject("state" + i);
                state.transform.parent = go.transform;
                for (int k = 0; i == states - 1 && k < slots; k++)
                {
                    var slot = new GameObject("slot" + k);
                    slot.transform.parent = state.transform;
                    slot.AddComponent<SpriteRenderer>();
                    // Each slot has its own SpriteRenderer; the first test reads a slot's colour
                    // from it.
                    slot.AddComponent<UIClipSlot>();
                }
            }
            // The sprite renderer and T are added after the children exist. Unity runs Awake when
            // a component is added to an active object, so T's Awake already finds its states and
            // slots.
            go.AddComponent<SpriteRenderer>();
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Adds T to an object that is off until its fields are set, so Awake sees them.
        /// </summary>
        static T Prepared<T>(string name, Action<T> set) where T : Component
        {
            var go = new GameObject(name);
            // Unity delays Awake for components on an inactive object until the SetActive(true)
            // below, so set runs in between; for example, IceItem gets its lockTarget before it
            // wakes.
            go.SetActive(false);
            var component = go.AddComponent<T>();
            set(component);
            go.SetActive(true);
            return component;
        }

        static MainBuilding MainBuildingOfLevel(int level, GameObject prefab = null, float x = 0)
        {
            // A main building of level L gets L + 2 state children: level 0 gives two, level 1
            // three and level 2 four. A null prefab falls back to the example level's worker
            // prefab.
            var main = Make<MainBuilding>("main", x, level + 2);
            main.level = level;
            main.workerPrefab = prefab ?? ExampleLevel.WorkerPrefab();
            return main;
        }

        static void Work(ITaskTarget target)
        {
            // Fails the test if the push is refused. Otherwise it waits up to 30 simulated seconds
            // for the task service to hold no task for the target, which is how tests wait for one
            // piece of work to end.
            var tasks = Service<TaskService>();
            Assert.True(tasks.TryPushTask(target));
            Assert.True(EngineHost.RunUntil(() => tasks.GetTaskForTarget(target) == null, 30));
        }

        static bool[] States(Component entity)
        {
            // One flag per direct child, in child order, taken from activeSelf so that a hidden
            // parent does not matter; {false, true, false} means the second of three states is
            // showing.
            return Enumerable.Range(0, entity.transform.childCount).Select(i => entity.transform.GetChild(i).gameObject.activeSelf).ToArray();
        }

        /// <summary>
        /// Three workers in all: the level-1 main building takes the worker already in the scene as
        /// its own, and the level-2 house spawns two that live in it.
        /// </summary>
        [Fact]
        public void BuildingsSpawnLevelWorkersAndMainTakesPlacedOnes()
        {
            WorkerEntity placed = null;
            MainBuilding main = null;
            LivingBuilding house = null;
            World(() =>
            {
                Road(0, 2, 4);
                var prefab = ExampleLevel.WorkerPrefab();
                // The worker is created before the main building in the build step, so it is
                // already in the scene when the main building is set up.
                placed = Object.Instantiate(prefab).GetComponent<WorkerEntity>();
                main = MainBuildingOfLevel(1, prefab, 2);
                // The house stands at x 4 with three states and three slots in the last one; level
                // 2 is set after Make has added the component.
                house = Make<LivingBuilding>("house", 4, 3, 3);
                house.level = 2;
                house.workerPrefab = prefab;
            });

            var workers = Object.FindObjectsOfType<WorkerEntity>();
            Assert.Equal(3, workers.Length);
            Assert.Same(main, placed.home);
            Assert.Equal(2, workers.Count(w => w.home == house));
            var slots = house.GetComponentsInChildren<UIClipSlot>(true);
            // Two of the house's three slots are shown, matching the two workers counted above,
            // and a shown slot's sprite is plain white.
            Assert.Equal(new[] { true, true, false }, slots.Select(s => s.gameObject.activeSelf));
            Assert.Equal(Color.white, slots[1].GetComponent<SpriteRenderer>().color);

            // Waits up to 10 simulated seconds for the placed worker's sprite to be switched off;
            // the manager then lists all three workers.
            Assert.True(EngineHost.RunUntil(() => !placed.GetComponent<SpriteRenderer>().enabled, 10));
            Assert.Equal(3, Service<WorkerManager>().GetAllWorkers().Count);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// The spell lasts between 29 and 30.1 simulated seconds. Two workers exist after 29 s, and
        /// 1.1 s later the spell has stopped and only the main building's worker is left, both in
        /// the scene and in the WorkerManager.
        /// </summary>
        [Fact]
        public void BonusWorkerSpellAddsWorkerUntilItEnds()
        {
            World(() =>
            {
                Road(0);
                MainBuildingOfLevel(1);
            });
            var spells = Service<SpellService>();

            spells.StartSpell(eSpellType.BONUS_WORKER);
            // Starting the spell also sets the profile flag "BONUS_WORKER".
            Assert.True(UserProfileManager.GetInstance().GetCurrentProfile().GetStorageBool("BONUS_WORKER"));
            Assert.Equal(2, Service<WorkerManager>().GetAllWorkers().Count);

            EngineHost.RunSeconds(29);
            Assert.Equal(2, Object.FindObjectsOfType<WorkerEntity>().Length);
            EngineHost.RunSeconds(1.1f);
            Assert.False(spells.IsSpellRunning(eSpellType.BONUS_WORKER));
            Assert.Single(Object.FindObjectsOfType<WorkerEntity>());
            Assert.Single(Service<WorkerManager>().GetAllWorkers());

            // A worker that comes with a level while the spell is on stays after it.
            spells.StartSpell(eSpellType.BONUS_WORKER);
            // Last() picks the newest worker, so bonus is the spell's worker and levelWorker is
            // the one LevelUp added.
            var bonus = Service<WorkerManager>().GetAllWorkers().Last();
            Object.FindObjectOfType<MainBuilding>().LevelUp();
            var levelWorker = Service<WorkerManager>().GetAllWorkers().Last();
            // After 31 s the spell has ended: only the bonus worker's object is deactivated, and
            // the level worker stays active.
            EngineHost.RunSeconds(31);
            Assert.False(bonus.gameObject.activeSelf);
            Assert.True(levelWorker.gameObject.activeSelf);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Base speeds are 2 for running and 1 for interaction. RUN_FAST and WORK_FAST raise them
        /// to 3 and 2, and stopping RUN_FAST alone puts the run speed back to 2.
        /// </summary>
        [Fact]
        public void SpellsSpeedUpWorkersAndFillTheBag()
        {
            ResourceMapEntity bush = null;
            World(() =>
            {
                Road(0, 2);
                MainBuildingOfLevel(1);
                bush = Make<ResourceMapEntity>("berrybush", 2);
            });
            var worker = Object.FindObjectOfType<WorkerEntity>();
            var spells = Service<SpellService>();
            Assert.Equal(2f, worker.GetRunSpeed());
            Assert.Equal(1f, worker.GetInteractionSpeed());

            spells.StartSpell(eSpellType.RUN_FAST);
            spells.StartSpell(eSpellType.WORK_FAST);
            spells.StartSpell(eSpellType.BAG_BONUS);
            Assert.Equal(3f, worker.GetRunSpeed());
            Assert.Equal(2f, worker.GetInteractionSpeed());

            Assert.True(Service<TaskService>().TryPushTask(bush));
            // RunUntil stops at the first food above zero, and with BAG_BONUS on, that first
            // delivery already makes the stock 3.
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.FOOD) > 0, 10));
            Assert.Equal(3, Stock(Resource.eType.FOOD));

            spells.StopSpell(eSpellType.RUN_FAST);
            Assert.Equal(2f, worker.GetRunSpeed());
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// A three-state repairable moves one state per repair and reads its level config after
        /// each step.
        /// </summary>
        [Fact]
        public void RepairGoesThroughStatesWithLevelConfigAndFinishesAtLast()
        {
            ResourceRepairable well = null;
            World(() =>
            {
                Road(0, 2);
                MainBuildingOfLevel(1);
                well = Make<ResourceRepairable>("well", 2, 3);
            });
            var finished = Events<GoalEventCmd>();
            // One material and one gold are given up front; the gold stock is 0 after the second
            // repair, so that step spent it.
            Give(Resource.eType.MATERIALS, 1);
            Give(Resource.eType.GOLD, 1);
            Assert.Equal(new[] { true, false, false }, States(well));

            Work(well);
            // After the first repair the well is at level 1 with its middle state shown. Its
            // level-1 config needs only gold and three interactions, and no goal event has been
            // published yet.
            Assert.Equal(1, well.level);
            Assert.Equal(new[] { false, true, false }, States(well));
            Assert.Equal(Resource.eType.GOLD, well.GetRequire().Single().Type);
            Assert.Equal(3f, well.GetInteractCount());
            Assert.Empty(finished);

            Work(well);
            // The second repair shows the last state, publishes exactly one GoalEventCmd and
            // leaves no more work on the well.
            Assert.Equal(new[] { false, false, true }, States(well));
            Assert.Single(finished);
            Assert.False(well.IsWorkAvailable());
            Assert.Equal(0, Stock(Resource.eType.GOLD));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// The fire cannot be worked before the tagged well is repaired, and the iron house gives
        /// its hover hint only once it is built.
        /// </summary>
        [Fact]
        public void FireWaitsForTheWellAndIronHouseHintsOnceBuilt()
        {
            ResourceRepairable well = null;
            FireEntity fire = null;
            IronHouse house = null;
            World(() =>
            {
                Road(0, 2, 4, 6);
                MainBuildingOfLevel(1);
                well = Make<ResourceRepairable>("well", 2, 2);
                // The "Well" tag is set after Make; the fire's behaviour below changes once this
                // tagged well is repaired.
                well.gameObject.tag = "Well";
                fire = Make<FireEntity>("fire", 4, 2);
                house = Make<IronHouse>("ironhouse", 6, 2);
            });
            var hints = Events<ShowHintCmd>();
            var tasks = Service<TaskService>();
            Give(Resource.eType.MATERIALS, 3);

            // While the well is broken, a click queues no task and publishes one hint instead.
            fire.OnInputDown();
            Assert.Null(tasks.GetTaskForTarget(fire));
            Assert.Single(hints);

            Work(well);
            fire.OnInputDown();
            Assert.NotNull(tasks.GetTaskForTarget(fire));
            // After the repair the click queues a task, and when that task ends the fire is in its
            // second state.
            Assert.True(EngineHost.RunUntil(() => tasks.GetTaskForTarget(fire) == null, 30));
            Assert.Equal(new[] { false, true }, States(fire));

            // Hovering the unbuilt iron house adds no hint; after Work(house) the same hover adds
            // the second one.
            house.OnInputEnter();
            Assert.Single(hints);
            Work(house);
            house.OnInputEnter();
            Assert.Equal(2, hints.Count);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// One round trip: entering moves all workers into the lower camp, and the exit brings
        /// exactly the original workers back. The entrance ends in its third state with no more
        /// work.
        /// </summary>
        [Fact]
        public void DungeonTripTakesAllWorkersDownAndBack()
        {
            DungeonEnter enter = null;
            DungeonExit exit = null;
            SimpleExit wayOut = null;
            UniversalBuilding camp = null;
            ResourceMapEntity bush = null;
            World(() =>
            {
                Road(0, 2, 4);
                var prefab = ExampleLevel.WorkerPrefab();
                // A level-2 main building that shares its worker prefab with the camp.
                MainBuildingOfLevel(2, prefab);
                wayOut = Make<SimpleExit>("way-out", 2, 2);
                enter = Make<DungeonEnter>("enter", 4, 3);
                // The nested calls make points on y -20 at x 0, 2 and 4, innermost first, with
                // each outer call receiving the inner call's result; the road above is at y 0.
                Point(4, -20, Point(2, -20, Point(0, -20)));
                // The camp stands at (0, -20) with one state and no slots.
                camp = Make<UniversalBuilding>("camp", 0, 1, 0, -20);
                camp.workerPrefab = prefab;
                bush = Make<ResourceMapEntity>("berrybush", 2, 0, 0, -20);
                exit = Make<DungeonExit>("exit", 4, 2, 0, -20);
            });
            var location = Service<LocationService>();
            var workers = Service<WorkerManager>();
            var camera = Camera.main.transform;
            var originals = workers.GetAllWorkers();

            enter.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => location.GetLocation() == LocationService.ELocation.AdditionalLocation, 10));
            // At the moment of arrival the screen is fully faded (alpha 1) and the camera has
            // moved to y -20.
            Assert.Equal(1f, fade.alpha);
            Assert.Equal(-20f, camera.position.y);
            // Within 2 s the manager holds four workers, two of them living in the camp.
            Assert.True(EngineHost.RunUntil(() => workers.GetAllWorkers().Count == 4, 2));
            Assert.Equal(2, camp.GetWorkers().Count);

            // Working the bush below brings the food stock to 2 within 5 s.
            Work(bush);
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.FOOD) == 2, 5));

            exit.OnInputDown();
            // On return the camera is back at y 0, the camp has no workers, and the manager's list
            // equals originals element by element.
            Assert.True(EngineHost.RunUntil(() => location.GetLocation() == LocationService.ELocation.ReturnMainLocation, 10));
            Assert.Equal(0f, camera.position.y);
            Assert.Empty(camp.GetWorkers());
            Assert.Equal(originals, workers.GetAllWorkers());
            // The originals must then all be free and the entrance must show its third state,
            // while the way-out shows its second.
            Assert.True(EngineHost.RunUntil(() => originals.All(w => w.IsFree()) && States(enter)[2], 10));
            Assert.Equal(new[] { false, true }, States(wayOut));
            // Two more seconds bring the fade alpha back to 0.
            EngineHost.RunSeconds(2);
            Assert.Equal(0f, fade.alpha);
            Assert.False(enter.IsWorkAvailable());
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// In scene "level_1" the exit stays in its first state after the arrival below and opens
        /// only after the stones with guid "stones-1" are worked.
        /// </summary>
        [Fact]
        public void DungeonExitStaysClosedUntilItsLastGoalObjectIsDone()
        {
            DungeonEnter enter = null;
            DungeonExit exit = null;
            ResourceMapEntity stones = null;
            World(() =>
            {
                Road(0, 2);
                MainBuildingOfLevel(1);
                enter = Make<DungeonEnter>("enter", 2, 3);
                Point(4, -20, Point(2, -20, Point(0, -20)));
                Make<UniversalBuilding>("camp", 0, 1, 0, -20).workerPrefab = ExampleLevel.WorkerPrefab();
                Make<ResourceRepairable>("well", 2, 1, 0, -20);
                stones = Make<ResourceMapEntity>("stones", 2, 0, 0, -20);
                // The exit opens right after these stones, identified by this guid, are worked.
                stones.guid = "stones-1";
                exit = Make<DungeonExit>("exit", 4, 2, 0, -20);
            }, "level_1");
            var location = Service<LocationService>();
            Assert.Equal(new[] { true, false }, States(exit));

            enter.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => location.GetLocation() == LocationService.ELocation.AdditionalLocation, 10));
            // Arriving below is not enough: the exit is still in its first state.
            Assert.Equal(new[] { true, false }, States(exit));
            Give(Resource.eType.FOOD, 1);
            Work(stones);
            Assert.Equal(new[] { false, true }, States(exit));

            exit.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => location.GetLocation() == LocationService.ELocation.ReturnMainLocation, 10));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// A main building at level 0 and a level-1 house; clicking the house upgrades it to level
        /// 2 within 20 s.
        /// </summary>
        [Fact]
        public void HouseUpgradedByItsOwnWorkerCountsItOnce()
        {
            LivingBuilding house = null;
            World(() =>
            {
                Road(0, 2);
                MainBuildingOfLevel(0);
                house = Make<LivingBuilding>("house", 2, 3, 3);
                house.level = 1;
                house.workerPrefab = ExampleLevel.WorkerPrefab();
            });
            var slots = house.GetComponentsInChildren<UIClipSlot>(true);

            house.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => house.level == 2, 20));
            // Waits until every worker in the scene is free and hidden. The house then shows two
            // of its three slots, not three, so the worker who did the upgrade is counted once.
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<WorkerEntity>().All(w => w.IsFree() && !w.GetComponent<SpriteRenderer>().enabled), 20));
            Assert.Equal(new[] { true, true, false }, slots.Select(s => s.gameObject.activeSelf));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// In "level_1", a camp with an exit fills from a CopyWorkerCmd and opens once its stones
        /// goal is done. When clicked, it takes the player back and leaves no workers behind.
        /// </summary>
        [Fact]
        public void CampWithExitOpensWhenItsGoalsAreDoneAndSendsCopiesBack()
        {
            UniversalBuildingWithExit camp = null;
            ResourceMapEntity stones = null;
            GameObject prefab = null;
            World(() =>
            {
                Road(0);
                prefab = ExampleLevel.WorkerPrefab();
                MainBuildingOfLevel(0, prefab);
                Point(2, -20, Point(0, -20));
                camp = Make<UniversalBuildingWithExit>("camp", 0, 2, 0, -20);
                camp.workerPrefab = prefab;
                stones = Make<ResourceMapEntity>("stones", 2, 0, 0, -20);
                stones.guid = "stones-1";
            }, "level_1");
            var location = Service<LocationService>();
            // Switches to the lower location directly, without an entrance object.
            location.GoToAdditionalLocation();
            // Publishing through the camp with the worker prefab makes one managed worker within 2
            // s; the camp offers no work before its goal is done.
            camp.Publish(new CopyWorkerCmd { GameObject = prefab });
            Assert.True(EngineHost.RunUntil(() => Service<WorkerManager>().GetAllWorkers().Count == 1, 2));
            Assert.False(camp.IsWorkAvailable());

            Give(Resource.eType.FOOD, 1);
            Work(stones);
            // Working the guid-tagged stones raises the camp to level 1 and shows its second
            // state.
            Assert.Equal(1, camp.level);
            Assert.Equal(new[] { false, true }, States(camp));

            camp.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => location.GetLocation() == LocationService.ELocation.ReturnMainLocation, 10));
            // After the return, both the camp and the WorkerManager list no workers.
            Assert.Empty(camp.GetWorkers());
            Assert.Empty(Service<WorkerManager>().GetAllWorkers());
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Three bombs: plain counts down on its own, worked gets a task at 8 s, and late stays
        /// stopped until SLOW_BOMBS is unlocked and StartRun is called.
        /// </summary>
        [Fact]
        public void BombCountsDownPausesWhileWorkedAndIsSlowerWithSlowBombs()
        {
            BombEntity plain = null, worked = null, late = null;
            World(() =>
            {
                Road(0, 2, 4);
                MainBuildingOfLevel(1);
                plain = Make<BombEntity>("bomb", 2, 2);
                worked = Make<BombEntity>("bomb", 4, 2);
                late = Make<BombEntity>("bomb", 6, 2);
                // Set during build, so this bomb waits for the StartRun call below.
                late.isRunning = false;
            });
            EngineHost.RunSeconds(8);
            Assert.True(Service<TaskService>().TryPushTask(worked));
            EngineHost.RunSeconds(2.5f);
            // By 10.5 s the plain bomb shows its second state, while the worked one is still at
            // level 0; the worked bomb is later deactivated without its level changing.
            Assert.Equal(new[] { false, true }, States(plain));
            Assert.Equal(0, worked.level);
            Assert.True(EngineHost.RunUntil(() => !worked.gameObject.activeSelf, 10));
            Assert.Equal(0, worked.level);

            Service<EquipmentService>().UnlockEquipment(EquipmentService.eEquipmentType.SLOW_BOMBS, true);
            late.StartRun();
            // With SLOW_BOMBS unlocked, the late bomb is still at level 0 after 19 s and at level
            // 1 by 20.5 s.
            EngineHost.RunSeconds(19);
            Assert.Equal(0, late.level);
            EngineHost.RunSeconds(1.5f);
            Assert.Equal(1, late.level);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Catcher button cycle: while the catcher is empty and there is no food, the button shows
        /// picture 0 and is disabled. One food enables it, a click spends that food on a task, and
        /// a second click on the full catcher brings the stock back to 1.
        /// </summary>
        [Fact]
        public void CatcherTogglesEmptyAndFullThroughItsButton()
        {
            CatcherEntity catcher = null;
            var pictures = new[] { new Sprite(), new Sprite() };
            World(() =>
            {
                var template = new GameObject("interact-button");
                // The template stays inactive; FindObjectOfType skips inactive objects, so the
                // button found below is not the template itself.
                template.SetActive(false);
                template.AddComponent<Image>();
                template.AddComponent<Button>();
                // The service is added to the kernel during build, with the template as its
                // original.
                TestWorld.kernel.AddComponent<InteractButtonService>().original = template.AddComponent<UIInteractButton>();
                Road(0, 2);
                MainBuildingOfLevel(1);
                catcher = Make<CatcherEntity>("catcher", 2, 2);
                // uiStates holds one sprite per catcher state: index 0 is shown while the catcher
                // is empty and index 1 while it is full.
                catcher.uiStates = pictures;
            });
            var button = Object.FindObjectOfType<UIInteractButton>();
            var tasks = Service<TaskService>();
            Assert.Same(pictures[0], button.GetComponent<Image>().sprite);
            Assert.False(button.GetComponent<Button>().interactable);
            Give(Resource.eType.FOOD, 1);
            Assert.True(button.GetComponent<Button>().interactable);

            button.GetComponent<Button>().onClick.Invoke();
            // The button is hidden while the task runs. It comes back with the second picture once
            // the catcher is FULL and in its second state.
            Assert.False(button.gameObject.activeSelf);
            Assert.True(EngineHost.RunUntil(() => tasks.GetTaskForTarget(catcher) == null, 10));
            Assert.Equal(CatcherEntity.eState.FULL, catcher.currentState);
            Assert.Equal(new[] { false, true }, States(catcher));
            Assert.True(button.gameObject.activeSelf);
            Assert.Same(pictures[1], button.GetComponent<Image>().sprite);

            button.GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Stock(Resource.eType.FOOD) == 1, 15));
            Assert.Equal(CatcherEntity.eState.EMPTY, catcher.currentState);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// The first pickup unlocks and equips the thermometer, reports it as new and pays 1000
        /// points; the second pickup of the same type reports it as not new.
        /// </summary>
        [Fact]
        public void PickingUpEquipmentUnlocksAndUsesIt()
        {
            EquipmentEntity first = null, second = null;
            World(() =>
            {
                Effect<FXEntity>("fx-resources-gold");
                Road(0, 2, 4);
                MainBuildingOfLevel(1);
                first = Make<EquipmentEntity>("thermometer", 2);
                second = Make<EquipmentEntity>("thermometer", 4);
                first.equipmentType = second.equipmentType = EquipmentService.eEquipmentType.THERMOMETER;
            });
            // Removing the stored entry after load means the first pickup finds the thermometer
            // not yet owned in the profile.
            UserProfileManager.GetInstance().GetCurrentProfile().storage.Remove("equipment_THERMOMETER");
            var changes = Events<ChangeEquipmentEvent>();
            var points = 0f;
            // points adds up the amount of each PushPointsEvent published from here on.
            uFrameKernel.EventAggregator.GetEvent<PushPointsEvent>().Subscribe(x => points += x.points);
            var equipment = Service<EquipmentService>();

            Work(first);
            Assert.True(equipment.IsEquipmentUnlocked(EquipmentService.eEquipmentType.THERMOMETER));
            Assert.Equal(EquipmentService.eEquipmentType.THERMOMETER, equipment.GetCurrentEquipment());
            Assert.True(changes.Single().isNew);
            Assert.Equal(1000f, points);
            // The picked-up object is deactivated within 1 s.
            Assert.True(EngineHost.RunUntil(() => !first.gameObject.activeSelf, 1));

            Work(second);
            Assert.False(changes.Last().isNew);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Foundations pick a gold prefab by count. For 2 the plain foundation gives gold_middle,
        /// while the iron one gives gold for 2, gold_very_big for 3 and gold_middle for 4.
        /// </summary>
        [Fact]
        public void FoundationsSpawnResourcePrefabSizedByCount()
        {
            Foundation plain = null;
            IronFoundation iron = null;
            World(() =>
            {
                Effect<FXEntity>("fx-barrier-small-fin");
                foreach (var name in new[] { "gold", "gold_middle", "gold_very_big" })
                {
                    var prefab = EngineHost.MakePrefab(new GameObject(name));
                    prefab.AddComponent<SpriteRenderer>();
                    // Every template is a ResourceMapEntity with id "goldpile", registered under
                    // "SimpleResources/" plus its name.
                    prefab.AddComponent<ResourceMapEntity>().id = "goldpile";
                    EngineHost.AddResource("SimpleResources/" + name, prefab);
                }
                Road(0);
                MainBuildingOfLevel(0);
                plain = Make<Foundation>("foundation", 3);
                iron = Make<IronFoundation>("ironfoundation", 5);
                // Both foundations get an empty states array, matching the zero state children
                // Make gave them.
                plain.states = iron.states = new Transform[0];
            });

            var spawned = plain.Spawn(Resource.eType.GOLD, 2);
            Assert.Equal("gold_middle(Clone)", spawned.name);
            // The clone's name keeps Unity's "(Clone)" suffix, and the clone appears at the
            // foundation's own position.
            Assert.Equal(plain.transform.position, spawned.transform.position);
            Assert.Equal("gold(Clone)", iron.Spawn(Resource.eType.GOLD, 2).name);
            Assert.Equal("gold_middle(Clone)", iron.Spawn(Resource.eType.GOLD, 4).name);
            Assert.Equal("gold_very_big(Clone)", iron.Spawn(Resource.eType.GOLD, 3).name);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// A PlayMaker FSM built in code removes roofs one after another and then switches the
        /// light.
        /// </summary>
        [Fact]
        public void RoofsAreRemovedAndTheLightBlinks()
        {
            GameObject roof = null, plain = null, shed = null;
            World(() =>
            {
                Effect<FXLightblink>("fx-lightblink");
                Road(0);
                MainBuildingOfLevel(0);
                new GameObject("support").AddComponent<LightBlinkSupport>();
                roof = new GameObject("roof");
                roof.AddComponent<SpriteRenderer>();
                roof.AddComponent<RoofEntity>();
                plain = new GameObject("plain");
                shed = new GameObject("shed");
                shed.AddComponent<SpriteRenderer>();
                // The chain runs as follows: event GO leaves idle for roof, and each FINISHED
                // moves on through plain and shed to light. The timed state has limits of 1 s and
                // 2 s.
                var fsm = new GameObject("rules").AddComponent<PlayMakerFSM>().Fsm;
                fsm.AddState("idle").AddTransition("GO", "roof");
                fsm.AddState("roof", new FSM_RemoveRoof { go = roof }).AddTransition(Fsm.FinishedEvent, "plain");
                fsm.AddState("plain", new FSM_RemoveRoof { go = plain }).AddTransition(Fsm.FinishedEvent, "shed");
                fsm.AddState("shed", new FSM_RemoveRoofByTime { fsmGameObject = shed, maxWaitTimeout = 1f, maxTimeout = 2f }).AddTransition(Fsm.FinishedEvent, "light");
                fsm.AddState("light", new FSM_SwitchElectricity());
            });
            var light = Camera.main.GetComponent<LightBlinkEffect>();
            Assert.Equal(0f, light.intensity);

            GameObject.Find("rules").GetComponent<PlayMakerFSM>().SendEvent("GO");
            // After six frames the plain object, which has no sprite, is already inactive. The
            // roof is mid-fade, the shed is still opaque and the light is on.
            EngineHost.Step(6);
            Assert.False(plain.activeSelf);
            Assert.InRange(roof.GetComponent<SpriteRenderer>().color.a, 0.01f, 0.99f);
            Assert.Equal(1f, shed.GetComponent<SpriteRenderer>().color.a);
            Assert.True(light.intensity > 0f);
            // By 1.5 s the roof is gone and the light is back to 0; 1.6 s later the shed is gone
            // too.
            EngineHost.RunSeconds(1.5f);
            Assert.False(roof.activeSelf);
            Assert.Equal(0f, light.intensity);
            EngineHost.RunSeconds(1.6f);
            Assert.False(shed.activeSelf);

            // Playing the blink effect through FXService turns the light on again after one frame.
            TestWorld.kernel.GetComponent<FXService>().Play("fx-lightblink", Vector3.zero);
            EngineHost.Step();
            Assert.True(light.intensity > 0f);
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Ice locks a tree until a big fire. While locked, a click on the tree queues no task;
        /// once BigFireStartEvent is published the ice is off and the click queues one.
        /// </summary>
        [Fact]
        public void IceMeltsOnABigFire()
        {
            ResourceMapEntity tree = null;
            IceItem ice = null;
            World(() =>
            {
                Effect<FXEntity>("fx-ice_block");
                Road(0, 2);
                MainBuildingOfLevel(1);
                tree = Make<ResourceMapEntity>("tree", 2);
                // Prepared sets lockTarget before the ice wakes.
                ice = Prepared<IceItem>("ice", x => x.lockTarget = tree);
            });
            tree.OnInputDown();
            Assert.Null(Service<TaskService>().GetTaskForTarget(tree));

            ice.Publish(new BigFireStartEvent());
            // Publishing through the ice deactivates it at once, without stepping time.
            Assert.False(ice.gameObject.activeSelf);
            tree.OnInputDown();
            Assert.NotNull(Service<TaskService>().GetTaskForTarget(tree));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Gold fish cycle: the fish is closed at the start, opens within 20.1 s and closes again
        /// 3.1 s later. After it reopens, a click while it is open closes it and pays 50 points
        /// within 2 s.
        /// </summary>
        [Fact]
        public void GoldFishShowsHidesAndPaysWhenCaught()
        {
            GoldFishEntity fish = null;
            World(() =>
            {
                Effect<FXEntity>("fx-gold-fish");
                Effect<FXEntity>("fx-gold-fish-ui");
                var bar = new GameObject("UICanvas");
                bar.transform.SetParent(TestWorld.kernel.transform);
                // Each new child is parented to the previous one and becomes bar. The Image
                // therefore ends up on fill-bar, at UICanvas/ui-spell-panel/spell-bar/fill-bar
                // under the kernel.
                foreach (var name in new[] { "ui-spell-panel", "spell-bar", "fill-bar" })
                {
                    var child = new GameObject(name);
                    child.AddComponent<RectTransform>();
                    child.transform.SetParent(bar.transform);
                    bar = child;
                }
                bar.AddComponent<Image>();
                Road(0);
                MainBuildingOfLevel(0);
                fish = Prepared<GoldFishEntity>("goldfish", x =>
                {
                    // open, close and trail are set before Awake, through Prepared.
                    x.openState = new GameObject("open");
                    x.closeState = new GameObject("close");
                    x.trail = new GameObject("trail").AddComponent<FXEntity>();
                });
            });
            var points = 0f;
            uFrameKernel.EventAggregator.GetEvent<PushPointsEvent>().Subscribe(x => points += x.points);
            Assert.True(fish.closeState.activeSelf);

            // This click comes while the fish is closed; the test only requires that the fish
            // still opens on its own afterwards.
            fish.OnInputDown();
            Assert.True(EngineHost.RunUntil(() => fish.openState.activeSelf, 20.1f));
            EngineHost.RunSeconds(3.1f);
            Assert.True(fish.closeState.activeSelf);
            Assert.True(EngineHost.RunUntil(() => fish.openState.activeSelf, 20.1f));
            // A click while the fish is open closes it at once.
            fish.OnInputDown();
            Assert.True(fish.closeState.activeSelf);
            Assert.True(EngineHost.RunUntil(() => points > 0f, 2));
            Assert.Equal(50f, points);
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
