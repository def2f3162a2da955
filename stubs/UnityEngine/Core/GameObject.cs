// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only four shapes are defined here, whereas Unity's PrimitiveType also has Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Runtime.AddComponent(this, typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfValue;

        internal bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (var t = transform; t != null; t = t.parentInternal)
                    if (!t.gameObject.activeSelfValue) return false;
                return true;
            }
        }

        /// <summary>Activating runs Awake and OnEnable below; deactivating runs OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            // A destroyed object returns here without complaint, whereas Unity throws
            // MissingReferenceException when a member of a destroyed object is used.
            if (activeSelfValue == value || destroyed) return;
            bool parentActive = transform.parentInternal == null || transform.parentInternal.gameObject.activeInHierarchy;
            activeSelfValue = value;
            if (!parentActive) return;
            if (value) Runtime.Activate(this);
            else Runtime.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type) => Runtime.AddComponent(this, type);

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (!c.destroyed && c is T t) return t;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>By the component's type name.</summary>
        internal Component GetComponent(string type)
        {
            foreach (var c in components)
                if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, list);
        }

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parentInternal)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>A unit primitive with a renderer and a collider of its shape.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }
            return go;
        }
    }
}
