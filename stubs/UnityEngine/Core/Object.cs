// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { DontSave, HideAndDontSave }

    public enum FindObjectsInactive { Exclude }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts
    /// to false, while the C# reference itself stays valid.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Takes effect at the end of the frame, or t seconds of game time later.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Runtime.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Runtime.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, position, rotation);

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var o in Runtime.Live<T>()) return o;
            return null;
        }

        public static T[] FindObjectsByType<T>() where T : Object => new List<T>(Runtime.Live<T>()).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>();
    }
}
