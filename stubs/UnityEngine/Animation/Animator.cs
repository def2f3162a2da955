// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float }

    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
    }

    /// <summary>A clip holds no curves here: a name and a length.</summary>
    public class AnimationClip : Object
    {
        internal AnimationClip() { }

        /// <summary>Seconds: every clip here is a blank 1 s clip.</summary>
        public float length => 1f;
    }

    /// <summary>
    /// Layers of states and a list of Float parameters. Each state plays one clip of the same
    /// name; the first state of a layer is its default state.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[][] layers;
        internal string[] floats;

        /// <summary>
        /// For the host, in place of Unity's asset pipeline: layers[i] lists the state names of
        /// layer i, each getting a blank 1 s clip; floatParameters are Float parameters.
        /// </summary>
        public RuntimeAnimatorController(string[][] layers, params string[] floatParameters)
        {
            this.layers = new AnimationClip[layers.Length][];
            for (int i = 0; i < layers.Length; i++)
            {
                this.layers[i] = new AnimationClip[layers[i].Length];
                for (int j = 0; j < layers[i].Length; j++) this.layers[i][j] = new AnimationClip { name = layers[i][j] };
            }
            floats = (string[])(floatParameters ?? new string[0]).Clone();
        }

        /// <summary>The clips of every layer.</summary>
        public AnimationClip[] animationClips
        {
            get
            {
                var all = new List<AnimationClip>();
                foreach (var layer in layers) all.AddRange(layer);
                return all.ToArray();
            }
        }

        internal AnimationClip Find(int layer, int stateHash)
        {
            if (layer < 0 || layer >= layers.Length) return null;
            foreach (var clip in layers[layer])
                if (Animator.StringToHash(clip.name) == stateHash) return clip;
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;

        /// <summary>Cycles played: 0 at the start, 1 at the end of the first loop, and on.</summary>
        public float normalizedTime => time;

        /// <summary>Compares the state's short name (not "Layer.State" paths).</summary>
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
    }

    /// <summary>
    /// Keeps parameter values, layer weights, speed and the current state per layer; no pose is
    /// computed. Plays and cross-fades switch the state at once (the fade duration is not
    /// simulated). A state's normalized time advances with game time times speed over its clip
    /// length. The state resets to each layer's default state when the controller changes or the
    /// animator is instantiated.
    /// </summary>
    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        float speedValue = 1f;

        sealed class Layer
        {
            public int state;
            public float length = 1f;
            public float weight;
            public float startTime;   // Time.time when the state (re)started or speed last changed
            public float startNorm;   // normalized time at startTime
        }

        // Runtime state, rebuilt for a new controller; not copied by Instantiate.
        [NonSerialized] RuntimeAnimatorController bound;
        [NonSerialized] Layer[] layerState = new Layer[0];
        [NonSerialized] Dictionary<int, float> floatValues = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set => controller = value; }

        /// <summary>Changing speed keeps each layer's current normalized time.</summary>
        public float speed
        {
            get => speedValue;
            set
            {
                foreach (var l in State()) Restart(l, Normalized(l));
                speedValue = value;
            }
        }

        public int layerCount => controller == null ? 0 : controller.layers.Length;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                if (controller == null) return new AnimatorControllerParameter[0];
                return Array.ConvertAll(controller.floats, n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Float });
            }
        }

        /// <summary>FNV-1a of the UTF-16 string (Unity's hash differs, but only its use as an id matters).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return unchecked((int)h);
        }

        // -------------------------------------------------------------- parameters and layers

        /// <summary>Only the controller's parameters are kept; others are ignored and read 0.</summary>
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public void SetFloat(int id, float value)
        {
            State();
            if (floatValues.ContainsKey(id)) floatValues[id] = value;
        }

        public float GetFloat(string name)
        {
            State();
            return floatValues.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        }

        /// <summary>Layer 0 always weighs 1; other layers start at 0.</summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            var s = State();
            if (layerIndex > 0 && layerIndex < s.Length) s[layerIndex].weight = weight;
        }

        public float GetLayerWeight(int layerIndex)
        {
            var s = State();
            return layerIndex >= 0 && layerIndex < s.Length ? s[layerIndex].weight : 0f;
        }

        // -------------------------------------------------------------- states

        public bool HasState(int layerIndex, int stateID) => controller != null && controller.Find(layerIndex, stateID) != null;

        /// <summary>
        /// Goes to the state at normalizedTime; the default (negative infinity) keeps the time of a
        /// state already playing and starts any other from 0. layer -1 means the first layer that
        /// has the state. An unknown state is ignored.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int stateNameHash = StringToHash(stateName);
            var l = Target(stateNameHash, ref layer, out var clip);
            if (l == null) return;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (l.state == stateNameHash) return;
                normalizedTime = 0f;
            }
            Enter(l, stateNameHash, clip, normalizedTime);
        }

        /// <summary>Restarts the state fixedTimeOffset seconds in, even if it is already playing.</summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
            => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer, fixedTimeOffset);

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            var l = Target(stateHashName, ref layer, out var clip);
            if (l != null) Enter(l, stateHashName, clip, clip.length > 0f ? fixedTimeOffset / clip.length : 0f);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = State();
            if (layerIndex < 0 || layerIndex >= s.Length) return default;
            var l = s[layerIndex];
            return new AnimatorStateInfo { hash = l.state, time = Normalized(l) };
        }

        Layer Target(int hash, ref int layer, out AnimationClip clip)
        {
            clip = null;
            var s = State();
            if (layer < 0)
                for (int i = 0; i < s.Length && clip == null; i++) { clip = controller.Find(i, hash); if (clip != null) layer = i; }
            else clip = controller?.Find(layer, hash);
            return clip == null ? null : s[layer];
        }

        void Enter(Layer l, int hash, AnimationClip clip, float normalizedTime)
        {
            l.state = hash;
            l.length = clip.length;
            Restart(l, normalizedTime);
        }

        static void Restart(Layer l, float normalizedTime)
        {
            l.startTime = Time.time;
            l.startNorm = normalizedTime;
        }

        float Normalized(Layer l) =>
            l.startNorm + (l.length > 0f ? (Time.time - l.startTime) * speedValue / l.length : 0f);

        /// <summary>The per-layer state, rebuilt (default states, zeroed parameters) when the controller changed.</summary>
        Layer[] State()
        {
            if (ReferenceEquals(bound, controller)) return layerState;
            bound = controller;
            floatValues.Clear();
            layerState = new Layer[controller == null ? 0 : controller.layers.Length];
            for (int i = 0; i < layerState.Length; i++)
            {
                var first = controller.layers[i].Length > 0 ? controller.layers[i][0] : null;
                layerState[i] = new Layer { weight = i == 0 ? 1f : 0f };
                if (first != null) Enter(layerState[i], StringToHash(first.name), first, 0f);
            }
            if (controller != null) foreach (var f in controller.floats) floatValues[StringToHash(f)] = 0f;
            return layerState;
        }
    }
}
