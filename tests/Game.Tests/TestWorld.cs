using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Path = System.IO.Path;

namespace Game.Tests
{
    /// <summary>
    /// Shared setup: a fresh world with a level scene (the example's kernel, a GameScene root and
    /// whatever build adds) loaded and run until the level has started, and the scene helpers
    /// the tests share.
    /// </summary>
    public static class TestWorld
    {
        public static GameObject kernel;

        /// <summary>
        /// Runs once before any test (also those that never touch TestWorld): profiles are saved
        /// under LocalApplicationData, which follows XDG_DATA_HOME, so they go to the temp dir and
        /// never into the user's home.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepProfilesOutOfHome()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
        }

        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// A fresh, empty profile folder and no profile manager or options loaded yet; returns the
        /// save folder.
        /// </summary>
        public static string FreshProfiles()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
            UserProfileManager.instance = null;
            UserProfileManager.storage = new Hashtable();
            OptionsManager.isLoaded = false;
            return UserProfileManager.GetSaveDirectory();
        }

        public static void Load(Action build, string scene = "level_1")
        {
            EngineHost.Reset();
            bool started = false;
            uFrameKernel.EventAggregator.GetEvent<LevelGameStart>().Subscribe(x => started = true);
            EngineHost.RegisterScene(scene, () =>
            {
                kernel = ExampleLevel.BuildKernel();
                new GameObject("scene").AddComponent<GameScene>();
                if (build != null)
                {
                    build();
                }
            });
            SceneManager.LoadScene(scene);
            if (!EngineHost.RunUntil(() => started, 2f))
            {
                throw new InvalidOperationException("level did not start: " + string.Join("; ", EngineHost.exceptions));
            }
        }

        public static T Service<T>() where T : class
        {
            return uFrameKernel.Container.Resolve<T>();
        }

        public static void Publish(object message)
        {
            uFrameKernel.EventAggregator.Publish(message);
        }

        /// <summary>
        /// Every message of type T published from now on.
        /// </summary>
        public static List<T> Events<T>()
        {
            var list = new List<T>();
            uFrameKernel.EventAggregator.GetEvent<T>().Subscribe(x => list.Add(x));
            return list;
        }

        public static void Give(Resource.eType type, int count)
        {
            Publish(new PushResourcesCmd { resources = new[] { new Resource(type, count) } });
        }

        public static int Stock(Resource.eType type)
        {
            return Service<ResourceManager>().GetCount(type);
        }

        /// <summary>
        /// A path point at (x, y) linked to the given points.
        /// </summary>
        public static PathPoint Point(float x, float y, params PathPoint[] links)
        {
            var point = ExampleLevel.Point(x, links);
            point.transform.position = new Vector3(x, y, 0);
            return point;
        }

        /// <summary>
        /// Path points at the given x on the line y, each linked to the one before.
        /// </summary>
        public static PathPoint[] Lane(float y, params float[] xs)
        {
            var points = new List<PathPoint>();
            foreach (var x in xs)
            {
                points.Add(points.Count == 0 ? Point(x, y) : Point(x, y, points.Last()));
            }
            return points.ToArray();
        }

        public static PathPoint[] Road(params float[] xs)
        {
            return Lane(0, xs);
        }

        public static PathPoint PointAt(float x)
        {
            return Object.FindObjectsOfType<PathPoint>().Single(p => p.transform.position.x == x && p.transform.position.y == 0);
        }

        /// <summary>
        /// Puts a plain object (no task target) on the point at x, blocking routes through it.
        /// </summary>
        public static GameObject Block(float x)
        {
            var rock = new GameObject("rock");
            rock.transform.position = new Vector3(x, 0.2f, 0);
            PointAt(x).objectLinks = new[] { rock };
            return rock;
        }

        /// <summary>
        /// Adds effect templates to the kernel's FXService (before the kernel starts).
        /// </summary>
        public static void AddEffects(params FXEntity[] effects)
        {
            var service = kernel.GetComponent<FXService>();
            service.originals = service.originals.Concat(effects).ToArray();
        }
    }
}
