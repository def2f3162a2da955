/*
 * Draws warning shapes on the ground with two LineRenderers: an outer outline and an inner marker
 * that shows progress. Create parents a new object under the owner and builds both lines hidden.
 * Callers then call Circle or Strip with progress from 0 to 1 to redraw, and Hide to turn them
 * off. Points are set in world space, so moving the owner does not move an already drawn shape.
 */
using Lanlerix.Audio;
using Lanlerix.Movement;
using Lanlerix.Vfx;
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// World-space telegraph: ring/strip lines laid flat on the ground, blood red by default.
    /// </summary>
    public class Telegraph : MonoBehaviour
    {
        public Material material;
        /// <summary>
        /// The colour is copied into the lines only when they are built during Create, so changing
        /// it afterwards does not recolour them.
        /// </summary>
        public Color color = new Color32(163, 18, 28, 255);
        /// <summary>
        /// The outline thickness; the circle's inner ring uses 2.2 times this.
        /// </summary>
        public float width = 0.07f;

        /// <summary>
        /// Forty points per ring, 9° apart.
        /// </summary>
        const int Segments = 40;
        LineRenderer outer, inner;

        public static Telegraph Create(Transform owner, Material material)
        {
            var go = new GameObject("Telegraph");
            go.transform.SetParent(owner, false);
            var t = go.AddComponent<Telegraph>();
            t.material = material;
            // The material must be set before Build, because Line copies it into each renderer's
            // sharedMaterial.
            t.Build();
            return t;
        }

        void Build()
        {
            outer = Line("Outer");
            inner = Line("Inner");
            Hide();
        }

        LineRenderer Line(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var l = go.AddComponent<LineRenderer>();
            l.useWorldSpace = true;
            l.sharedMaterial = material;
            l.startColor = l.endColor = color;
            l.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            l.receiveShadows = false;
            // With TransformZ alignment and the child pitched 90° about X, the ribbon faces up and
            // lies flat on the ground.
            l.alignment = LineAlignment.TransformZ;
            // lay them flat in world space regardless of the telegraph's own pitch
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            l.numCapVertices = 2;
            return l;
        }

        public void Hide()
        {
            // This guard lets Hide be called before the lines exist.
            if (outer == null) { return; }
            outer.enabled = inner.enabled = false;
        }

        public void Circle(Vector3 center, float r, float progress)
        {
            // The shape is lifted slightly above the given height so it does not sink into flat
            // ground.
            center.y += 0.06f;
            Ring(outer, center, r, width);
            // The inner ring grows from 0.05 up to r with progress; r = 3 at progress 0.5 gives a
            // 1.5-radius ring.
            Ring(inner, center, Mathf.Max(0.05f, r * Mathf.Clamp01(progress)), width * 2.2f);
        }

        // a strip from A to B; the inner fills A→B with progress
        public void Strip(Vector3 from, Vector3 to, float w, float progress)
        {
            // Both ends take the lower of the two heights plus the lift, so the strip stays level.
            from.y = to.y = Mathf.Min(from.y, to.y) + 0.06f;
            Vector3 dir = to - from;
            dir.y = 0f;
            // side is a horizontal half-width offset perpendicular to the strip; if the two ends
            // coincide horizontally, the direction normalises to zero and the outline collapses.
            Vector3 side = Vector3.Cross(Vector3.up, dir.normalized) * (w * 0.5f);
            outer.enabled = true;
            outer.loop = true;
            outer.positionCount = 4;
            outer.widthMultiplier = width;
            outer.SetPosition(0, from - side);
            outer.SetPosition(1, to - side);
            outer.SetPosition(2, to + side);
            outer.SetPosition(3, from + side);
            inner.enabled = true;
            inner.loop = false;
            inner.positionCount = 2;
            // The inner line is a thick band at 80% of the strip width, drawn from A toward B by
            // the progress fraction.
            inner.widthMultiplier = w * 0.8f;
            inner.SetPosition(0, from);
            inner.SetPosition(1, from + dir * Mathf.Clamp01(progress));
        }

        void Ring(LineRenderer l, Vector3 c, float r, float w)
        {
            l.enabled = true;
            l.loop = true;
            l.positionCount = Segments;
            l.widthMultiplier = w;
            for (int i = 0; i < Segments; i++)
            {
                // Evenly spaced angles around a full turn; the loop flag closes the last point
                // back to the first.
                float a = i * Mathf.PI * 2f / Segments;
                l.SetPosition(i, c + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r));
            }
        }
    }
}
