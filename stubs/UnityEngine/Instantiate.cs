// Stand-in for the Unity engine: Instantiate's deep copy (hierarchy, components, serialized fields, references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcGo.transform, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform;
            if (parent != null)
            {
                t.parentTr = parent;
                parent.children.Add(t);
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (root.Live) World.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(Transform src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(src.name, (Transform)Create(src.GetType()));
            g.tag = src.gameObject.tag;
            g.active = src.gameObject.active;
            map[src.gameObject] = g;
            foreach (var c in src.gameObject.components)
            {
                if (c.destroyed) continue;
                var n = c is Transform ? g.transform : g.Attach((Component)Create(c.GetType()));
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var child in src.children)
            {
                var cg = CloneTree(child, map, pairs);
                cg.transform.parentTr = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static object Create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        // The engine's serialization rule: public or [SerializeField], not [NonSerialized], not readonly, not of interface or object type.
        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.FieldType.IsInterface || f.FieldType == typeof(object)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
            }
        }

        // Values the engine does not serialize keep what the new object's constructor gave them.
        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Serialized(src.GetType()))
            {
                var v = Copy(f.GetValue(src), map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object Item(object v, Dictionary<object, object> map) { v = Copy(v, map); return v == Skip ? null : v; }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var known)) return known;
            if (v is Object) return v;
            var type = v.GetType();
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                // An element that Copy skips becomes null here. Unity does not serialize an array
                // or List whose element type it cannot serialize, so such a field keeps what the
                // constructor gave it.
                for (int i = 0; i < a.Length; i++) na.SetValue(Item(a.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) nl.Add(Item(item, map));
                return nl;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System"))
            {
                var n = Create(type);
                // Every reference to this same instance inside the clone gets this one copy, so
                // shared plain objects stay shared. Unity serializes [Serializable] classes by
                // value, so after its Instantiate two fields that pointed at one instance hold two
                // separate copies.
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return Skip;
        }
    }
}
