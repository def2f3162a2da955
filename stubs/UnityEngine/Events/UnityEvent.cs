// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only; they are not copied by Instantiate, as in Unity.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
