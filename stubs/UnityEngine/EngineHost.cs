// Stand-in for the Unity engine: the host's handle on the simulated world (reset, frames, scenes, prefabs, pointer).
//
// Frame order (Step): Time advances by frameTime; Start on behaviours that have not started (a Start returning
// IEnumerator runs as a coroutine); Update; due Invokes; coroutines (null, WaitForSeconds, WaitWhile,
// nested); LateUpdate; WaitForEndOfFrame coroutines; due Destroy calls; a SceneManager.LoadScene asked for
// during the frame.
// Prefabs: EngineHost.MakePrefab(go) marks a root GameObject (and so all its children) as a template, outside
// the live world: no Awake/Start/Update, not found by Find*/FindObjectOfType. Mark it right after `new
// GameObject(...)`, before adding components. Instantiate(template) returns a live copy (active as the
// template's activeSelf) whose Awake/OnEnable run at once. Resources.Load gives blank templates for unknown
// paths; AddResource(path, asset) puts the host's own asset (a prefab, a sprite) at a path.
// Pointer: SetPointer(screen position), PressPointer(button)/ReleasePointer(button) drive Input.mousePosition
// and GetMouseButton/Down (Down holds during the next frame stepped). Screen.width/height are settable.
// Scenes: RegisterScene(name, build); SceneManager.LoadScene(name) destroys the current scene's root objects
// (not DontDestroyOnLoad ones, not templates), sets the active scene name, then runs build.
// Exceptions thrown by engine callbacks (Awake, Update, coroutines, SendMessage...) are logged and kept in
// `exceptions`, as the engine logs them and goes on.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float frameTime = 1f / 30f;
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static event Action OnReset;

        public static void Reset()
        {
            World.Clear();
            SceneManager.Clear();
            Time.Clear();
            Input.Clear();
            Screen.Clear();
            Application.Clear();
            Resources.Clear();
            exceptions.Clear();
            OnReset?.Invoke();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) World.Frame();
        }

        public static void RunSeconds(float seconds)
        {
            Step(Math.Max(1, (int)Math.Ceiling(seconds / frameTime - 1e-4)));
        }

        // Steps frames until done() holds (true) or maxSeconds of simulated time have passed (false).
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            var end = Time.time + maxSeconds;
            while (!done())
            {
                if (Time.time >= end - 1e-4f) return false;
                Step();
            }
            return true;
        }

        public static void RegisterScene(string name, Action build) { SceneManager.builds[name] = build; }

        public static GameObject MakePrefab(GameObject go)
        {
            go.isPrefab = true;
            return go;
        }

        // Resources.Load(path) then returns this asset (e.g. a prefab made with MakePrefab).
        public static void AddResource(string path, Object asset) { Resources.assets[path] = asset; }

        public static void SetPointer(Vector3 screenPosition) { Input.mousePosition = screenPosition; }
        public static void PressPointer(int button = 0) { Input.Press(button); }
        public static void ReleasePointer(int button = 0) { Input.Release(button); }
    }
}
