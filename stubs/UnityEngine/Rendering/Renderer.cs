// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    /// <summary>A bit mask of rendering layers (bit 0 is the default layer).</summary>
    public struct RenderingLayerMask
    {
        uint bits;

        public static explicit operator RenderingLayerMask(uint mask) => new RenderingLayerMask { bits = mask };
        public static explicit operator RenderingLayerMask(int mask) => new RenderingLayerMask { bits = unchecked((uint)mask) };
        public static implicit operator uint(RenderingLayerMask mask) => mask.bits;
    }

    /// <summary>Per-renderer colour overrides that leave the shared material untouched.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;

        /// <summary>A colour never set reads as clear (0,0,0,0).</summary>
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;

        public void Clear() => colors.Clear();
    }

    /// <summary>
    /// Base of everything drawn. Nothing is drawn: it keeps its materials, flags and property
    /// blocks, and reports world bounds from the MeshFilter's mesh.
    /// </summary>
    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] materials = new Material[0];
        ShadowCastingMode shadowMode = ShadowCastingMode.On;
        bool receive = true;
        uint layerMask = 1u;

        // Runtime state, as in Unity: not copied by Instantiate.
        [NonSerialized] Material instanced;
        // Property blocks by material slot; -1 is the block for the whole renderer.
        [NonSerialized] Dictionary<int, Dictionary<string, Color>> blocks = new Dictionary<int, Dictionary<string, Color>>();

        public bool enabled { get => enabledValue; set => enabledValue = value; }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        /// <summary>A copy of the slots; assigning copies the given array.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>On first read, the first slot is replaced by this renderer's own copy of its material.</summary>
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared == null || ReferenceEquals(shared, instanced)) return shared;
                instanced = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = instanced;
                return instanced;
            }
            set { sharedMaterial = value; instanced = value; }
        }

        public ShadowCastingMode shadowCastingMode { get => shadowMode; set => shadowMode = value; }
        public bool receiveShadows { get => receive; set => receive = value; }
        public uint renderingLayerMask { get => layerMask; set => layerMask = value; }

        /// <summary>
        /// World AABB of the MeshFilter's mesh under this transform's position, rotation and lossy
        /// scale; without a mesh, a zero-size box at the position.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var mf = GetComponent<MeshFilter>();
                var mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                var local = mesh.bounds;
                var s = t.lossyScale;
                var e = Vector3.Scale(local.extents, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
                var rot = t.rotation;
                Vector3 ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward;
                var extents = new Vector3(
                    Mathf.Abs(ax.x) * e.x + Mathf.Abs(ay.x) * e.y + Mathf.Abs(az.x) * e.z,
                    Mathf.Abs(ax.y) * e.x + Mathf.Abs(ay.y) * e.y + Mathf.Abs(az.y) * e.z,
                    Mathf.Abs(ax.z) * e.x + Mathf.Abs(ay.z) * e.y + Mathf.Abs(az.z) * e.z);
                var center = t.position + rot * Vector3.Scale(s, local.center);
                return new Bounds(center, extents * 2f);
            }
        }

        /// <summary>Replaces the block's contents with what was last set on this renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) => ReadBlock(properties, -1);
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => ReadBlock(properties, materialIndex);

        /// <summary>Keeps a copy of the block's values; null removes the override.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => WriteBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => WriteBlock(properties, materialIndex);

        void ReadBlock(MaterialPropertyBlock properties, int slot)
        {
            properties.colors.Clear();
            if (blocks.TryGetValue(slot, out var kept))
                foreach (var kv in kept) properties.colors[kv.Key] = kv.Value;
        }

        void WriteBlock(MaterialPropertyBlock properties, int slot)
        {
            if (properties == null) blocks.Remove(slot);
            else blocks[slot] = new Dictionary<string, Color>(properties.colors);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    /// <summary>Geometry is not kept: a mesh is a name and its local bounds.</summary>
    public sealed class Mesh : Object
    {
        Bounds localBounds;

        public Bounds bounds { get => localBounds; set => localBounds = value; }

        static readonly Mesh[] primitives = new Mesh[6];

        /// <summary>The shared built-in mesh of a primitive, with Unity's unit sizes.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            int i = (int)type;
            if (primitives[i] == null)
            {
                var size = type switch
                {
                    PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1f, 2f, 1f),
                    PrimitiveType.Plane => new Vector3(10f, 0f, 10f),
                    PrimitiveType.Quad => new Vector3(1f, 1f, 0f),
                    _ => Vector3.one,
                };
                primitives[i] = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            }
            return primitives[i];
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] Mesh instanced;

        public Mesh sharedMesh { get => shared; set => shared = value; }

        /// <summary>On first read, the shared mesh is replaced by this filter's own copy.</summary>
        public Mesh mesh
        {
            get
            {
                if (shared == null || ReferenceEquals(shared, instanced)) return shared;
                instanced = new Mesh { name = shared.name + " Instance", bounds = shared.bounds };
                shared = instanced;
                return instanced;
            }
            set { shared = value; instanced = value; }
        }
    }
}
