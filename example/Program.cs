/*
 * Plays one level as the host. It resets the host, subscribes printers to the game's events,
 * registers and loads the example scene, then advances frames. A shared step closure runs one
 * frame and prints only changes in task statuses and goal texts. runUntil repeats that step until
 * a condition holds or a game-time budget runs out. Clicks are passed the same step, so the frames
 * inside a click are watched too. The result is whether the win event arrived, reported with any
 * exceptions the engine logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The host's part for one level: loads the example scene, clicks the berry bush, then the
    /// stones (they cost food) and the gold pile behind them, and runs frames until the level is
    /// won, printing what the game reports.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Exit code 0 when the level was won, 1 otherwise.
            return Run(Console.WriteLine) ? 0 : 1;
        }

        public static bool Run(Action<string> print, float maxSeconds = 120f)
        {
            EngineHost.Reset();
            bool started = false;
            bool won = false;
            Func<string> time = () => string.Format("[{0,6:0.00}s] ", Time.time);
            var events = uFrameKernel.EventAggregator;
            // The subscriptions are made before the scene is loaded, so events raised while it
            // loads are printed as well.
            events.GetEvent<LevelGameStart>().Subscribe(x => { started = true; print(time() + "level started"); });
            events.GetEvent<LevelGameWin>().Subscribe(x => { won = true; print(time() + "LEVEL WON"); });
            events.GetEvent<EventTaskCreated>().Subscribe(x => print(time() + "task created: " + x.target.GetGameObject().name));
            events.GetEvent<EventTaskCompleted>().Subscribe(x => print(time() + "task completed: " + x.target.GetGameObject().name));
            events.GetEvent<EventTaskCancelled>().Subscribe(x => print(time() + "task cancelled: " + x.target.GetGameObject().name));
            // Only pushes flagged as player achievements count as deliveries.
            events.GetEvent<PushResourcesCmd>().Where(x => x.isPlayerAchievement).Subscribe(x =>
                print(time() + "delivered " + string.Join(", ", x.resources.Select(r => r.Type.ToString().ToLower() + ":" + r.Count))));
            events.GetEvent<EventResourcesChanged>().Subscribe(x => print(time() + "stock: " + Stock()));

            EngineHost.RegisterScene(ExampleLevel.Scene, ExampleLevel.Build);
            SceneManager.LoadScene(ExampleLevel.Scene);

            var statuses = new Dictionary<Task, Task.eTaskStatus>();
            var goals = new string[0];
            Action step = () =>
            {
                EngineHost.Step();
                // Before the start event the services are not read at all: the task loop runs over
                // an empty list and the goals stay as last seen.
                foreach (var task in started ? Service<TaskService>().taskList : new List<Task>())
                {
                    Task.eTaskStatus last;
                    // A task seen for the first time, or whose status differs from the last one
                    // seen, is printed once and remembered.
                    if (!statuses.TryGetValue(task, out last) || last != task.status)
                    {
                        statuses[task] = task.status;
                        print(time() + "task " + task.target.GetGameObject().name + ": " + task.status);
                    }
                }
                var now = started ? Service<GoalService>().currentUIGoals.Select(Describe).ToArray() : goals;
                if (!now.SequenceEqual(goals))
                {
                    goals = now;
                    print(time() + "goals: " + string.Join(" | ", goals));
                }
            };
            Func<Func<bool>, float, bool> runUntil = (done, seconds) =>
            {
                // The budget is game time, not frames; for example, at Time.time 0.5 with 2
                // seconds the loop stops once Time.time reaches 2.5.
                var end = Time.time + seconds;
                while (!done() && Time.time < end)
                {
                    step();
                }
                // done is checked again here, so a condition met on the last frame still counts as
                // success.
                return done();
            };

            if (!runUntil(() => started, 2f))
            {
                print("the level did not start");
                return Report(print, false);
            }
            var bush = GameObject.Find("berrybush");
            var stones = GameObject.Find("stones");
            var gold = GameObject.Find("goldpile");

            print(time() + "click " + bush.name);
            ExampleLevel.Click(bush, step);
            // The stones are clicked only once some food is in stock, and this wait may use at
            // most half the budget.
            runUntil(() => Service<ResourceManager>().GetCount(Resource.eType.FOOD) > 0, maxSeconds / 2);
            print(time() + "click " + stones.name);
            ExampleLevel.Click(stones, step);
            print(time() + "click " + gold.name);
            ExampleLevel.Click(gold, step);
            // The rest of the budget counts from the start of game time; with 120 seconds and 35
            // already gone, 85 remain.
            runUntil(() => won, maxSeconds - Time.time);
            return Report(print, won);
        }

        static bool Report(Action<string> print, bool won)
        {
            foreach (var e in EngineHost.exceptions)
            {
                print("engine logged: " + e.GetType().Name + ": " + e.Message);
            }
            print(won ? "won" : "NOT WON");
            return won;
        }

        static string Describe(UIGoalEntity entry)
        {
            // Passing true also finds the Text on an inactive child.
            return entry.GetComponentInChildren<Text>(true).text + (entry.goal.IsComplete() ? " (done)" : "");
        }

        static string Stock()
        {
            var resources = Service<ResourceManager>();
            // The order is fixed, for example "food 3, materials 0, gold 0".
            return string.Join(", ", new[] { Resource.eType.FOOD, Resource.eType.MATERIALS, Resource.eType.GOLD }
                .Select(t => t.ToString().ToLower() + " " + resources.GetCount(t)));
        }

        static T Service<T>() where T : class
        {
            return uFrameKernel.Container.Resolve<T>();
        }
    }
}
