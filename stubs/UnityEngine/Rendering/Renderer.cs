// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, ShadowsOnly }
}

namespace UnityEngine
{
    /// <summary>A mask of rendering layers; its bits are not kept, as nothing here reads them.</summary>
    public struct RenderingLayerMask
    {
        public static explicit operator RenderingLayerMask(uint mask) => default;
    }

    /// <summary>Per-renderer colour overrides that leave the shared material untouched.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;

        /// <summary>A colour never set reads as clear (0,0,0,0).</summary>
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
    }

    /// <summary>
    /// Base of everything drawn. Nothing is drawn: it keeps its materials, flags and property
    /// blocks, and reports world bounds from the MeshFilter's mesh.
    /// </summary>
    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        // Property blocks by material slot; -1 is the block for the whole renderer. Runtime state:
        // not copied by Instantiate.
        [NonSerialized] Dictionary<int, Dictionary<string, Color>> blocks = new Dictionary<int, Dictionary<string, Color>>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        /// <summary>A copy of the slots.</summary>
        public Material[] sharedMaterials => (Material[])materials.Clone();

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public uint renderingLayerMask { get; set; } = 1u;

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
        internal Bounds bounds;

        static readonly Mesh[] primitives = new Mesh[4];

        /// <summary>The shared built-in mesh of a primitive, with the primitive's size.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            int i = (int)type;
            if (primitives[i] == null)
            {
                var size = type switch
                {
                    PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1f, 2f, 1f),
                    _ => Vector3.one,
                };
                primitives[i] = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            }
            return primitives[i];
        }
    }

    internal sealed class MeshFilter : Component
    {
        internal Mesh sharedMesh;
    }
}
