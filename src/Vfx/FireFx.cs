/*
 * Builds Unity particle systems piece by piece: Create makes a bare, stopped system with zero
 * emission rate and no shape, and each other static method turns on and configures one module or
 * renderer setting of an existing system. Callers chain these calls after Create, and a later call
 * overwrites what an earlier one set on the same module; Main resets start rotation to zero, so
 * RandomRotation has to come after it. With the rate left at zero, particles come from Burst,
 * which emits them one by one at any chosen point.
 */
using UnityEngine;

namespace Lanlerix.Vfx
{
    /// <summary>
    /// Строительные блоки для систем частиц: создание и каждый модуль по одному методу.
    /// </summary>
    public static class FireFx
    {
        public static ParticleSystem Create(string name, Transform parent, Material mat, int maxParticles = 200)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();
            // A freshly added system may already be playing because playOnAwake defaults to true,
            // and Unity refuses to change duration while a system plays, so it is stopped and
            // cleared before the main module is touched.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.playOnAwake = false;
            main.loop = true;
            main.duration = 1f;
            main.maxParticles = maxParticles;
            // Hierarchy scaling makes particles follow the scale of every parent transform, not
            // only this object's.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;

            var em = ps.emission;
            // With no continuous emission, particles appear only through explicit Emit calls such
            // as Burst.
            em.rateOverTime = 0f;

            var shape = ps.shape;
            // Shape stays off until Sphere or Cone enables it.
            shape.enabled = false;

            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            r.sortMode = ParticleSystemSortMode.YoungestInFront;
            r.minParticleSize = 0f;
            // Size limits are fractions of the viewport, so 4 lets a particle close to the camera
            // grow far past the screen instead of being clamped.
            r.maxParticleSize = 4f;
            return ps;
        }

        /// <summary>Базовые параметры рождения. Пространство задано явно.</summary>
        public static void Main(ParticleSystem ps, Vector2 life, Vector2 speed, Vector2 size,
            float gravity, ParticleSystemSimulationSpace space, Transform custom = null, bool unscaled = false)
        {
            var m = ps.main;
            // Each Vector2 is a random range: x is the minimum and y the maximum.
            m.startLifetime = new ParticleSystem.MinMaxCurve(life.x, life.y);
            m.startSpeed = new ParticleSystem.MinMaxCurve(speed.x, speed.y);
            m.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
            m.gravityModifier = gravity;
            m.simulationSpace = space;
            // The custom transform is assigned only in Custom mode; other modes keep whatever was
            // set before.
            if (space == ParticleSystemSimulationSpace.Custom) m.customSimulationSpace = custom;
            m.useUnscaledTime = unscaled;
            // Resets any random rotation, so call RandomRotation after Main.
            m.startRotation = 0f;
        }

        public static void RandomRotation(ParticleSystem ps)
        {
            var m = ps.main;
            // Start rotation is in radians, so this covers a full turn.
            m.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        }

        public static void Colors(ParticleSystem ps, Color[] colors, float[] colorTimes, float[] alphas, float[] alphaTimes)
        {
            var g = new Gradient();
            var cs = new GradientColorKey[colors.Length];
            // colorTimes must be at least as long as colors, and alphaTimes as long as alphas;
            // times are fractions of particle lifetime from 0 to 1.
            for (int i = 0; i < colors.Length; i++) cs[i] = new GradientColorKey(colors[i], colorTimes[i]);
            var aks = new GradientAlphaKey[alphas.Length];
            for (int i = 0; i < alphas.Length; i++) aks[i] = new GradientAlphaKey(alphas[i], alphaTimes[i]);
            g.SetKeys(cs, aks);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(g);
        }

        public static void Size(ParticleSystem ps, params float[] keys)
        {
            var curve = new AnimationCurve();
            for (int i = 0; i < keys.Length; i++)
                curve.AddKey(keys.Length > 1 ? i / (keys.Length - 1f) : 0f, keys[i]);
            var sz = ps.sizeOverLifetime;
            sz.enabled = true;
            sz.size = new ParticleSystem.MinMaxCurve(1f, curve);
        }

        public static void Sheet(ParticleSystem ps, int tilesX, int tilesY, bool animated, int cycles = 1)
        {
            var tex = ps.textureSheetAnimation;
            tex.enabled = true;
            tex.mode = ParticleSystemAnimationMode.Grid;
            tex.numTilesX = tilesX;
            tex.numTilesY = tilesY;
            tex.animation = ParticleSystemAnimationType.WholeSheet;
            int total = tilesX * tilesY;
            if (animated)
            {
                tex.frameOverTime = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0, 1, 1));
                // Each particle starts on a random frame, then frameOverTime runs through the
                // whole sheet cycles times per lifetime; a 4x2 sheet gives start frames from 0 to
                // 7.
                tex.startFrame = new ParticleSystem.MinMaxCurve(0f, total - 1f);
                tex.cycleCount = cycles;
            }
            else
            {
                tex.frameOverTime = new ParticleSystem.MinMaxCurve(0f);
                // A static random frame per particle; the upper bound stops just below the frame
                // count, 7.99 for a 4x2 sheet, so the last frame can be picked but the value never
                // reaches the count.
                tex.startFrame = new ParticleSystem.MinMaxCurve(0f, total - 0.01f);
            }
        }

        public static void Spin(ParticleSystem ps, float degPerSec)
        {
            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            // Each particle gets a random spin between -degPerSec and +degPerSec, converted to
            // radians because the module works in radians.
            rot.z = new ParticleSystem.MinMaxCurve(-degPerSec * Mathf.Deg2Rad, degPerSec * Mathf.Deg2Rad);
        }

        public static void Drag(ParticleSystem ps, float drag, bool quadratic = true)
        {
            var lv = ps.limitVelocityOverLifetime;
            lv.enabled = true;
            lv.drag = drag;
            lv.multiplyDragByParticleSize = false;
            // With quadratic on, drag also scales with velocity, so fast particles lose speed more
            // strongly than slow ones.
            lv.multiplyDragByParticleVelocity = quadratic;
        }

        /// <summary>Замедление через кривую скорости.</summary>
        public static void SlowDown(ParticleSystem ps)
        {
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            // Speed multiplier falls from 1 to 0 over the lifetime; the outgoing tangent of -2
            // makes particles lose speed sharply at first, then ease to a stop.
            vel.speedModifier = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 1f, 0f, -2f), new Keyframe(1f, 0f)));
        }

        /// <summary>Дополнительный подъём в мировом направлении.</summary>
        public static void Rise(ParticleSystem ps, float up, ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.World)
        {
            // Shares the velocity module with SlowDown; speedModifier and the x, y, z curves are
            // separate fields, so both calls can apply together.
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = space;
            // Zeroing x and z replaces any linear velocity set earlier on those axes.
            vel.x = new ParticleSystem.MinMaxCurve(0f);
            vel.y = new ParticleSystem.MinMaxCurve(up);
            vel.z = new ParticleSystem.MinMaxCurve(0f);
        }

        public static void Noise(ParticleSystem ps, float strength, float frequency = 1.2f)
        {
            var nz = ps.noise;
            nz.enabled = true;
            nz.strength = new ParticleSystem.MinMaxCurve(strength);
            nz.frequency = frequency;
            // A fixed scroll speed keeps the noise field moving, so even particles at rest keep
            // wavering.
            nz.scrollSpeed = new ParticleSystem.MinMaxCurve(0.6f);
            nz.quality = ParticleSystemNoiseQuality.Medium;
        }

        public static void Sphere(ParticleSystem ps, float radius, float arc = 360f)
        {
            var sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Sphere;
            sh.radius = radius;
            // Arc is in degrees; 360 covers the full sphere and smaller values give a sector.
            sh.arc = arc;
        }

        public static void Cone(ParticleSystem ps, float angle, float radius)
        {
            var sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Cone;
            sh.angle = angle;
            sh.radius = radius;
        }

        public static void Stretch(ParticleSystem ps, float velocityScale, float lengthScale)
        {
            var r = ps.GetComponent<ParticleSystemRenderer>();
            // Replaces the Billboard mode set by Create; particles stretch along their motion by
            // velocityScale and lengthScale.
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.velocityScale = velocityScale;
            r.lengthScale = lengthScale;
        }

        public static void Flat(ParticleSystem ps)
        {
            var r = ps.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.HorizontalBillboard;
            // Horizontal billboards lie flat, and sorting switches to OldestInFront.
            r.sortMode = ParticleSystemSortMode.OldestInFront;
        }

        /// <summary>
        /// Выплеск в точке. Работает где угодно, не только на позиции самой системы.
        /// Скорость задаётся в локальном базисе системы: при Hierarchy/Custom тот поворачивается.
        /// upBias тянет разлёт к верху сферы: 0 — равномерно, 1 — гейзер.
        /// </summary>
        public static void Burst(ParticleSystem ps, Vector3 pos, int count,
            Vector3 baseVelocity, float spread, float upBias = 0f, float sizeMul = 1f,
            Color? tint = null)
        {
            // Shape is not applied, so each particle starts exactly at pos, wherever that lies
            // relative to the system.
            var p = new ParticleSystem.EmitParams { applyShapeToPosition = false };
            var main = ps.main;
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Blends the vertical part toward its absolute value: upBias 0 leaves it
                // unchanged, 1 always points up; for y = -0.8 and upBias 0.5 it becomes 0.4 - 0.4
                // = 0. The result is no longer unit length, so biased directions can come out
                // slower.
                dir.y = Mathf.Abs(dir.y) * upBias + dir.y * (1f - upBias);
                p.position = pos;
                // Each particle's spread speed is scaled by a random factor from 0.4 to 1.
                p.velocity = baseVelocity + dir * spread * Random.Range(0.4f, 1f);
                // Размер брать из системы с множителем sizeMul, а не ResetStartSize.
                p.startSize = main.startSize.Evaluate(0f, Random.value) * sizeMul;
                // The same EmitParams is reused for every particle, so without a tint the color
                // override is reset and the main module's start color applies.
                if (tint.HasValue) p.startColor = tint.Value;
                else p.ResetStartColor();
                // Emitting one at a time gives each particle its own direction and size.
                ps.Emit(p, 1);
            }
        }
    }
}
