// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal long serial;        // creation order
        internal bool awoken;
        internal bool started;
        internal bool enableCalled;  // OnEnable ran and OnDisable has not yet

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(string type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);

        // Hooks for the engine's own components (colliders, particle systems, audio).
        internal virtual void OnAttached() { }
        internal virtual void OnEngineAwake() { }
        internal virtual void OnEngineDestroy() { }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Runtime.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && awoken && owner.activeInHierarchy;

        internal bool enabledRaw { set => enabledValue = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);

        /// <summary>Calls the named method after delay seconds of game time.</summary>
        public void Invoke(string methodName, float time) => Runtime.Invoke(this, methodName, time);
    }

    public sealed class Coroutine
    {
        internal Coroutine() { }
    }

    /// <summary>Waits in unscaled time.</summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}
