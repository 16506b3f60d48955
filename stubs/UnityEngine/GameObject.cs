// Stand-in for the Unity engine: GameObject, its components, activation, messages and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isPrefab;
        internal bool dontDestroyOnLoad;
        Transform tr;

        /// <summary>
        /// Any string may be assigned here, whereas Unity throws when the tag is not defined in its
        /// tag manager.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.objects.Add(this);
            if (components.Contains(typeof(RectTransform))) tr = new RectTransform(); else tr = new Transform();
            Attach(tr);
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        // Used by the cloner: a bare object whose transform is made by the caller.
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            World.objects.Add(this);
            tr = transform;
            Attach(tr);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

        // A template (see EngineHost.MakePrefab) or any child of one: outside the live world.
        internal bool IsTemplate { get { return tr.root.gameObject.isPrefab; } }
        internal bool Live { get { return !destroyed && !IsTemplate && activeInHierarchy; } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (!(tr is RectTransform) && type == typeof(RectTransform)) SwapTransform(new RectTransform());
                return tr;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (Live) World.Awaken(c);
            return c;
        }

        void SwapTransform(Transform n)
        {
            n.CopyFrom(tr);
            var children = tr.children.ToList();
            var parent = tr.parent;
            if (parent != null) parent.children[parent.children.IndexOf(tr)] = n;
            n.parentTr = parent;
            foreach (var c in children) c.parentTr = n;
            n.children.AddRange(children);
            tr.children.Clear();
            components[components.IndexOf(tr)] = n;
            tr.destroyed = true;
            tr = n;
            n.go = this;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return tr.SelfAndDescendants().Where(t => includeInactive || t.go.activeInHierarchy).SelectMany(t => t.go.GetComponents<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentTr)
            {
                if (!t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = Live;
            active = value;
            if (!was && Live) World.Activate(this);
            else if (was && !Live) World.Deactivate(this);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in World.LiveObjects())
            {
                if (go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                int i = parts.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == parts[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return World.LiveObjects().FirstOrDefault(g => g.tag == tag); }
    }

    // SendMessage: every component's method of that name (private ones too), with or without the argument.
    static class Messages
    {
        internal static MethodInfo Find(Type type, string name, int args)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args) return m;
                }
            }
            return null;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.components.ToList())
            {
                if (c.destroyed || c is Transform) continue;
                var m = value == null ? Find(c.GetType(), name, 0) ?? Find(c.GetType(), name, 1) : Find(c.GetType(), name, 1) ?? Find(c.GetType(), name, 0);
                if (m == null) continue;
                any = true;
                World.Call(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return any;
        }
    }
}
