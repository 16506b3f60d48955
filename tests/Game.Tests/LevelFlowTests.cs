/*
 * Level-flow tests each build a small scene inside the setup callback of TestWorld.Load: roads, a
 * home building, map entities, scripted characters and PlayMaker FSMs. Each test then drives the
 * engine with EngineHost.Step, RunSeconds or RunUntil and checks services, published events and
 * object state. The static helpers build positioned GameObjects, read the goal panel and publish
 * goal events, and every test reuses them. Event lists from Events<T>() record only what is
 * published after they are taken, so some are taken inside the Load callback to catch events
 * raised while the level starts. Every test ends by asserting that EngineHost.exceptions stayed
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Cutscenes;
using GartaLin.Services;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    public class LevelFlowTests
    {
        /// <summary>
        /// Every other helper places its object through this, always at z 0, so the x given here is
        /// the value that X later reads back.
        /// </summary>
        static GameObject Spot(string name, float x, float y = 0)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>
        /// SpriteRenderer and Animator go on first so T finds them when it wakes. Because the
        /// object is active, T wakes inside AddComponent, before guid is assigned. A guid left null
        /// stays null, as the stones blockers of the cleaner test use.
        /// </summary>
        static T Make<T>(string name, float x, string guid = null, float y = 0) where T : Component
        {
            var go = Spot(name, x, y);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            var t = go.AddComponent<T>();
            if (t is Entity entity)
            {
                entity.guid = guid;
            }
            return t;
        }

        /// <summary>
        /// A main building at x whose level spawns that many workers.
        /// </summary>
        static MainBuilding Home(float x, int workers)
        {
            // Home(0, 1), for example, makes three children, state0 to state2. They are created
            // before MainBuilding is added, so they are already in place when it wakes; level and
            // workerPrefab are assigned only after that.
            var main = Spot("main", x);
            for (int i = 0; i < workers + 2; i++)
            {
                new GameObject("state" + i).transform.SetParent(main.transform);
            }
            var building = main.AddComponent<MainBuilding>();
            building.level = workers;
            building.workerPrefab = ExampleLevel.WorkerPrefab();
            return building;
        }

        /// <summary>
        /// Children are added in the order broken, half, fixed, giving them indexes 0 to 2. The
        /// state-changing FSM actions target these indexes, and the bridge levels asserted later
        /// match them.
        /// </summary>
        static ResourceRepairable Bridge(float x)
        {
            var bridge = Make<ResourceRepairable>("bridge", x);
            foreach (var state in new[] { "broken", "half", "fixed" })
            {
                new GameObject(state).transform.SetParent(bridge.transform);
            }
            return bridge;
        }

        /// <summary>
        /// A scripted character of that class (some are internal) at (x, y), its fields set from
        /// the properties of fields before it wakes.
        /// </summary>
        static Component Character(string type, float x, object fields, float y = 0)
        {
            // The object starts inactive so that the added component does not wake inside
            // AddComponent. It wakes only at SetActive(true), after every field has been copied.
            var go = Spot(type, x, y);
            go.SetActive(false);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            // The type is looked up by name in the assembly that defines Entity, under
            // GartaLin.Classes, which also reaches internal classes.
            var c = go.AddComponent(typeof(Entity).Assembly.GetType("GartaLin.Classes." + type));
            // Each property of the anonymous object is copied to the field of the same name.
            // GetField with only a name finds public instance fields, and each value must be
            // assignable to the field's type. For that reason the Egyptian gets a List<GameObject>
            // while the others get arrays. An object with no properties, as for CharacterIndian,
            // sets nothing.
            foreach (var p in fields.GetType().GetProperties())
            {
                c.GetType().GetField(p.Name).SetValue(c, p.GetValue(fields));
            }
            go.SetActive(true);
            return c;
        }

        static float X(Component c)
        {
            return c.transform.position.x;
        }

        /// <summary>
        /// Texts come back in the order of currentUIGoals, one per entry, each from the first Text
        /// under that entry.
        /// </summary>
        static string[] Entries()
        {
            return Service<GoalService>().currentUIGoals.Select(x => x.GetComponentInChildren<Text>().text).ToArray();
        }

        /// <summary>
        /// Publishes the guid as the only data element, which is how the id goals below count
        /// finished targets.
        /// </summary>
        static void Finished(string guid)
        {
            Publish(new GoalEventCmd { ev = "TASK_FINISHED", data = new object[] { guid } });
        }

        static void LoadLevel2()
        {
            // The second argument names the level whose goals are loaded; the later tests omit it
            // and end up with level_1 goals.
            TestWorld.Load(() =>
            {
                Road(0, 2);
                Home(0, 0);
            }, "level_2");
            // Two steps let startup build the goal entries before a test reads them.
            EngineHost.Step(2);
        }

        [Fact]
        public void GoalsShowCompleteRevealAndWinTheLevel()
        {
            LoadLevel2();
            // The list is taken after loading, so it counts only wins caused by this test.
            var wins = Events<LevelGameWin>();
            Assert.Equal(2, Service<LevelSettingsService>().currentLevel);
            Assert.Equal(new[] { "Collect food: 0/2", "Give the signal" }, Entries());
            Assert.False(GameObject.Find("goals-panel").transform.GetChild(0).gameObject.activeSelf);

            // A resource goal fills from the stock; met, its entry goes and its hidden follow-up shows.
            Give(Resource.eType.FOOD, 1);
            Assert.Equal(new[] { "Collect food: 1/2", "Give the signal" }, Entries());
            Give(Resource.eType.FOOD, 1);
            // The follow-up entry appears some frames after the goal is met, so this waits for it
            // instead of asserting at once.
            Assert.True(EngineHost.RunUntil(() => Entries().SequenceEqual(new[] { "Give the signal", "Collect gold: 0/3" }), 10));

            // An event goal completes from its (case-blind) event and keeps its entry, marked done.
            Publish(new GoalEventCmd { ev = "SIGNAL", data = new object[0] });
            // The event was published upper-case as SIGNAL. The entry stays first in the list and
            // is now coloured green.
            Assert.Equal(Color.green, Service<GoalService>().currentUIGoals[0].GetComponentInChildren<Text>().color);
            // Three gold meets the newly shown "Collect gold: 0/3", which reveals "Clear the way".
            Give(Resource.eType.GOLD, 3);
            Assert.True(EngineHost.RunUntil(() => Entries().Contains("Clear the way"), 10));

            // Each listed guid counts once, however often it finishes; the last goal wins the level.
            Finished("tree-1");
            Finished("tree-1");
            // The second tree-1 adds nothing, so no win has been published yet.
            Assert.Empty(wins);
            Finished("bush-1");
            Assert.Single(wins);
            // After the win no id goal is left to track.
            Assert.Empty(Service<GoalService>().GetIdGoals());
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void HiddenGoalMetBeforeItShowsStillRevealsItsFollowUp()
        {
            LoadLevel2();
            // Gold is given while "Collect gold" is still hidden. Its follow-up shows anyway, and
            // the hidden goal itself never gets an entry, as the next assert shows.
            Give(Resource.eType.GOLD, 3);
            Assert.True(EngineHost.RunUntil(() => Entries().Contains("Clear the way"), 10));
            Assert.Equal(new[] { "Collect food: 0/2", "Give the signal", "Clear the way" }, Entries());
        }

        [Fact]
        public void FirstGoalTargetsGetAttentionUntilWorkedAndFinishedGuidsCompleteIt()
        {
            ResourceMapEntity stones = null;
            // With no level name, the goals that remain afterwards are named level_1_*.
            TestWorld.Load(() =>
            {
                Road(0, 2, 4);
                Home(0, 1);
                stones = Make<ResourceMapEntity>("stones", 4, "stones-1");
            });
            var attention = Service<AttentionService>();
            // Right after loading, the stones are the only attention target.
            Assert.Equal(new[] { stones }, attention.targets);

            Give(Resource.eType.FOOD, 1);
            // Food is put into stock before the push, and the push must succeed. Once the stones
            // have their task, they leave the attention targets at once.
            Assert.True(Service<TaskService>().TryPushTask(stones));
            Assert.Empty(attention.targets);

            // The single worker from Home(0, 1) walks the road to x 4 and works the stones until
            // they deactivate. That finishes the goal tied to stones-1 and leaves only
            // level_1_goal_1.
            Assert.True(EngineHost.RunUntil(() => !stones.gameObject.activeSelf, 20));
            Assert.Equal(new[] { "level_1_goal_1" }, Service<GoalService>().GetIdGoals());
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// The methods are private and only record their own names, so they can only be reached by
        /// name, as Unity's SendMessage does. The trolley case checks which of them ran.
        /// </summary>
        class Trolley : MonoBehaviour
        {
            public List<string> calls = new List<string>();
            void SetAlicia() { calls.Add("SetAlicia"); }
            void SetWorker() { calls.Add("SetWorker"); }
            void StartRun() { calls.Add("StartRun"); }
        }

        static bool Dancing(WorkerEntity worker)
        {
            // A worker counts as dancing while its Animator float "dancing" is above zero.
            return worker.GetComponent<Animator>().GetFloat("dancing") > 0;
        }

        [Theory]
        [InlineData("none")]
        [InlineData("delay")]
        [InlineData("trolley")]
        public void WinWalksWorkersOutOrRunsTheCutscene(string cutscene)
        {
            Trolley trolley = null;
            TestWorld.Load(() =>
            {
                Road(0, 2, 4, 6);
                Home(0, 1);
                // The hero plus the one worker spawned by Home(0, 1) gives the two workers
                // asserted below.
                Make<WorkerEntity>("hero", 2).workerType = WorkerEntity.eWorkerType.MAINHERO;
                // The exit marker stands at x 6; in the plain case the workers must end past x
                // 5.9.
                Make<MapEntity>("exit", 6, "exitmarker");
                trolley = Spot("vagon", 10).AddComponent<Trolley>();
                if (cutscene == "delay")
                {
                    // With a one-second delay, the finish event must not come within 3 steps plus
                    // 0.8 s of the win.
                    new GameObject("cutscene").AddComponent<CutsceneDelay>().delay = 1;
                }
                if (cutscene == "trolley")
                {
                    new GameObject("cutscene").AddComponent<Cutscene25>().vagon = trolley.gameObject;
                }
            });
            // Three seconds let the home spawn its worker before the workers are counted.
            EngineHost.RunSeconds(3);
            var workers = Object.FindObjectsOfType<WorkerEntity>();
            Assert.Equal(2, workers.Length);
            var finish = Events<HeroAnimationWinFinish>();

            Publish(new LevelGameWin());
            EngineHost.Step(3);
            // Right after the win, all workers dance only when no cutscene object exists.
            Assert.Equal(cutscene == "none", workers.All(Dancing));
            if (cutscene == "delay")
            {
                EngineHost.RunSeconds(0.8f);
                Assert.Empty(finish);
            }
            Assert.True(EngineHost.RunUntil(() => finish.Count == 1, 15));
            if (cutscene == "none")
            {
                // Without a cutscene, every worker enters level-win mode, walks to the exit at x 6
                // and stops dancing.
                Assert.True(EngineHost.RunUntil(() => workers.All(w => w.isLevelWinMode && X(w) > 5.9f), 10));
                Assert.DoesNotContain(workers, Dancing);
            }
            if (cutscene == "trolley")
            {
                // Distinct plus alphabetical order compares only which methods ran, however often
                // each ran. The next assert separately requires StartRun to come last.
                Assert.Equal(new[] { "SetAlicia", "SetWorker", "StartRun" }, trolley.calls.Distinct().OrderBy(x => x));
                Assert.Equal("StartRun", trolley.calls.Last());
                // After the trolley scene the workers are hidden and the input service has no
                // current frame.
                Assert.All(workers, w => Assert.False(w.GetComponent<SpriteRenderer>().enabled));
                Assert.Null(Service<InputService>().GetCurrentFrame());
            }
            Assert.Empty(EngineHost.exceptions);
        }

        [Theory]
        [InlineData("01")]
        [InlineData("02")]
        [InlineData("03")]
        public void ClickableCutscenesGatherWorkersAndFinishTheirGoal(string scene)
        {
            ResourceMapEntity cutscene = null;
            GameObject[] cups = null;
            TestWorld.Load(() =>
            {
                AddEffects(ExampleLevel.Fx("fx-flash-big"));
                Road(0, 2, 4, 6);
                // Home(0, 2) adds two workers, so the scene holds the hero and two workers.
                Home(0, 2);
                Make<WorkerEntity>("hero", 2).workerType = WorkerEntity.eWorkerType.MAINHERO;
                if (scene == "03")
                {
                    var cutscene03 = Make<Cutscene03>("stones", 6, "stones-1");
                    // Left and left-throw stand at x 4, the rest at x 6. The throw cups and the
                    // gold, at indexes 1, 3 and 4, start inactive.
                    cups = new[] { "left", "left-throw", "right", "right-throw", "gold" }
                        .Select(x => Make<ResourceMapEntity>(x, x.StartsWith("left") ? 4 : 6).gameObject).ToArray();
                    foreach (var i in new[] { 1, 3, 4 })
                    {
                        cups[i].SetActive(false);
                    }
                    cutscene03.leftCup = cups[0];
                    cutscene03.leftCupThrow = cups[1];
                    cutscene03.rightCup = cups[2];
                    cutscene03.rightCupThrow = cups[3];
                    cutscene03.gold = cups[4];
                    cutscene = cutscene03;
                }
                else
                {
                    var go = Spot("cutscene", 6);
                    var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
                    // The FSM leaves idle only on ON_RESOURCE_TASK_FINISHED. Its final state shows
                    // whether a cutscene sends that event: Cutscene02 does and Cutscene01 does
                    // not.
                    fsm.AddState("idle").AddTransition("ON_RESOURCE_TASK_FINISHED", "done");
                    fsm.AddState("done");
                    cutscene = scene == "01" ? go.AddComponent<Cutscene01>() : go.AddComponent<Cutscene02>();
                    // Assigned after AddComponent, so the cutscene has already woken with no guid.
                    cutscene.guid = "stones-1";
                }
            });
            EngineHost.RunSeconds(3);
            var hero = Object.FindObjectsOfType<WorkerEntity>().Single(x => x.workerType == WorkerEntity.eWorkerType.MAINHERO);
            var input = Service<InputService>();

            if (scene == "03")
            {
                // The click takes the cost (food:1) once and leaves no task for the queue.
                Give(Resource.eType.FOOD, 2);
                cutscene.OnInputDown();
                // Two food minus the cost of one leaves one, and no task is queued for the
                // cutscene.
                Assert.Equal(1, Stock(Resource.eType.FOOD));
                Assert.Null(Service<TaskService>().GetTaskForTarget(cutscene));
            }
            else
            {
                // Scenes 01 and 02 are started by message rather than by a click.
                cutscene.SendMessage("StartScene");
            }
            // One step after the start, input is already disabled; it must be enabled again by the
            // time the level_1_stones goal is gone.
            EngineHost.Step();
            Assert.False(input.enabled);
            Assert.True(EngineHost.RunUntil(() => !Service<GoalService>().GetIdGoals().Contains("level_1_stones"), 20));
            Assert.True(input.enabled);
            if (scene == "03")
            {
                // After scene 03 the plain cups are off, and both throw cups and the gold are on.
                Assert.Equal(new[] { false, true, false, true, true }, cups.Select(x => x.activeSelf));
            }
            else
            {
                Assert.False(hero.GetComponent<SpriteRenderer>().enabled);
                // The hero ends hidden at the cutscene's x 6, compared to one decimal place.
                Assert.Equal(6, X(hero), 1);
                Assert.Equal(scene == "02" ? "done" : "idle", cutscene.GetComponent<PlayMakerFSM>().Fsm.ActiveStateName);
            }
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// One FSM runs every custom action in turn, each state going on when its action finishes;
        /// FSMEntity starts it with the level and moves it on with the return to the main location.
        /// </summary>
        [Fact]
        public void PlayMakerActionsDoTheirPartInARunningFsm()
        {
            CharacterMapEntity actor = null;
            ResourceMapEntity tree = null;
            ResourceRepairable[] bridges = null;
            // The implicit conversion makes a PlayMaker variable holding 5. The idle state and the
            // again state reset it.
            FsmInt counter = 5;
            List<GoalEventCmd> goalEvents = null;
            List<ShowDialogueCmd> dialogues = null;
            List<ShowFloatText> texts = null;
            List<GoalUpdateAttentionCmd> updates = null;
            List<PlayFXCmd> fx = null;
            TestWorld.Load(() =>
            {
                // The lists are taken inside the callback because ON_GAME_STARTED starts the FSM
                // during loading, so its first events are published before Load returns.
                goalEvents = Events<GoalEventCmd>();
                dialogues = Events<ShowDialogueCmd>();
                texts = Events<ShowFloatText>();
                updates = Events<GoalUpdateAttentionCmd>();
                fx = Events<PlayFXCmd>();
                Road(0, 2, 4, 6);
                Home(0, 0);
                tree = Make<ResourceMapEntity>("tree", 4, "tree-1");
                tree.isEnabled = false;
                bridges = new[] { Bridge(-2), Bridge(-4) };
                actor = Make<CharacterMapEntity>("actor", 2, "actor-1");
                actor.gameObject.AddComponent<FSMEntity>();
                var fsm = actor.gameObject.AddComponent<PlayMakerFSM>().Fsm;
                var actions = new FsmStateAction[]
                {
                    new FSM_SendQuestEvent { ev = "signal" },
                    new FSM_ShowDialogue { name = "intro" },
                    new FSM_ShowFlyingText { gameObject = tree.gameObject, text = "goal.signal", deltaPosition = new Vector2(1, -1) },
                    new FSM_UpdateGoals { Delay = 0.5f },
                    new FSM_PlayFXByTime { go = tree.gameObject, time = 0.3f, fxName = "fx-main-building" },
                    new FSM_PlaySound { soundName = "bell", time = 0.1f },
                    new FSM_ShakeScreen { Delay = 0.2f },
                    new FSM_DisableObjectWithNotification(),
                    new FSM_EnableObject { gameObject = tree.gameObject },
                    new Fsm_ChangeStateByTime { go = bridges[0].gameObject, time = 0.3f, idx = 1 },
                    new FSM_ChangeStateWithoutCallback { go = bridges[1].gameObject, idx = 2 },
                    new FSM_MoveCharacter { go = Spot("target", 6) },
                };
                // Idle resets the counter on entry; after loading the counter reads 0 at once,
                // which shows the idle action ran.
                fsm.AddState("idle", new FSM_ResetGlobalVariable { variable = counter }).AddTransition("ON_GAME_STARTED", "0");
                for (int i = 0; i < actions.Length; i++)
                {
                    // The states are named 0 to 11, one per action in array order, and each one's
                    // FINISHED moves to the next. State 11 therefore leads into state 12.
                    fsm.AddState(i.ToString(), actions[i]).AddTransition(Fsm.FinishedEvent, (i + 1).ToString());
                }
                fsm.AddState("12").AddTransition("ON_GO_TO_MAIN_LOCATION", "main").AddTransition("AGAIN", "again");
                // Again resets the counter and then finishes into state 4, so a rerun repeats the
                // FX action and all later actions but skips state 3's 0.5 s goal update.
                fsm.AddState("again", new FSM_ResetGlobalVariable { variable = counter }).AddTransition(Fsm.FinishedEvent, "4");
                fsm.AddState("main");
            });
            Assert.Equal(0, counter.Value);
            var state = actor.GetComponent<PlayMakerFSM>().Fsm;
            // State 6 is the screen shake, which is reached once the sound of state 5 has played,
            // so the bell clip is loaded by then.
            Assert.True(EngineHost.RunUntil(() => state.ActiveStateName == "6", 10));
            var sounds = GameObject.Find("SoundManager").GetComponentsInChildren<AudioSource>(true);
            Assert.Contains(sounds, x => x.clip != null && x.clip.name == "bell");
            // The shake takes 0.2 s, so the FSM must leave state 6 within the limit, and the main
            // camera then carries an iTween.
            Assert.True(EngineHost.RunUntil(() => state.ActiveStateName != "6", 1));
            Assert.NotNull(Camera.main.GetComponent<iTween>());
            Assert.True(EngineHost.RunUntil(() => state.ActiveStateName == "12", 10));

            Assert.Equal("signal", goalEvents[0].ev);
            Assert.Equal("intro", dialogues.Single().name);
            // The tree at (4, 0) plus the delta (1, -1) gives (5, -1, 0), and the key goal.signal
            // resolves to "Give the signal".
            Assert.Equal(new Vector3(5, -1, 0), texts.Single().position);
            Assert.Equal("Give the signal", texts.Single().text);
            Assert.Equal(new[] { true, false }, updates.Select(x => x.isUpdate));
            // The effect is placed at the tree's own position, (4, 0, 0).
            Assert.Equal(new Vector3(4, 0, 0), fx.Single(x => x.owner == tree).position);
            // No target is given to the disable action, so these asserts expect the FSM's own
            // actor to be disabled, with the notification flag set.
            Assert.False(actor.isEnabled);
            Assert.True(actor.eventOnDisabled);
            Assert.True(tree.isEnabled);
            // The bridge states move to idx 1 and idx 2, and these read back as levels 1 and 2.
            Assert.Equal(new[] { 1, 2 }, bridges.Select(x => x.level));
            Assert.Contains(goalEvents, x => x.ev == "TASK_FINISHED");
            // The move action brings the actor to the target spot at x 6, compared to zero decimal
            // places.
            Assert.Equal(6, X(actor), 1);

            // Entered again, the variable is reset and each timed action waits its time once more.
            counter.Value = 5;
            actor.GetComponent<PlayMakerFSM>().SendEvent("AGAIN");
            Assert.Equal(0, counter.Value);
            // Each pair is the state entered after a timed state and the wait it should take:
            // state 4 waits 0.3 s before 5, state 5 waits 0.1 s before 6, state 6 waits 0.2 s and
            // then passes through 7 and 8 without waiting before 9, and state 9 waits 0.3 s before
            // 11. The 0.05 s margin allows for frame steps.
            foreach (var wait in new[] { ("5", 0.3f), ("6", 0.1f), ("9", 0.2f), ("11", 0.3f) })
            {
                var start = Time.time;
                Assert.True(EngineHost.RunUntil(() => state.ActiveStateName == wait.Item1, 1));
                Assert.True(Time.time - start > wait.Item2 - 0.05f, wait.Item1);
            }
            Assert.True(EngineHost.RunUntil(() => state.ActiveStateName == "12", 10));

            Publish(new GoToMainLocationCmd());
            // The state changes during Publish itself, with no step in between.
            Assert.Equal("main", state.ActiveStateName);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void TutorialShowsAtEntityObjectOrBesideSlotZero()
        {
            ResourceMapEntity tree = null;
            GameObject[] views = null;
            TestWorld.Load(() =>
            {
                Road(0, 2, 4);
                Home(0, 1);
                tree = Make<ResourceMapEntity>("tree", 4, "tree-1");
                Spot("slot-0", 4, 2);
                // Only the arrow, views[0], gets a Text child; the hand, views[1], is placed by
                // the slot state.
                views = new[] { Spot("arrow", 0), Spot("hand", 0) };
                new GameObject("text").AddComponent<Text>().transform.SetParent(views[0].transform);
                TestWorld.kernel.AddComponent<NewTutorialService>().views = views;
                var fsm = tree.gameObject.AddComponent<FSMEntity>().gameObject.AddComponent<PlayMakerFSM>().Fsm;
                fsm.AddState("idle").AddTransition("ON_GAME_STARTED", "entity");
                fsm.AddState("entity", new FSM_Tutorial { targetGameObject = tree.gameObject, fsmMessage = "goal.signal" }).AddTransition("NEXT", "object");
                fsm.AddState("object", new FSM_Tutorial { targetGameObject = Spot("rock", 3, 1), fsmMessage = "" }).AddTransition("NEXT", "slot");
                fsm.AddState("slot", new FSM_Tutorial { fsmEnum = NewTutorialService.eTutorialType.HAND, fsmMessage = "" });
            });
            // In the entity state the arrow sits at the tree's hint position and shows the
            // resolved goal.signal text.
            Assert.Equal(tree.GetHintPosition(), views[0].transform.position);
            Assert.Equal("Give the signal", views[0].GetComponentInChildren<Text>().text);

            // Pointing at a map object, it goes once the object has its task.
            Assert.True(Service<TaskService>().TryPushTask(tree));
            EngineHost.Step();
            // After one step the arrow is hidden and the service holds no current tutorial.
            Assert.False(views[0].activeSelf);
            Assert.Null(Service<NewTutorialService>().current);

            tree.GetComponent<PlayMakerFSM>().SendEvent("NEXT");
            // In the object state the arrow goes to the rock's own position, (3, 1, 0).
            Assert.Equal(new Vector3(3, 1, 0), views[0].transform.position);
            tree.GetComponent<PlayMakerFSM>().SendEvent("NEXT");
            Assert.False(views[0].activeSelf);
            // Slot-0 stands at (4, 2). The hand lands 1.5 to its left at (2.5, 2), turned 90
            // degrees, and the arrow is hidden.
            Assert.Equal(new Vector3(2.5f, 2, 0), views[1].transform.position);
            Assert.Equal(90, views[1].transform.eulerAngles.z, 3);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ScriptedCharactersWalkTheirRoutes()
        {
            var characters = new Dictionary<string, Component>();
            GameObject gate = null, patrolGate = null, fire = null, door = null;
            ResourceMapEntity tree = null, bush = null;
            ResourceRepairable bridge = null;
            ProducingBuilding farm = null;
            List<GoalEventCmd> goalEvents = null;
            List<AchievementCounterEvent> achievements = null;
            TestWorld.Load(() =>
            {
                goalEvents = Events<GoalEventCmd>();
                achievements = Events<AchievementCounterEvent>();
                AddEffects(ExampleLevel.Fx("fx-barrier-big-hit"), ExampleLevel.Fx("fx-barrier-big-fin"));
                Road(0, 2, 4, 6, 8, 10, 12);
                Home(0, 0);
                gate = Spot("gate", 20);
                patrolGate = Spot("patrol-gate", 22);
                fire = Spot("fire", 6);
                // The fire starts inactive; the spawner's activation target is expected to switch
                // it on.
                fire.SetActive(false);
                door = Spot("door", 24);
                door.AddComponent<Animator>();
                tree = Make<ResourceMapEntity>("tree", 4, "tree-1");
                bush = Make<ResourceMapEntity>("berrybush", 20, "bush-1");
                bridge = Bridge(26);
                // The bridge starts at level 1, and the breaker is expected to bring it down to 0.
                bridge.level = 1;
                farm = Make<ProducingBuilding>("farm", 10);
                characters["follower"] = Character("CharacterPathFollower", 2, new { targets = new[] { Spot("a", 6) }, questEventOnFinish = "signal" });
                var fsm = characters["follower"].gameObject.AddComponent<PlayMakerFSM>().Fsm;
                fsm.AddState("idle").AddTransition("PATH_REACHED", "reached");
                fsm.AddState("reached");
                characters["runaway"] = Character("CharacterPathRunaway", 2, new { targets = new[] { Spot("b", 8) }, trigger = gate, Hide = true });
                characters["taker"] = Character("CharacterPathTakeAndFollower", 2, new { interactionTarget = tree.gameObject, targets = new[] { Spot("c", 10) } });
                characters["spawner"] = Character("CharacterSpawner", 2, new { activationTarget = fire, exitTarget = Spot("d", 12), useGatheringAnimation = true });
                characters["indian"] = Character("CharacterIndian", 4, new { });
                characters["deer"] = Character("CharacterDeer", 2, new { target = Spot("e", 8) });
                characters["egyptian"] = Character("CharacterEgyptian", 2, new { triggerTarget = bush, targets = new List<GameObject> { farm.gameObject } });
                characters["breaker"] = Character("CharacterBreakAndRun", 4, new { targets = new[] { bridge.gameObject }, doors = new[] { door }, exitTarget = Spot("f", 12) });
                characters["patrol"] = Character("CharacterPatrolRunaway", 2, new { patrolTargets = new[] { Spot("g", 2), Spot("h", 6) }, exitTarget = Spot("i", 12), trigger = patrolGate, patrolTimeout = 1f });
                // Min and max are both 0.5, so the obstacle's wait between moves is a fixed 0.5 s.
                characters["obstacle"] = Character("CharacterObstacle", 12, new { target = Spot("j", 8), waitTimeMin = 0.5f, waitTimeMax = 0.5f });
            });
            // The farm level is read before any time runs, so the final assert measures exactly
            // one step up.
            var farmLevel = farm.level;
            EngineHost.RunSeconds(5);
            // After five seconds the runaway is still held at its start by the active gate, and
            // the Egyptian is still waiting for the bush.
            Assert.Equal(2, X(characters["runaway"]));
            Assert.Equal(2, X(characters["egyptian"]));
            // The obstacle has walked from x 12 to its target at x 8, and the patrol stays between
            // its two patrol points.
            Assert.Equal(8, X(characters["obstacle"]), 0);
            Assert.InRange(X(characters["patrol"]), 2, 6);

            // Released by their triggers, all but four walk their last leg and leave.
            gate.SetActive(false);
            patrolGate.SetActive(false);
            Publish(new EventTaskCompleted { target = bush });
            // The wait ends when exactly four characters are still active.
            Assert.True(EngineHost.RunUntil(() => characters.Values.Count(x => x.gameObject.activeSelf) == 4, 20));
            Publish(new LevelGameWin());
            // The win sends the obstacle back toward its start at x 12.
            Assert.True(EngineHost.RunUntil(() => X(characters["obstacle"]) > 11.9f, 6));

            Assert.Equal(6, X(characters["follower"]), 0);
            Assert.Contains(goalEvents, x => x.ev == "signal");
            Assert.Equal("reached", characters["follower"].GetComponent<PlayMakerFSM>().Fsm.ActiveStateName);
            Assert.Equal(8, X(characters["runaway"]), 0);
            // The taker's interaction target, the tree, ends inactive once the taker is at x 10.
            Assert.False(tree.gameObject.activeSelf);
            Assert.Equal(10, X(characters["taker"]), 0);
            Assert.True(fire.activeSelf);
            Assert.Equal(0, X(characters["indian"]), 0);
            // Exactly two MAN_FREE achievement events are counted.
            Assert.Equal(2, achievements.Count(x => x.ev == "MAN_FREE"));
            Assert.Equal(8, X(characters["deer"]), 0);
            Assert.Equal(1, characters["deer"].GetComponent<Animator>().GetFloat("action"));
            // The Egyptian's target list holds the farm, which ends one level higher.
            Assert.Equal(farmLevel + 1, farm.level);
            Assert.Equal(0, bridge.level);
            // The door's Animator is in its Close state on layer 0.
            Assert.True(door.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Close"));
            Assert.Empty(EngineHost.exceptions);
        }

        /// <summary>
        /// Each cleaner has its own lane (x 0..6 at its own y) with a stones blocker at x 4 before
        /// its target at x 6, and works the blocker until its own release comes.
        /// </summary>
        [Fact]
        public void PathCleanersWorkTheirBlockersUntilReleased()
        {
            var characters = new Dictionary<string, Component>();
            var blockers = new List<ResourceMapEntity>();
            ResourceMapEntity messageTrigger = null, iceTrigger = null;
            GameObject cap = null;
            TestWorld.Load(() =>
            {
                AddEffects(ExampleLevel.Fx("fx-barrier-big-hit"));
                Road(0, 2);
                Home(0, 0);
                messageTrigger = Make<ResourceMapEntity>("tree", 40, "tree-1", 40);
                iceTrigger = Make<ResourceMapEntity>("berrybush", 50, "bush-1", 50);
                iceTrigger.gameObject.SetActive(false);
                cap = Spot("cap", 0, 30);
                var types = new[] { "CharacterPathCleaner", "CharacterPathCleanerByMessage", "CharacterKnight15", "IceBoat" };
                for (int i = 0; i < types.Length; i++)
                {
                    // The lanes lie at y 10, 20, 30 and 40. The triggers sit far to the side at x
                    // 40 and x 50, so they are not on any lane's road.
                    float y = 10 * (i + 1);
                    var stones = Make<ResourceMapEntity>("stones", 4, null, y);
                    // The lane point at index 2, x 4, links to the stones, which makes them the
                    // blocker on that lane.
                    Lane(y, 0, 2, 4, 6)[2].objectLinks = new[] { stones.gameObject };
                    blockers.Add(stones);
                    var targets = new[] { Spot("target", 6, y) };
                    // The field sets follow the order of types, so each character gets only the
                    // fields of its own class, with the same one-element targets array.
                    var fields = new object[]
                    {
                        new { targets },
                        new { targets, skipTriggers = new[] { messageTrigger.gameObject } },
                        new { targets, cap },
                        new { targets, skipTriggers = new[] { iceTrigger.gameObject }, deactivateOnStop = new FXEntity[0] },
                    };
                    characters[types[i]] = Character(types[i], 0, fields[i], y);
                }
            });
            // An animator event while the cap is broken, before any blocker, is taken quietly.
            EngineHost.RunSeconds(1);
            // A hit event is sent one second in, while the knight is still short of its blocker.
            characters["CharacterKnight15"].SendMessage("OnAnimatorEvent", "hit");
            EngineHost.RunSeconds(6);
            // After seven seconds the cap is off and the ice trigger is active. All four
            // characters stand at x 4 by their blockers, and every blocker is still there.
            Assert.False(cap.activeSelf);
            Assert.True(iceTrigger.gameObject.activeSelf);
            Assert.All(characters.Values, x => Assert.Equal(4, X(x), 0));
            Assert.All(blockers, x => Assert.True(x.gameObject.activeSelf));

            // Three different releases: a task created on the message trigger, a Skip message to
            // the knight, and a completed task on the ice trigger.
            Publish(new EventTaskCreated { target = messageTrigger });
            characters["CharacterKnight15"].SendMessage("Skip");
            Publish(new EventTaskCompleted { target = iceTrigger });
            EngineHost.RunSeconds(3);
            // Three seconds later only the plain cleaner's blocker remains; the other three
            // cleaners were released.
            Assert.Equal(new[] { true, false, false, false }, blockers.Select(x => x.gameObject.activeSelf));

            // The plain cleaner works three times the blocker's action time, 9 s.
            Assert.True(EngineHost.RunUntil(() => characters.Values.All(x => X(x) > 5.9f), 10));
            // Once every character is past x 5.9, the plain cleaner's blocker is gone as well.
            Assert.False(blockers[0].gameObject.activeSelf);
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
