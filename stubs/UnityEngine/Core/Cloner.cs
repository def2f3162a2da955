// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate: copies a GameObject with its children and what a scene would save of each
    /// component (public fields, serializable plain classes; all state of the engine's own
    /// components). References into the copied hierarchy point at the copies.
    /// </summary>
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        static readonly Assembly Engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentNullException(nameof(original));
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(new RefEq());

            GameObject root;
            Runtime.Suspend();
            try
            {
                var pairs = new List<(Component from, Component to)>();
                root = CloneTree(sourceGo, map, pairs);
                root.name = sourceGo.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    if (from is Transform ft)
                    {
                        var tt = (Transform)to;
                        tt.localPosition = ft.localPosition;
                        tt.localRotation = ft.localRotation;
                        tt.localScale = ft.localScale;
                    }
                    else CopyFields(from, to, map, from.GetType().Assembly == Engine);
                    if (from is Behaviour fb) ((Behaviour)to).enabledRaw = fb.enabled;
                }
                root.transform.SetPositionAndRotation(position, rotation);
            }
            finally { Runtime.Resume(); }
            if (root.activeInHierarchy) Runtime.Activate(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            pairs.Add((source.transform, go.transform));
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = Runtime.CreateBare(go, c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, bool engine)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // For game scripts only public fields are copied, so private fields marked
                    // SerializeField stay at their defaults in the clone, unlike Unity, which
                    // copies them.
                    if (!engine && (f.IsInitOnly || !f.IsPublic)) continue;
                    if (f.IsInitOnly && !f.FieldType.IsValueType && !IsCollection(f.FieldType)) continue;
                    var value = CopyValue(f.GetValue(from), map, engine, out bool keep);
                    if (!keep) continue;
                    if (f.IsInitOnly && IsCollection(f.FieldType)) FillInto(f.GetValue(to), value);
                    else f.SetValue(to, value);
                }
            }
        }

        static bool IsCollection(Type t) => typeof(IList).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t);

        static void FillInto(object target, object source)
        {
            if (target is IList tl && source is IList sl) { tl.Clear(); foreach (var v in sl) tl.Add(v); }
            else if (target is IDictionary td && source is IDictionary sd) { td.Clear(); foreach (DictionaryEntry e in sd) td[e.Key] = e.Value; }
        }

        static object CopyValue(object value, Dictionary<object, object> map, bool engine, out bool keep)
        {
            keep = true;
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, engine, out _), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var v in list) copy.Add(CopyValue(v, map, engine, out _));
                return copy;
            }
            // Dictionaries are copied entry by entry here, unlike Unity, whose serializer does not
            // save dictionary fields and so does not carry them into a clone.
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, engine, out _);
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                // A plain serializable object reached twice maps to a single copy, so shared
                // references stay shared, unlike Unity's default serialization, which gives each
                // field its own copy.
                if (map.TryGetValue(value, out var seen)) return seen;
                var copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                CopyFields(value, copy, map, engine || type.Assembly == Engine);
                return copy;
            }
            keep = engine;
            return value;
        }
    }
}
