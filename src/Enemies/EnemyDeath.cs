/*
 * Plays an enemy's death in one of four styles instead of its normal behaviour, and removes the
 * body at the end. Begin attaches the component to the enemy and calls Init once. Init picks the
 * style, disables the navigation agent, splashes ink, and sets the starting velocity, spin and
 * pose. Update then drives one of three paths each frame: Fly and Rest for Launch and Skyward,
 * Drop, or Ash. Each path moves the body, tints it or squashes it, and finally hides or destroys
 * it. The gone flag stops Update and LateUpdate once a path has finished.
 */
using Lanlerix.Audio;
using Lanlerix.Combat;
using UnityEngine;
using UnityEngine.Rendering;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// Чернильная смерть врагов. Один компонент на всех: тяжёлые удары — кувырок пластмассовым
    /// телом с отскоком; апперкот — взлёт и взрыв на излёте; огонь — оседает в сажу;
    /// остальное — опрокидывается и уходит под землю.
    /// </summary>
    public class EnemyDeath : MonoBehaviour
    {
        /// <summary>
        /// Chosen once by Pick and never changed, so it fixes which per-frame path Update runs.
        /// </summary>
        public enum Style
        {
            Drop,     // опрокинуться и уйти под землю
            Launch,   // кувырок пластмассовым телом: тяжёлые удары
            Skyward,  // взлёт и взрыв на излёте: апперкот
            Ash,      // оседает в сажу: огонь
        }

        /// <summary>
        /// Fires one burst of cube particles in the ink material, aimed along dir. Nothing is
        /// spawned when ink is null. Spread runs from 0 to 1 and maps to a cone angle from 18° to
        /// 80°, so the default 0.35 gives about 39.7°. The object is destroyed after 1.6 s, which
        /// covers the 0.2 s duration plus the longest 1.1 s particle life.
        /// </summary>
        void InkSplash(Vector3 p, Vector3 dir, int count, float speed = 6f, float spread = 0.35f)
        {
            if (ink == null) return;
            var go = new GameObject("InkSplash");
            go.transform.SetPositionAndRotation(p, Quaternion.LookRotation(dir.sqrMagnitude > 0.01f ? dir : Vector3.up));
            var ps = go.AddComponent<ParticleSystem>();
            // A newly added system starts playing, and its duration cannot be set while it plays,
            // so it is stopped and cleared before the main module is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 0.2f; main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.35f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.15f);
            main.startRotation3D = true;
            main.startRotationX = new ParticleSystem.MinMaxCurve(0f, 6.28f);
            main.startRotationY = new ParticleSystem.MinMaxCurve(0f, 6.28f);
            main.startRotationZ = new ParticleSystem.MinMaxCurve(0f, 6.28f);
            main.gravityModifier = 2.2f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Capping maxParticles at count keeps the single burst from emitting more than
            // requested.
            main.maxParticles = count;
            var em = ps.emission; em.rateOverTime = 0f;
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = Mathf.Lerp(18f, 80f, spread);
            shape.radius = 0.12f;
            var sol = ps.sizeOverLifetime; sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));
            var pr = go.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Mesh;
            pr.mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
            pr.sharedMaterial = ink;
            pr.shadowCastingMode = ShadowCastingMode.Off;
            ps.Play();
            Destroy(go, 1.6f);
        }

        /// <summary>
        /// Center is the height of the body's centre above the transform pivot. Gravity applies
        /// only to the scripted flight in Fly.
        /// </summary>
        const float Center = 0.9f, Gravity = 24f;

        Style style;
        Animator animator;
        ParticleSystem burnFx;
        Material ink;
        bool boss;
        /// <summary>
        /// Fly, Rest and Place track the body by this centre point, not by the pivot, so rotation
        /// happens about the middle of the body.
        /// </summary>
        Vector3 c;               // центр тела сейчас
        Vector3 vel;
        Vector3 axis, flat;      // ось кувырка и «назад» — куда летит удар
        Quaternion baseRot;      // исходный поворот тела
        float angle;             // накопленный поворот
        float spin;              // скорость кувырка (градусы/сек)
        float age, lieAngle;
        int bounces;
        /// <summary>
        /// Settled marks landing in Fly or the start of crumbling in Ash. Gone stops all further
        /// updates once the body is hidden or removed.
        /// </summary>
        bool settled, gone;
        float settledAt;
        Renderer[] rends;
        MaterialPropertyBlock block;
        /// <summary>
        /// Holds one colour per entry of rends, by index. It is filled only by CaptureColors, and
        /// until then Tint does nothing.
        /// </summary>
        Color[] baseColors;
        Transform[] limbs;
        float[] limbSeed;
        Vector3 startScale;

        /// <summary>
        /// RestView is how many seconds the landed body takes to go black. Buried is the rest time
        /// after which the body is destroyed.
        /// </summary>
        const float RestView = 1.3f, Buried = 5.5f;

        /// <summary>
        /// Adds the component to the enemy's own GameObject and copies what Init needs before
        /// calling it. The Executioner kind counts as a boss.
        /// </summary>
        public static EnemyDeath Begin(Enemy e, in HitInfo hit, bool burning, ParticleSystem burnFx, Material ink)
        {
            var dying = e.gameObject.AddComponent<EnemyDeath>();
            dying.animator = e.animator;
            dying.burnFx = burnFx;
            dying.ink = ink;
            dying.boss = e.kind == EnemyKind.Executioner;
            dying.Init(hit, burning);
            return dying;
        }

        /// <summary>
        /// Checks run in order, so fire always gives Ash, even for a boss. A boss otherwise only
        /// burns to Ash or drops. For other enemies, uppercuts fly skyward and the four heavy kinds
        /// launch. Anything else falls back to Ash when burning, or Drop when not.
        /// </summary>
        static Style Pick(in HitInfo hit, bool burning, bool boss)
        {
            if (hit.kind == AttackKind.Fire) return Style.Ash;
            if (boss) return burning ? Style.Ash : Style.Drop;
            if (hit.kind == AttackKind.Uppercut) return Style.Skyward;
            if (hit.kind == AttackKind.Heavy || hit.kind == AttackKind.DashStrike ||
                hit.kind == AttackKind.SlamWave || hit.kind == AttackKind.Light3)
                return Style.Launch;
            return burning ? Style.Ash : Style.Drop;
        }

        void Init(in HitInfo hit, bool burning)
        {
            style = Pick(hit, burning, boss);

            // The agent is looked up by type name and disabled, so it stops moving the transform
            // while the death scripts do.
            if (GetComponent("NavMeshAgent") is Behaviour agent) agent.enabled = false;

            flat = hit.direction; flat.y = 0f;
            // A hit with almost no horizontal direction falls back to the enemy's backward
            // direction, so flat is always a usable unit vector.
            if (flat.sqrMagnitude < .01f) flat = -transform.forward;
            flat.Normalize();
            // Crossing world up with the push direction gives a horizontal axis, so rotating about
            // it tips the body forward along the push.
            axis = Vector3.Cross(Vector3.up, flat).normalized;

            baseRot = transform.rotation;
            c = transform.position + Vector3.up * Center;
            startScale = transform.localScale;

            rends = GetComponentsInChildren<Renderer>();
            block = new MaterialPropertyBlock();

            // Чернила брызжут от точки удара; огонь брызжет от самого тела.
            var at = hit.kind == AttackKind.Fire ? c : hit.point;
            InkSplash(at, flat, style == Style.Launch || style == Style.Skyward ? 26 : 14);
            if (PlayerTarget.CameraFx != null) PlayerTarget.CameraFx.AddShake(style == Style.Drop ? 0.05f : 0.1f);

            if (style == Style.Launch || style == Style.Skyward)
            {
                CaptureColors();
                // Launch and Skyward bodies turn the plastic colour at once. Rest later fades that
                // colour to black.
                Tint(new Color(0.96f, 0.94f, 0.88f), 1f);   // пластмасса первым делом
            }

            if ((style == Style.Launch || style == Style.Skyward) && burnFx != null)
            {
                if (!burnFx.isPlaying) burnFx.Play();
                var trail = burnFx.emission;
                trail.rateOverTime = 70f;         // огненный кильватер
            }

            switch (style)
            {
                case Style.Launch:
                    {
                        // Horizontal knockback of 12 gives 7.2, which sits inside 6.5 to 10.5. A
                        // vertical knockback of 2 gives 7, inside 6.5 to 9.5.
                        float f = Mathf.Clamp(new Vector2(hit.knockback.x, hit.knockback.z).magnitude * 0.6f, 6.5f, 10.5f);
                        vel = flat * f + Vector3.up * Mathf.Clamp(hit.knockback.y + 5f, 6.5f, 9.5f);
                        spin = 540f; lieAngle = 90f;
                        FreezePose("Hit");   // полёт — позой удара, а не бегом
                        CollectLimbs();      // конечности болтаются в полёте
                        LanlerixSfx.Play("punch_heavy", c, 0.9f, 0.8f);
                        break;
                    }
                case Style.Skyward:
                    vel = flat * 1.8f + Vector3.up * 14f;
                    // The tumble axis is turned up to 35° either way, so uppercut deaths do not
                    // all spin the same way.
                    axis = Quaternion.AngleAxis(Random.Range(-35f, 35f), Vector3.up) * axis;
                    spin = 900f;
                    FreezePose("Hit");
                    CollectLimbs();
                    LanlerixSfx.Play("swing", c, 0.9f, 0.6f);
                    break;
                case Style.Ash:
                    FreezePose("Hit");
                    CaptureColors();
                    if (burnFx != null)
                    {
                        if (!burnFx.isPlaying) burnFx.Play();
                        var flames = burnFx.emission;
                        flames.rateOverTime = 110f;
                    }
                    LanlerixSfx.Play("fire_burst", c, 0.9f, 0.85f);
                    break;
                default: // Drop
                    // A boss slides only slowly and does not spin. Other enemies spin at 760°/s in
                    // a random direction.
                    vel = flat * (boss ? 1.5f : 4.5f);
                    spin = boss ? 0f : 760f * (Random.value < .5f ? -1f : 1f);
                    if (animator != null) animator.speed = boss ? .8f : 1.35f;
                    break;
            }
        }

        // Поза замирает, иначе ноги бегут в воздухе
        void FreezePose(string clip)
        {
            // Crossfades to the clip, then halts the animator 0.12 s later through StopAnimator.
            // Speed is set to 1 first so the crossfade can play even after an earlier stop.
            if (animator == null || animator.runtimeAnimatorController == null) return;
            animator.speed = 1f;
            animator.CrossFadeInFixedTime(clip, .04f, 0, .05f);
            Invoke(nameof(StopAnimator), .12f);
        }

        void StopAnimator() { if (animator != null) animator.speed = 0f; }

        /// <summary>
        /// Collects child transforms by name prefix, plus the one named "Head". Each gets a random
        /// phase from 0 to 30, so the limbs flail out of step in LateUpdate.
        /// </summary>
        void CollectLimbs()
        {
            var list = new System.Collections.Generic.List<Transform>();
            foreach (var t in GetComponentsInChildren<Transform>())
            {
                var n = t.name;
                if (n.StartsWith("UpperArm") || n.StartsWith("Forearm") ||
                    n.StartsWith("Thigh") || n.StartsWith("Shin") || n == "Head")
                    list.Add(t);
            }
            limbs = list.ToArray();
            limbSeed = new float[limbs.Length];
            for (int i = 0; i < limbs.Length; i++) limbSeed[i] = Random.value * 30f;
        }

        /// <summary>
        /// Age counts seconds since death and is the clock for every phase timer below.
        /// </summary>
        void Update()
        {
            if (gone) return;
            float dt = Time.deltaTime;
            age += dt;

            switch (style)
            {
                case Style.Launch:
                case Style.Skyward:
                    // полёт дробим на короткие шаги, чтобы тело не проскакивало сквозь стены
                    int steps = Mathf.Clamp(Mathf.CeilToInt(dt / .02f), 1, 20);
                    for (int i = 0; i < steps && !gone; i++) Fly(dt / steps, style == Style.Skyward);
                    break;
                case Style.Drop:  Drop(dt); break;
                default:          Ash(dt); break;
            }
        }

        /// <summary>
        /// Applied after animation each frame, on top of the current local rotation. Limbs exist
        /// only for Launch and Skyward, and the flailing stops once the body settles or is gone.
        /// </summary>
        void LateUpdate()
        {
            if (limbs == null || settled || gone) return;
            float t = Time.time * 13f;                 // конечности болтаются, пока тело летит
            for (int i = 0; i < limbs.Length; i++)
            {
                float s = limbSeed[i];
                limbs[i].localRotation *= Quaternion.Euler(
                    Mathf.Sin(t + s) * 34f, Mathf.Sin(t * .7f + s * 2f) * 18f, Mathf.Cos(t * 1.3f + s) * 26f);
            }
        }

        /// <summary>
        /// One substep of ballistic flight. After landing, control passes to Rest.
        /// </summary>
        void Fly(float dt, bool skyward)
        {
            if (settled) { Rest(dt); return; }

            vel.y -= Gravity * dt;
            var move = vel * dt;

            // Апперкот лопается на вершине; дальше — стены: бьём сферой, чтобы центр не пролетел сквозь
            if (skyward && vel.y <= 0f)
            {
                Burst();
                return;
            }

            // The horizontal sweep looks 0.45 ahead of the move, and Solid ignores floor-like
            // surfaces, so walls are caught before the centre reaches them.
            var mv = new Vector3(move.x, 0f, move.z);
            if (mv.sqrMagnitude > 1e-6f && Solid(c, mv.normalized, mv.magnitude + .45f, out var wall))
            {
                var n = wall.normal; n.y = 0f;
                if (n.sqrMagnitude > .01f)
                {
                    // A wall keeps 22% of the reflected horizontal speed and at most 1 unit of
                    // upward speed. This step's move is cancelled so the body stays in front of
                    // the wall.
                    vel = Vector3.Reflect(new Vector3(vel.x, 0, vel.z), n.normalized) * .22f + Vector3.up * Mathf.Min(vel.y, 1f);
                    spin *= .4f;
                    move = Vector3.zero;
                    InkSplash(wall.point, n.normalized, 18, 6f);
                    Thud(.14f);
                }
            }

            c += move;
            angle += spin * dt;

            // The ground is sampled from above the new centre by this step's vertical travel, so a
            // fast drop still finds the floor it just passed through.
            float gy = GroundY(c + Vector3.up * Mathf.Abs(move.y));
            // The centre is held 0.28 above the ground while the body lands.
            float feet = gy + .28f;
            if (c.y <= feet && vel.y < 0f)
            {
                c.y = feet;
                bounces++;
                // Only a first impact faster than 5 bounces, keeping half of the horizontal speed
                // and 32% of the vertical speed upward. Any later or slower impact settles the
                // body.
                if (bounces == 1 && vel.magnitude > 5f)
                {
                    vel = new Vector3(vel.x * .5f, -vel.y * .32f, vel.z * .5f);
                    spin *= .5f;
                    InkSplash(new Vector3(c.x, gy + .05f, c.z), Vector3.up, 16, 6f);
                    Thud(.1f);
                }
                else
                {
                    settled = true; settledAt = age;
                    vel = new Vector3(vel.x, 0, vel.z) * .6f;
                    // ложится на тот бок, что ближе к текущему повороту
                    float a = Mathf.Repeat(angle, 360f);
                    // An accumulated angle of 500 wraps to 140°. That is 50° from 90° and 130°
                    // from 270°, so the body lies at 90°.
                    lieAngle = Mathf.Abs(Mathf.DeltaAngle(a, 90f)) < Mathf.Abs(Mathf.DeltaAngle(a, 270f)) ? 90f : 270f;
                    LanlerixSfx.Play("land", c, 0.8f, .8f);
                }
            }

            Place();
        }

        /// <summary>
        /// Rest time counts from landing. The body slides to a stop at 14 units/s², unless a wall
        /// is within 0.4 ahead, and rolls toward lieAngle at up to 500°/s.
        /// </summary>
        void Rest(float dt)
        {
            float rest = age - settledAt;                   // пластмасса лежит после падения
            vel = Vector3.MoveTowards(vel, Vector3.zero, 14f * dt);
            if (vel.sqrMagnitude > .01f && !Solid(c, vel.normalized, vel.magnitude * dt + .4f, out _))
                c += vel * dt;
            angle = Mathf.MoveTowardsAngle(angle, lieAngle, 500f * dt);

            // пластмасса чернеет чуть больше секунды
            if (rest < RestView)
                Tint(Color.Lerp(new Color(.96f, .94f, .88f), new Color(.03f, .03f, .03f), Mathf.Clamp01(rest / (RestView - .1f))), 1f);

            if (rest > 3f) c += Vector3.down * dt * .35f;   // уходит в пол
            Place();
            if (rest > Buried) Remove();
        }

        /// <summary>
        /// Rotates by the accumulated angle about the tumble axis on top of the starting rotation.
        /// It then places the pivot Center below the body centre along the rotated up, so the
        /// centre stays at c.
        /// </summary>
        void Place()
        {
            var rot = Quaternion.AngleAxis(angle, axis) * baseRot;
            transform.SetPositionAndRotation(c - rot * Vector3.up * Center, rot);
        }

        /// <summary>
        /// The renderers are hidden at once, but the object is destroyed only 1.5 s later. The ink
        /// splash is a separate object and is not affected.
        /// </summary>
        void Burst()
        {
            if (PlayerTarget.Fx != null)
            {
                PlayerTarget.Fx.Impact(c, Vector3.up, 1.7f);
                PlayerTarget.Fx.Impact(c + Vector3.up * .3f, -flat, 1.1f);
            }
            InkSplash(c, Vector3.up, 40, 9f);
            LanlerixSfx.Play("explosion", c, 0.9f, 1.25f);
            if (PlayerTarget.CameraFx != null) PlayerTarget.CameraFx.AddShake(.12f);
            Hide();
            Destroy(gameObject, 1.5f);
        }

        /// <summary>
        /// For the first 0.55 s the body blackens and shakes, with the shake shrinking as t rises.
        /// From 0.95 s it squashes over 0.55 s and is hidden at the end.
        /// </summary>
        void Ash(float dt)
        {
            float t = Mathf.Clamp01(age / 0.55f);
            Tint(new Color(0.02f, 0.02f, 0.02f), t);
            if (age < 0.55f)
            {
                // тело дрожит и чернеет
                transform.rotation = baseRot * Quaternion.Euler(
                    Mathf.Sin(age * 60f) * 4f * (1f - t), 0f, Mathf.Cos(age * 47f) * 4f * (1f - t));
            }
            if (age < 0.95f) return;

            // At age 1.225 s, k = 0.5 and e = 0.25. Height scales to 0.7575 and width to 1.0625.
            float k = Mathf.Clamp01((age - 0.95f) / 0.55f);
            // Settled serves here only as a one-time latch for the puff, sound and flame stop.
            if (!settled)
            {
                settled = true;
                InkSplash(c, Vector3.up, boss ? 60 : 34, 3.5f, 0.5f);
                if (PlayerTarget.Fx != null) PlayerTarget.Fx.Impact(transform.position + Vector3.up * .15f, Vector3.up, boss ? 1.6f : 1f);
                LanlerixSfx.Play("cloth", c, 0.9f, 0.6f);
                if (burnFx != null) burnFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            float e = k * k;
            transform.localScale = new Vector3(startScale.x * (1f + .25f * e), startScale.y * Mathf.Lerp(1f, .03f, e), startScale.z * (1f + .25f * e));
            if (k >= 1f && !gone) { Hide(); Destroy(gameObject, 1.5f); }
        }

        /// <summary>
        /// Drop moves the transform directly rather than through c and Place. CaptureColors is
        /// never called for this style, so Tint never colours it.
        /// </summary>
        void Drop(float dt)
        {
            // прокрутка: обороты гаснут за полсекунды, дальше просто лежит
            float k = Mathf.Clamp01(age / .5f);
            // The spin fades with the square of the remaining fraction. At 0.25 s it is a quarter
            // of the full rate, and at 0.5 s it is zero.
            float s = spin * (1f - k) * (1f - k);
            transform.Rotate(Vector3.up, s * dt, Space.World);
            vel = Vector3.MoveTowards(vel, Vector3.zero, 9f * dt);
            if (vel.sqrMagnitude > .01f && !Solid(transform.position + Vector3.up * Center, vel.normalized, vel.magnitude * dt + .45f, out _))
                transform.position += vel * dt;
            // The body starts sinking at 4 s and is destroyed at 6.5 s.
            if (age > 4f) transform.position += Vector3.down * dt * .6f;
            if (age > 6.5f) Remove();
        }

        void CaptureColors()
        {
            baseColors = new Color[rends.Length];
            for (int i = 0; i < rends.Length; i++)
            {
                var m = rends[i] != null ? rends[i].sharedMaterial : null;
                // Materials without _BaseColor are recorded as gray.
                baseColors[i] = m != null && m.HasProperty("_BaseColor") ? m.GetColor("_BaseColor") : Color.gray;
            }
        }

        /// <summary>
        /// Blends each renderer from its captured colour toward the target, keeping the original
        /// alpha. It writes through a property block, so shared materials stay unchanged. Particle
        /// renderers are skipped, so flames keep their colours.
        /// </summary>
        void Tint(Color to, float k)
        {
            if (baseColors == null) return;
            for (int i = 0; i < rends.Length; i++)
            {
                if (rends[i] == null || rends[i] is ParticleSystemRenderer) continue;
                rends[i].GetPropertyBlock(block);
                block.SetColor("_BaseColor", Color.Lerp(baseColors[i], new Color(to.r, to.g, to.b, baseColors[i].a), k));
                rends[i].SetPropertyBlock(block);
            }
        }

        void Thud(float shake)
        {
            LanlerixSfx.Play("punch_heavy", c, 0.8f, .6f);
            // The shake fades linearly to zero at 14 units from the player. With no player the
            // distance is taken as 10, which keeps about 29% of the shake.
            float d = PlayerTarget.Transform != null ? Vector3.Distance(PlayerTarget.Transform.position, c) : 10f;
            if (PlayerTarget.CameraFx != null) PlayerTarget.CameraFx.AddShake(shake * Mathf.Clamp01(1f - d / 14f));
        }

        /// <summary>
        /// Only non-particle renderers are disabled. Burn particles stop emitting but the ones
        /// already alive finish.
        /// </summary>
        void Hide()
        {
            gone = true;
            foreach (var r in rends)
                if (r != null && !(r is ParticleSystemRenderer)) r.enabled = false;
            foreach (var l in GetComponentsInChildren<Light>()) l.enabled = false;
            if (burnFx != null) burnFx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        void Remove()
        {
            gone = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Sphere-casts with radius 0.3 and returns the nearest wall hit. It skips hits at zero
        /// distance and surfaces facing upward more than 0.6, so floors and slopes do not count as
        /// walls.
        /// </summary>
        bool Solid(Vector3 from, Vector3 dir, float dist, out RaycastHit best)
        {
            best = default; bool found = false;
            foreach (var h in Physics.SphereCastAll(from, .3f, dir, dist, ~0, QueryTriggerInteraction.Ignore))
            {
                if (Skip(h.collider) || h.distance <= 0f || h.normal.y > .6f) continue;
                if (!found || h.distance < best.distance) { best = h; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Casts down from 1.5 above the point and keeps the highest hit whose normal is at least
        /// 0.4 upward. With no such hit it returns 50 below the point.
        /// </summary>
        float GroundY(Vector3 p)
        {
            float best = p.y - 50f;
            foreach (var h in Physics.RaycastAll(p + Vector3.up * 1.5f, Vector3.down, 60f, ~0, QueryTriggerInteraction.Ignore))
            {
                if (Skip(h.collider) || h.normal.y < .4f || h.point.y <= best) continue;
                best = h.point.y;
            }
            return best;
        }

        /// <summary>
        /// Ignores the dying body's own colliders, the player, and anything with a damageable
        /// parent, so the corpse never collides with characters.
        /// </summary>
        bool Skip(Collider col)
        {
            if (col.transform.IsChildOf(transform)) return true;
            if (PlayerTarget.Transform != null && col.transform.IsChildOf(PlayerTarget.Transform)) return true;
            return col.GetComponentInParent<IDamageable>() != null;
        }
    }
}
