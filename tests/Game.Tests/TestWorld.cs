using System;
using Example;
using GartaLin;
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// Shared setup: a fresh world with a level scene (the example's kernel, a GameScene root and
    /// whatever build adds) loaded and run until the level has started.
    /// </summary>
    public static class TestWorld
    {
        public static GameObject kernel;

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
    }
}
