// Stand-in for the Unity engine: the live world and its frame loop (lifecycle, Invoke, coroutines, destroy queue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Engine parts that advance with simulated time (Animator, ParticleSystem).
    interface ITick
    {
        void Tick();
    }

    static class World
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static bool inFrame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => g.Live).ToList(); }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var g in LiveObjects())
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
        }

        static List<MonoBehaviour> Behaviours() { return LiveObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList(); }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static object Message(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var m)) methods[key] = m = Messages.Find(mb.GetType(), name, 0);
            return m == null ? null : Call(mb, m, null);
        }

        // Awake once, then OnEnable/OnDisable whenever "enabled and live" changes.
        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                c.OnLive();
                return;
            }
            if (mb.awoken) return;
            mb.awoken = true;
            Message(mb, "Awake");
            Refresh(mb);
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            bool on = !mb.destroyed && mb.isActiveAndEnabled;
            if (on == mb.onEnabled) return;
            mb.onEnabled = on;
            Message(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var t in go.transform.SelfAndDescendants().ToList())
            {
                if (!t.go.Live) continue;
                foreach (var c in t.go.components.ToList())
                {
                    if (c.destroyed) continue;
                    if (c is MonoBehaviour mb && mb.awoken) Refresh(mb); else Awaken(c);
                }
            }
        }

        // Deactivation stops the coroutines of the behaviours that are no longer live.
        internal static void Deactivate(GameObject go)
        {
            foreach (var t in go.transform.SelfAndDescendants().ToList())
            {
                foreach (var mb in t.go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb.awoken || mb.go.Live) continue;
                    Refresh(mb);
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                var all = g.transform.SelfAndDescendants().ToList();
                var behaviours = all.SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList();
                foreach (var mb in behaviours) if (mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                foreach (var mb in behaviours) if (mb.awoken && !mb.destroyed) Message(mb, "OnDestroy");
                var p = g.transform.parent;
                if (p != null) p.children.Remove(g.transform);
                g.transform.parentTr = null;
                foreach (var t in all)
                {
                    foreach (var c in t.go.components) c.destroyed = true;
                    t.go.destroyed = true;
                    objects.Remove(t.go);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying a Transform is not allowed; destroy the GameObject");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                    if (mb.awoken) Message(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void Frame()
        {
            inFrame = true;
            // Each frame advances time by the fixed EngineHost.frameTime, whereas Unity uses the
            // real time that passed since the previous frame.
            Time.Advance(EngineHost.frameTime);
            foreach (var mb in Behaviours())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Message(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
            // No FixedUpdate is sent in this stub, unlike Unity, which calls FixedUpdate on
            // enabled behaviours at its fixed timestep.
            foreach (var mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "Update");
            foreach (var c in LiveObjects().SelectMany(g => g.components.OfType<ITick>()).ToList()) c.Tick();
            foreach (var inv in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (!inv.owner) continue;
                var m = Messages.Find(inv.owner.GetType(), inv.method, 0);
                if (m != null) Call(inv.owner, m, null);
            }
            RunCoroutines(false);
            foreach (var mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "LateUpdate");
            RunCoroutines(true);
            // Queued destroys run only after the second coroutine pass and LateUpdate here,
            // whereas Unity completes pending destroys after the Update loop and before rendering,
            // ahead of WaitForEndOfFrame coroutines.
            foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.Key);
            }
            inFrame = false;
            SceneManager.LoadPending();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.Live) c.done = true;
                else if (c.Ready(endOfFrame)) c.Resume();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Clear()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            inFrame = false;
        }
    }
}
