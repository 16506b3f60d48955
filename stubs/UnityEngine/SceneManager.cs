// Stand-in for the Unity engine: SceneManager and Scene (scenes are built by the host's actions registered with EngineHost.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builds = new Dictionary<string, Action>();
        internal static string active = "";
        static string pending;
        static bool building;

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        // Inside a frame the load happens at the end of that frame; outside (from the host) at once;
        // asked while a scene is being built, once that build has finished.
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
            if (!World.inFrame) LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending == null || building) return;
            var name = pending;
            pending = null;
            if (!builds.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: not registered with EngineHost.RegisterScene");
                return;
            }
            foreach (var g in World.objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad && !g.isPrefab).ToList()) World.DestroyNow(g);
            active = name;
            building = true;
            build();
            building = false;
            LoadPending();
        }

        internal static void Clear()
        {
            builds.Clear();
            active = "";
            pending = null;
        }
    }
}
