/*
 * Builds and drives the fire effects around a fighting character. Build runs once from Awake and
 * creates a separate root holding particle systems and two fist trails. After that, LateUpdate
 * calls Tick every frame to emit body flames, embers, smoke, running sparks, a dash wake and fist
 * fire. Those rates are scaled by heat, camera blend and attack state. Combat and movement events
 * are subscribed in OnEnable and removed in OnDisable; they trigger one-shot bursts for hits,
 * kills, attack starts, dashes, landings and slams, mostly through Impact and the FireFx helpers.
 * Continuous emission goes through Emit, which keeps a fractional carry per stream, and the root
 * is destroyed in OnDestroy because it is not a child of this object.
 */
using System;
using Lanlerix.Combat;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.Rendering;

namespace Lanlerix.Vfx
{
    /// <summary>Огонь, искры и угли. Системы частиц создаются в рантайме
    ///          в отдельном скрытом корне.
    ///
    ///          Пламя идёт с точек тела, кулаков и головы; угли — с тела,
    ///          плюс искры при беге. Третье и первое лицо — по
    ///          <see cref="ZhdanCameraMode.Blend"/>. Вспышки света —
    ///          <see cref="ZhdanFireLight"/>.</summary>
    [DefaultExecutionOrder(80)]
    public class ZhdanFireVfx : MonoBehaviour
    {
        /// <summary>
        /// Used only in the first-person fallback of FistPos, when the fist has no mesh renderer.
        /// The flame point is the joint moved this far along −up, scaled by the absolute lossy Y
        /// scale, so 0.09 at scale 2 gives 0.18 m.
        /// </summary>
        [Tooltip("Смещение центра кулака от сустава вдоль руки, м (для FP_Fist: кусок висит вдоль −Y)")]
        public float fpFistCenter = 0.09f;

        /// <summary>
        /// If left empty, this and the three links below are found with GetComponentInParent in
        /// Awake. Movement supplies velocity, grounding and dash state, and its events trigger
        /// slam, landing and dash bursts.
        /// </summary>
        [Header("Связи")]
        public ZhdanMovement movement;

        public ZhdanCombat combat;
        /// <summary>
        /// Only Fuel01 is read. Without fuel, Heat stays at 1 unless heatOverride is set.
        /// </summary>
        public ZhdanFuel fuel;
        /// <summary>
        /// Blend above 0.5 selects third-person bones and sizes. The raw Blend also scales body
        /// fire, so body emission fades as it drops toward zero. Without this link, body fire runs
        /// at full and the fists take the first-person path.
        /// </summary>
        public ZhdanCameraMode cameraMode;

        /// <summary>
        /// Used when ThirdPerson is false, or when the matching hand bone is null.
        /// </summary>
        [Header("Кулаки от первого лица (куски FP_Fist или кубы)")]
        public Transform fpFistLeft;
        public Transform fpFistRight;
        /// <summary>
        /// Picked by BodyPoint with a weighted random choice. An empty array turns off all body
        /// fire in Tick.
        /// </summary>
        [Tooltip("Откуда идёт огонь с тела: грудь, плечи, предплечья, голова")]
        public Transform[] bodyPoints = new Transform[0];
        /// <summary>
        /// Missing entries count as weight 1, so this array may be shorter than bodyPoints.
        /// </summary>
        [Tooltip("Вес каждой точки тела (сколько огня с неё)")]
        public float[] bodyWeights = new float[0];

        /// <summary>
        /// Third-person flame sources for the fists; the negative up axis of each bone is taken as
        /// the direction along the arm.
        /// </summary>
        [Header("Кости модели (третье лицо)")]
        public Transform handLeft;

        public Transform handRight;
        /// <summary>
        /// Head flames also need Heat above 0.6.
        /// </summary>
        public Transform head;

        /// <summary>
        /// Body, hit and trail gradients run hot → ember → deep; smoke and scorch use soot only.
        /// </summary>
        [Header("Цвет (палитра style bible)")]
        public Color hot = new Color32(0xFF, 0xD1, 0x66, 0xFF);

        public Color ember = new Color32(0xFF, 0x7A, 0x18, 0xFF);
        public Color deep = new Color32(0xC2, 0x4E, 0x00, 0xFF);
        public Color soot = new Color32(0x3A, 0x34, 0x30, 0xFF);

        /// <summary>
        /// Lower bound of Heat, since Heat = Lerp(minHeat, 1, fuel). With 0.2 and half fuel, Heat
        /// is 0.6.
        /// </summary>
        [Header("Сила")]
        [Tooltip("Огонь при пустом топливе (доля от полного)")]
        [Range(0f, 1f)] public float minHeat = 0.2f;

        /// <summary>
        /// Any value from 0 up replaces fuel in the same Lerp; −1 leaves fuel in control.
        /// </summary>
        [Tooltip("Если ≥ 0 — топливо для эффектов задано вручную (проверка стадий)")]
        [Range(-1f, 1f)] public float heatOverride = -1f;

        /// <summary>
        /// Scaled by Heat squared and by camera blend, so at Heat 0.6 the rate is 90 × 0.36 = 32.4
        /// per second.
        /// </summary>
        [Tooltip("Языков пламени с тела в секунду при полном топливе")]
        public float bodyFlameRate = 90f;

        /// <summary>
        /// Scaled linearly by Heat and by camera blend.
        /// </summary>
        [Tooltip("Углей с тела в секунду при полном топливе")]
        public float bodyEmberRate = 45f;

        /// <summary>
        /// Per fist, multiplied by Lerp(0.5, 1, Heat), by 1 + 4 × charge and by 2.5 while dashing.
        /// The fist of an active attack triples it.
        /// </summary>
        [Tooltip("Пламени с кулака в секунду")]
        public float fistFlameRate = 70f;

        /// <summary>
        /// The effective rate is this × (Heat − 0.3) per meter, so 3 at Heat 1 gives 2.1 sparks per
        /// meter.
        /// </summary>
        [Tooltip("Искр за метр бега (от стадии «Головня»)")]
        public float runSparksPerMeter = 3f;

        /// <summary>
        /// Both grow by up to 90% with charge.
        /// </summary>
        [Tooltip("Размер пламени на кулаках в первом и третьем лице")]
        public float fistSizeFirst = 2.8f, fistSizeThird = 3.4f;

        /// <summary>
        /// Scales the large fire bursts, the dash wake and the slam splash.
        /// </summary>
        [Tooltip("Общий размер огненных шаров попаданий, тарана, слэма")]
        public float blastScale = 1f;

        [Header("Материалы")]
        public Material flameFlipbook, smallFlameFlipbook, tongues, sparks, smoke, burst, trace, rings, scorch;

        /// <summary>Текущий огонь тела: minHeat–1.</summary>
        public float Heat { get; private set; }

        /// <summary>
        /// Created in Build under fxRoot. The hit systems also serve as shared pools for continuous
        /// streams from Tick.
        /// </summary>
        ParticleSystem flames, fistFlames, embers, smokeSys;
        ParticleSystem hitBurst, hitTongues, hitSparks, hitSmoke, hitFire, ring, scorchSys;
        /// <summary>
        /// Moved to the fist positions every Tick. They emit only during active fist attacks and
        /// the start of heavy recovery.
        /// </summary>
        TrailRenderer trailL, trailR;

        /// <summary>
        /// Fractional carry for each continuous stream in Emit. The three fist carries are shared
        /// by both fists within a frame.
        /// </summary>
        float accFlame, accEmber, accSmoke, accFist, accRun, accDash, accFistEmber, accHead, accLick, accFistLick;
        /// <summary>
        /// Position at the previous Tick, used to measure distance run.
        /// </summary>
        Vector3 lastPos;
        /// <summary>
        /// Keeps Build from running twice and keeps Tick and Impact from running before it.
        /// </summary>
        bool built;
        ZhdanFireLight fireLight;
        Transform fxRoot;

        /// <summary>Корень всех систем эффектов.</summary>
        public Transform FxRoot => fxRoot;

        /// <summary>
        /// Awake runs before OnEnable on the same object, so links are resolved before events are
        /// subscribed.
        /// </summary>
        void Awake()
        {
            if (movement == null) movement = GetComponentInParent<ZhdanMovement>();
            if (combat == null) combat = GetComponentInParent<ZhdanCombat>();
            if (fuel == null) fuel = GetComponentInParent<ZhdanFuel>();
            if (cameraMode == null) cameraMode = GetComponentInParent<ZhdanCameraMode>();
            // Looked up on this object only, not on parents.
            if (fireLight == null) fireLight = GetComponent<ZhdanFireLight>();
            Build();
        }

        void OnEnable()
        {
            if (combat != null)
            {
                combat.onHit.AddListener(OnHit);
                combat.onAttackStart.AddListener(OnAttackStart);
                combat.onKill.AddListener(OnKill);
            }

            if (movement != null)
            {
                movement.onSlamLand.AddListener(OnSlamLand);
                movement.onLand.AddListener(OnLand);
                movement.onDash.AddListener(OnDash);
            }

            // Reset here so that a move made while disabled is not counted as running distance on
            // the next Tick.
            lastPos = transform.position;
        }

        /// <summary>
        /// Removes exactly the listeners added in OnEnable, so repeated enable and disable cycles
        /// do not stack handlers.
        /// </summary>
        void OnDisable()
        {
            if (combat != null)
            {
                combat.onHit.RemoveListener(OnHit);
                combat.onAttackStart.RemoveListener(OnAttackStart);
                combat.onKill.RemoveListener(OnKill);
            }

            if (movement != null)
            {
                movement.onSlamLand.RemoveListener(OnSlamLand);
                movement.onLand.RemoveListener(OnLand);
                movement.onDash.RemoveListener(OnDash);
            }
        }

        public void Build()
        {
            // Callable from outside, but only the first call builds anything.
            if (built) return;
            built = true;

            // The root has no parent, so the systems do not move or get destroyed with the
            // character; OnDestroy removes it.
            var root = new GameObject("FireFX").transform;
            root.SetParent(null, false);
            // DontSave keeps these runtime objects out of saved scenes.
            root.gameObject.hideFlags = HideFlags.DontSave;
            fxRoot = root;

            // Shared color keys: hot at the start, ember at 0.2, deep at the end of life.
            var cols = new[] { hot, ember, deep };
            var cpos = new[] { 0f, 0.2f, 1f };

            // ===== Тело =====

            // Языки, вьющиеся вверх.
            flames = FireFx.Create("BodyFlames", root, flameFlipbook, 400);
            // World simulation space: emitted particles stay where they were placed instead of
            // following the character.
            FireFx.Main(flames, new Vector2(0.45f, 0.8f), Vector2.zero, new Vector2(0.4f, 0.75f),
                -0.05f, ParticleSystemSimulationSpace.World, null);
            FireFx.Sheet(flames, 16, 4, true, 1);
            FireFx.Colors(flames, cols, cpos, new[] { 0f, 1f, 1f, 0f }, new[] { 0f, 0.1f, 0.6f, 1f });
            FireFx.Size(flames, new[] { 0.55f, 1.1f, 0.6f });
            FireFx.Rise(flames, 1.5f, ParticleSystemSimulationSpace.World);
            FireFx.Noise(flames, 0.35f, 1.2f);

            // Пламя на кулаках.
            fistFlames = FireFx.Create("FistFlames", root, smallFlameFlipbook, 300);
            // Tick feeds this from both fists every frame, with size set per particle.
            FireFx.Main(fistFlames, new Vector2(0.18f, 0.32f), Vector2.zero, new Vector2(0.07f, 0.13f),
                0f, ParticleSystemSimulationSpace.World, null);
            FireFx.Sheet(fistFlames, 16, 4, true, 1);
            FireFx.Colors(fistFlames, cols, cpos, new[] { 0f, 1f, 1f, 0f }, new[] { 0f, 0.1f, 0.6f, 1f });
            FireFx.Size(fistFlames, new[] { 0.7f, 1f, 0.3f });
            FireFx.Rise(fistFlames, 0.9f, ParticleSystemSimulationSpace.World);

            // Угли: подлетают и остывают от горячего к тёмному.
            embers = FireFx.Create("Embers", root, sparks, 400);
            // Also receives running sparks and charged-fist embers from Tick.
            FireFx.Main(embers, new Vector2(0.5f, 1.2f), Vector2.zero, new Vector2(0.025f, 0.06f),
                -0.1f, ParticleSystemSimulationSpace.World, null);
            FireFx.RandomRotation(embers);
            FireFx.Sheet(embers, 4, 2, false, 1);
            FireFx.Colors(embers, new[] { hot, ember, deep }, new[] { 0f, .5f, 1f }, new[] { 1f, 1f, 0f },
                new[] { 0f, 0.7f, 1f });
            FireFx.Noise(embers, 0.6f, 2f);
            FireFx.Drag(embers, 0.6f, true);

            // Дым — редкий, тёмный.
            smokeSys = FireFx.Create("Smoke", root, smoke, 160);
            // Fed only above Heat 0.75, so at lower heat there is no body smoke.
            FireFx.Main(smokeSys, new Vector2(0.9f, 1.4f), Vector2.zero, new Vector2(0.5f, 1f),
                -0.03f, ParticleSystemSimulationSpace.World, null);
            FireFx.RandomRotation(smokeSys);
            FireFx.Sheet(smokeSys, 8, 8, true, 1);
            FireFx.Colors(smokeSys, new[] { soot, soot }, new[] { 0f, 1f }, new[] { 0f, 0.35f, 0f },
                new[] { 0f, .2f, 1f });
            FireFx.Size(smokeSys, new[] { 0.6f, 1.4f, 2f });
            FireFx.Rise(smokeSys, 0.8f, ParticleSystemSimulationSpace.World);
            FireFx.Drag(smokeSys, 1.5f, true);

            // ===== Попадания =====

            hitBurst = FireFx.Create("HitBurst", root, burst, 30);
            // The systems below receive the one-shot bursts from Impact, OnKill, OnAttackStart and
            // SlamFx.
            FireFx.Main(hitBurst, new Vector2(0.09f, 0.14f), Vector2.zero, new Vector2(1.1f, 1.5f), 0f,
                ParticleSystemSimulationSpace.World, null, true);
            FireFx.RandomRotation(hitBurst);
            FireFx.Sheet(hitBurst, 3, 2, false, 1);
            FireFx.Colors(hitBurst, new[] { hot, ember }, new[] { 0f, 0.3f }, new[] { 1f, 0f },
                new[] { 0.4f, 1f });
            FireFx.Size(hitBurst, new[] { 0.6f, 1.3f });

            // Also receives body licks and fist licks from Tick.
            hitTongues = FireFx.Create("HitTongues", root, tongues, 300);
            FireFx.Main(hitTongues, new Vector2(0.25f, 0.45f), Vector2.zero, new Vector2(0.35f, 0.65f),
                -0.2f, ParticleSystemSimulationSpace.World, null, true);
            FireFx.Sheet(hitTongues, 3, 2, false, 1);
            FireFx.Colors(hitTongues, cols, cpos, new[] { 1f, 0.9f, 0f }, new[] { 0f, 0.5f, 1f });
            FireFx.Size(hitTongues, new[] { 0.8f, 1.2f, 0.4f });
            FireFx.Drag(hitTongues, 4f, true);

            // Also carries the dash wake in Tick and the floor splash in SlamFx.
            hitFire = FireFx.Create("HitFire", root, flameFlipbook, 400);
            FireFx.Main(hitFire, new Vector2(0.45f, 0.75f), Vector2.zero, new Vector2(0.7f, 1.2f),
                -0.1f, ParticleSystemSimulationSpace.World, null, true);
            FireFx.Sheet(hitFire, 16, 4, true, 1);
            FireFx.Colors(hitFire, cols, cpos, new[] { 0f, 1f, 1f, 0f }, new[] { 0f, 0.06f, 0.6f, 1f });
            FireFx.Size(hitFire, new[] { 0.5f, 1.15f, 0.8f });
            FireFx.Rise(hitFire, 2f, ParticleSystemSimulationSpace.World);
            FireFx.SlowDown(hitFire);

            hitSparks = FireFx.Create("HitSparks", root, sparks, 400);
            FireFx.Main(hitSparks, new Vector2(0.25f, 0.6f), Vector2.zero, new Vector2(0.03f, 0.07f),
                1.2f, ParticleSystemSimulationSpace.World, null, true);
            FireFx.Sheet(hitSparks, 4, 2, false, 1);
            FireFx.Colors(hitSparks, new[] { hot, ember }, new[] { 0f, 1f }, new[] { 1f, 1f, 0f },
                new[] { 0f, 0.6f, 1f });
            FireFx.Stretch(hitSparks, 0.04f, 2f);
            FireFx.Drag(hitSparks, 1.5f, true);

            hitSmoke = FireFx.Create("HitSmoke", root, smoke, 80);
            FireFx.Main(hitSmoke, new Vector2(0.8f, 1.4f), Vector2.zero, new Vector2(0.6f, 1f),
                -0.02f, ParticleSystemSimulationSpace.World, null, true);
            FireFx.RandomRotation(hitSmoke);
            FireFx.Sheet(hitSmoke, 8, 8, true, 1);
            FireFx.Colors(hitSmoke, new[] { soot, soot }, new[] { 0f, 1f }, new[] { 0f, 0.45f, 0f },
                new[] { 0f, .15f, 1f });
            FireFx.Size(hitSmoke, new[] { 0.5f, 1.3f, 1.8f });
            FireFx.Drag(hitSmoke, 3f, true);

            // Кольцо тарана: кадр листа выбирается случайно.
            ring = FireFx.Create("SlamRing", root, rings, 10);
            // The only emitter is SlamFx, which passes startSize from the wave radius; the size
            // curve then grows it.
            FireFx.Main(ring, new Vector2(0.4f, 0.4f), Vector2.zero, Vector2.one, 0f,
                ParticleSystemSimulationSpace.World, null, true);
            FireFx.RandomRotation(ring);
            FireFx.Sheet(ring, 2, 2, false, 1);
            FireFx.Colors(ring, new[] { hot, ember, deep }, cpos, new[] { 1f, 0.8f, 0f },
                new[] { 0f, 0.5f, 1f });
            FireFx.Size(ring, new[] { 0.15f, 0.85f, 1f });
            FireFx.Flat(ring);
            // The start frame is set per particle as a random value between 0 and 2.99.
            var rs = ring.textureSheetAnimation;
            rs.startFrame = new(0f, 2.99f);

            // Подпалины на полу, рисуются поверх остального.
            scorchSys = FireFx.Create("Scorch", root, scorch, 12);
            // Only SlamFx emits here, with a random rotation and size radius × 1.3.
            FireFx.Main(scorchSys, new Vector2(7f, 7f), Vector2.zero, Vector2.one, 0f,
                ParticleSystemSimulationSpace.World, null);
            FireFx.Sheet(scorchSys, 2, 2, false, 1);
            var ss = scorchSys.textureSheetAnimation;
            ss.startFrame = new(0f, 2.99f);
            FireFx.Colors(scorchSys, new[] { soot, soot }, new[] { 0f, 1f }, new[] { 0f, .9f, .9f, 0f },
                new[] { 0f, .03f, 0.7f, 1f });
            FireFx.Flat(scorchSys);
            scorchSys.GetComponent<ParticleSystemRenderer>().sortingFudge = 10f;

            // Включаем всё постоянное.
            foreach (var ps in new[]
                     {
                         flames, fistFlames, embers, smokeSys,
                         hitBurst, hitTongues, hitFire, hitSparks, hitSmoke, ring, scorchSys
                     })
                ps.Play();

            // След: горячий → тёмный, сжимается.
            trailL = MakeTrail("TrailL", root);
            // One trail per fist; Tick chooses between them by side.
            trailR = MakeTrail("TrailR", root);
        }

        /// <summary>
        /// Each trail lasts 0.12 s, narrows to zero width and fades from hot to deep. It starts
        /// with emitting off.
        /// </summary>
        TrailRenderer MakeTrail(string name, Transform root)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root, false);
            var tr = go.AddComponent<TrailRenderer>();
            tr.sharedMaterial = trace;
            tr.time = 0.12f;
            tr.minVertexDistance = 0.02f;
            tr.textureMode = LineTextureMode.Stretch;
            tr.shadowCastingMode = ShadowCastingMode.Off;
            tr.receiveShadows = false;
            tr.widthCurve = new(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(hot, 0f), new GradientColorKey(ember, 0.4f), new GradientColorKey(deep, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            tr.colorGradient = g;
            // Tick turns emitting on only while a fist strikes.
            tr.emitting = false;
            return tr;
        }

        void OnDestroy()
        {
            // The root is a separate scene object, so it must be removed here. Destroy is not
            // allowed outside play mode, so edit mode uses DestroyImmediate.
            if (fxRoot == null) return;
            if (Application.isPlaying) Destroy(fxRoot.gameObject);
            else DestroyImmediate(fxRoot.gameObject);
        }

        /// <summary>
        /// A null cameraMode counts as first person.
        /// </summary>
        bool ThirdPerson => cameraMode != null && cameraMode.Blend > 0.5f;

        /// <summary>
        /// Returns the flame origin for one fist, and through along, the direction along the arm.
        /// Third person uses the hand bone; otherwise the first-person fist object is used.
        /// </summary>
        Vector3 FistPos(bool right, out Vector3 along)
        {
            along = transform.forward;
            if (ThirdPerson)
            {
                var bone = right ? handRight : handLeft;
                if (bone != null)
                {
                    along = -bone.up;
                    return bone.position;
                }
            }

            var fist = right ? fpFistRight : fpFistLeft;
            // With neither bone nor first-person fist, the origin falls back to one meter above
            // this object.
            if (fist == null)
                return transform.position + Vector3.up;
            // Пламя — по мешу кулака: центр его границ и направление к нему
            // от сустава. Если мешей нет, берётся смещение вдоль −Y.
            var rend = right ? fpRendRight : fpRendLeft;
            // The renderer is cached per side. If none is found, the search repeats on the next
            // call.
            if (rend == null)
            {
                // Takes the first mesh or skinned mesh renderer in the fist hierarchy, so other
                // renderer types are passed over.
                foreach (var r in fist.GetComponentsInChildren<Renderer>())
                    if (r is MeshRenderer || r is SkinnedMeshRenderer) { rend = r; break; }
                if (right) fpRendRight = rend; else fpRendLeft = rend;
            }
            if (rend != null)
            {
                var c = rend.bounds.center;
                var d = c - fist.position;
                // If the bounds center lies on the joint (within 1 mm), −up is used instead of a
                // zero direction.
                along = d.sqrMagnitude > 1e-6f ? d.normalized : -fist.up;
                return c;
            }
            along = -fist.up;
            return fist.position + along * fpFistCenter * Mathf.Abs(fist.lossyScale.y);
        }

        /// <summary>
        /// Per-side cache filled by FistPos.
        /// </summary>
        Renderer fpRendLeft, fpRendRight;

        /// <summary>
        /// LateUpdate runs after every Update, so state changed in Update this frame is already
        /// visible here.
        /// </summary>
        void LateUpdate() => Tick(Time.deltaTime);

        /// <summary>
        /// Public so a caller can drive it with its own step. Rate-based streams scale with dt,
        /// while running sparks and the dash wake depend only on the distance moved.
        /// </summary>
        public void Tick(float dt)
        {
            if (!built) return;

            if (heatOverride >= 0f) Heat = Mathf.Lerp(minHeat, 1f, heatOverride);
            else Heat = fuel != null ? Mathf.Lerp(minHeat, 1f, fuel.Fuel01) : 1f;

            // tp is the raw camera blend, or 1 without a camera mode.
            float tp = cameraMode != null ? cameraMode.Blend : 1f;

            // На земле скорость вниз огню не передаётся.
            Vector3 vel = movement != null ? movement.Velocity : Vector3.zero;
            // Only the downward component is cleared; upward and sideways velocity still carry
            // into the particles.
            if (movement != null && movement.IsGrounded && vel.y < 0f) vel.y = 0f;

            var kind = combat != null ? combat.CurrentAttack : AttackKind.None;
            var phase = combat != null ? combat.Phase : AttackPhase.Idle;
            // Charge is read only while charging; in every other phase it is 0.
            float charge = combat != null && phase == AttackPhase.Charging ? combat.Charge01 : 0f;
            bool dash = movement != null && movement.IsDashing;

            // ===== Огонь тела =====
            if (tp > 0.01f && bodyPoints.Length > 0)
            {
                // Flames and licks scale with Heat squared but embers only linearly, so low fuel
                // thins the flames faster than the embers.
                float h2 = Heat * Heat;
                Emit(flames, ref accFlame, bodyFlameRate * h2 * tp * dt,
                    () => BodyPoint(0.12f), vel * 0.9f, 0.4f, 1f);
                Emit(hitTongues, ref accLick, bodyFlameRate * 0.35f * h2 * tp * dt,
                    () => BodyPoint(0.12f), vel * 0.9f + Vector3.up * 2.5f, 0.6f, 0.9f);
                Emit(embers, ref accEmber, bodyEmberRate * Heat * tp * dt,
                    () => BodyPoint(0.1f), vel * 0.6f + Vector3.up * 1.2f, 1.2f, 1f);
                // Smoke appears only above 0.75. The rate 7 × (Heat − 0.7) / 0.3 per second gives
                // about 1.2 at 0.75 and 7 at full heat.
                if (Heat > 0.75f)
                    Emit(smokeSys, ref accSmoke, 7f * (Heat - 0.7f) / 0.3f * tp * dt,
                        () => BodyPoint(0.15f) + Vector3.up * 0.25f, vel * 0.5f, 0.3f, 1f);

                // Head flames share the body flame system but keep their own carry.
                if (head != null && Heat > 0.6f)
                    Emit(flames, ref accHead, 18f * Heat * tp * dt,
                        () => head.position + head.up * 0.12f + UnityEngine.Random.insideUnitSphere * 0.06f,
                        vel * 0.95f, 0.2f, 0.7f);
            }

            // ===== Бег =====
            // Дистанция за кадр — число искр не зависит от FPS.
            var dp = transform.position - lastPos;
            // Updated every Tick, even when no sparks are emitted, so distance never piles up
            // across frames.
            lastPos = transform.position;
            float d = dp.magnitude;
            // Слишком длинный скачок — телепорт: искры его не считают.
            if (d > 5f) d = 0f;
            // Искры по бегу — при достаточном огне и на земле.
            if (Heat > 0.35f && movement != null && movement.IsGrounded && tp > 0.5f)
                Emit(embers, ref accRun, runSparksPerMeter * (Heat - 0.3f) * d,
                    () => transform.position + Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f)
                          + UnityEngine.Random.insideUnitSphere * 0.2f,
                    Vector3.up * 1.5f, 1.5f, 1f);

            // В рывке — огненный шлейф позади.
            if (dash || kind == AttackKind.DashStrike)
            {
                // The wake shows only when the camera blend is above 0.3. It emits 5 particles per
                // meter moved, thrown opposite to velocity; with zero velocity it gets no push.
                if (tp > 0.3f)
                {
                    Emit(hitFire, ref accDash, 5f * d,
                        () => transform.position + Vector3.up * UnityEngine.Random.Range(0.4f, 1.5f)
                              + UnityEngine.Random.insideUnitSphere * 0.3f,
                        -vel.normalized * 2f, 1.5f, blastScale);
                }
            }

            // ===== Кулаки =====
            float fr = fistFlameRate * Mathf.Lerp(0.5f, 1f, Heat)
                       * (1f + 4f * charge) * (dash ? 2.5f : 1f);
            // Example: Heat 1, charge 1 and no dash give fr = 70 × 1 × 5 = 350 per second, and
            // size grows by 1.9×.
            float size = (ThirdPerson ? fistSizeThird : fistSizeFirst) * (1f + 0.9f * charge);

            for (int i = 0; i < 2; i++)
            {
                bool right = i == 1;
                var pos = FistPos(right, out _);

                // A fist counts as active only in the Active phase of an attack that uses it, per
                // UsesFist.
                bool active = phase == AttackPhase.Active && UsesFist(kind, right);
                float amt = fr * (active ? 3f : 1f) * dt;

                // Flames start slightly below the fist point, lower for larger sizes.
                var baseP = pos - Vector3.up * 0.035f * size;
                Emit(fistFlames, ref accFist, amt,
                    () => baseP + UnityEngine.Random.insideUnitSphere * 0.03f * size, vel, 0.25f, size);

                // Licks always burn in third person. In first person, they burn only while
                // striking or when charge is past 0.2.
                bool burn = ThirdPerson || active || charge > 0.2f;
                float lsz = (ThirdPerson ? 0.3f : 0.15f) * size;
                if (burn)
                    Emit(hitTongues, ref accFistLick, amt * (ThirdPerson ? 0.3f : 0.2f),
                        () => baseP + UnityEngine.Random.insideUnitSphere * 0.03f * size,
                        vel + Vector3.up * 1.8f, 0.4f, lsz);
                // Fist embers run from 20 per second at charge 0 to 80 at full charge.
                if (charge > 0.2f || active)
                    Emit(embers, ref accFistEmber, (20f + 60f * charge) * dt,
                        () => pos + UnityEngine.Random.insideUnitSphere * 0.06f,
                        vel + Vector3.up * 0.8f, 1.5f, 0.8f);

                var tr = right ? trailR : trailL;
                tr.widthMultiplier = ThirdPerson ? 0.5f : 0.24f;
                bool was = tr.emitting;
                // Also lit for the first quarter of heavy recovery, so the end of the swing still
                // leaves a trail.
                tr.emitting = active || (kind == AttackKind.Heavy && phase == AttackPhase.Recovery
                                         && combat.PhaseProgress < 0.25f);
                // Clearing on switch-on drops old points, so no streak is drawn from where the
                // trail last stopped.
                if (!was && tr.emitting) tr.Clear();
                tr.transform.position = pos;
            }
        }

        /// <summary>
        /// Light1 uses the left fist, DashStrike both, None neither, and every other kind the
        /// right.
        /// </summary>
        static bool UsesFist(AttackKind k, bool right) => k switch
        {
            AttackKind.Light1 => !right,
            AttackKind.DashStrike => true,
            AttackKind.None => false,
            _ => right,
        };

        /// <summary>
        /// Weighted random choice. With weights 2, 1, 1 the total is 4; a roll of 0.6 gives r =
        /// 2.4, minus 2 leaves 0.4, minus 1 gives −0.6, so the second point is used.
        /// </summary>
        Vector3 BodyPoint(float jitter)
        {
            float total = 0f;
            for (int i = 0; i < bodyPoints.Length; i++) total += W(i);

            float r = UnityEngine.Random.value * total;
            for (int i = 0; i < bodyPoints.Length; i++)
            {
                r -= W(i);
                // A null point is passed over. Since r only falls, the next non-null point is
                // taken.
                if (r <= 0f && bodyPoints[i] != null)
                    return bodyPoints[i].position + UnityEngine.Random.insideUnitSphere * jitter;
            }

            // Reached when no non-null point remains after the roll.
            return transform.position + Vector3.up * 1.2f;
        }

        /// <summary>
        /// Missing weights default to 1.
        /// </summary>
        float W(int i) => i < bodyWeights.Length ? bodyWeights[i] : 1f;

        /// <summary>
        /// Adds amount to the carry and emits its whole part, at most 64 per call; the rest waits
        /// for later frames. Example: a carry of 1.44 emits one and keeps 0.44, and 100 emits 64
        /// and keeps 36.
        /// </summary>
        static void Emit(ParticleSystem ps, ref float acc, float amount, Func<Vector3> at,
            Vector3 vel, float spread, float sizeMul)
        {
            acc += amount;
            if (acc < 1f) return;
            int n = Mathf.Min(64, (int)acc);
            acc -= n;

            // With applyShapeToPosition off, the position from the at callback is used as is.
            var p = new ParticleSystem.EmitParams { applyShapeToPosition = false };
            var baseSize = ps.main.startSize;
            for (int i = 0; i < n; i++)
            {
                p.position = at();
                p.velocity = vel + UnityEngine.Random.insideUnitSphere * spread;
                // Samples a random point in the start size range of the system, then multiplies it
                // by sizeMul.
                p.startSize = baseSize.Evaluate(0f, UnityEngine.Random.value) * sizeMul;
                ps.Emit(p, 1);
            }
        }

        /// <summary>
        /// Strength is the kind strength × Lerp(0.7, 1, Heat). A heavy hit at Heat 0.5 gives 1.6 ×
        /// 0.85 = 1.36.
        /// </summary>
        void OnHit(AttackKind kind)
        {
            var p = combat.LastHitPoint;
            var dir = combat.LastHitDirection;
            float k = Strength(kind) * Mathf.Lerp(0.7f, 1f, Heat);
            Impact(p, dir, k);
        }

        /// <summary>
        /// Counts for the kill burst are fixed and do not depend on attack kind or heat; only
        /// blastScale changes the fire size.
        /// </summary>
        void OnKill()
        {
            if (fireLight != null) fireLight.Flare(1.3f);
            var p = combat.LastHitPoint;
            // Взрыв в точке смерти.
            FireFx.Burst(hitFire, p, 18, Vector3.up * 6f, 5f, 0.8f, 1.4f * blastScale);
            // Separate bursts in each hit system layer tongues, sparks and smoke over the fire.
            FireFx.Burst(hitTongues, p, 20, Vector3.up * 5f, 6f, 0.7f, 1.5f);
            FireFx.Burst(hitSparks, p, 50, Vector3.up * 3f, 10f, 0.5f, 1f);
            FireFx.Burst(hitSmoke, p + Vector3.up * 0.5f, 6, Vector3.up * 1.5f, 1.2f, 1f, 1.6f);
        }

        /// <summary>
        /// Base burst strength per attack kind; unlisted kinds get 1.
        /// </summary>
        static float Strength(AttackKind k) => k switch
        {
            AttackKind.Light1 or AttackKind.Light2 => 0.7f,
            AttackKind.Light3 => 1f,
            AttackKind.Heavy => 1.6f,
            AttackKind.DashStrike => 1.5f,
            AttackKind.Uppercut => 1.2f,
            AttackKind.SlamWave => 0.6f,
            _ => 1f,
        };

        /// <summary>
        /// Public entry for a one-shot impact at p along dir with strength k. Counts grow with k:
        /// at k = 1.6 there are 16 fire, 22 tongue, 48 spark and 5 smoke particles.
        /// </summary>
        public void Impact(Vector3 p, Vector3 dir, float k)
        {
            if (!built) return;
            if (fireLight != null) fireLight.Flare(k);

            // A near-zero direction falls back to the forward axis of this object.
            dir = dir.sqrMagnitude > 0.001f ? dir.normalized : transform.forward;
            // Рядом с камерой — меньший шар, иначе он скрывает врага полностью.
            float bs = k * blastScale;
            var cam = Camera.main;
            if (cam != null)
            {
                float dist = Vector3.Distance(cam.transform.position, p);
                // At 1.1 m the scale is Lerp(0.35, 1, 0.5) = 0.675; from 2.2 m on there is no
                // reduction.
                if (dist < 2.2f)
                    bs *= Mathf.Lerp(0.35f, 1f, dist / 2.2f);
            }
            FireFx.Burst(hitBurst, p, 1, Vector3.zero, 0f, 0f, bs);
            FireFx.Burst(hitFire, p, Mathf.RoundToInt(10f * k), dir * 4f * k, 6f * bs, 0.4f, bs);
            FireFx.Burst(hitTongues, p, Mathf.RoundToInt(14f * k), dir * 3f * k, 8f * bs, 0.3f,
                         Mathf.Sqrt(bs) * 1.3f);
            FireFx.Burst(hitSparks, p, Mathf.RoundToInt(30f * k), dir * 6f, 11f * k, 0.4f, 1f);
            // At least one smoke puff, even for small k.
            FireFx.Burst(hitSmoke, p, Mathf.Max(1, Mathf.RoundToInt(3f * k)),
                         dir * 0.8f + Vector3.up * 0.8f, 0.8f, 1f, Mathf.Sqrt(bs) * 1.4f);
        }

        /// <summary>
        /// Only Uppercut and DashStrike get start effects; other kinds do nothing here.
        /// </summary>
        void OnAttackStart(AttackKind kind)
        {
            if (kind == AttackKind.Uppercut)
            {
                var pos = FistPos(true, out _);
                // Свечка из-под кулака.
                FireFx.Burst(hitFire, pos, 14, Vector3.up * 12f, 2.5f, 0.9f, 1.1f * blastScale);
                // The right fist is used, since UsesFist maps Uppercut to the right side.
                FireFx.Burst(hitTongues, pos, 16, Vector3.up * 10f, 3f, 0.9f, 1.4f);
                FireFx.Burst(hitSparks, pos, 26, Vector3.up * 9f, 4f, 0.8f, 1f);
            }
            else if (kind == AttackKind.DashStrike)
            {
                for (int i = 0; i < 2; i++)
                {
                    var pos = FistPos(i == 1, out _);
                    // Вспышка на кулаках в момент выхода; в первом лице — меньше.
                    FireFx.Burst(hitBurst, pos, 1, Vector3.zero, 0f, 0f,
                                 ThirdPerson ? 1f : 0.45f);
                    FireFx.Burst(hitSparks, pos, 10, movement != null ? movement.Velocity : Vector3.zero,
                                 3f, 0.3f, 1f);
                }
            }
        }

        /// <summary>
        /// Skipped in first person.
        /// </summary>
        void OnDash()
        {
            if (!ThirdPerson) return;
            // Рывок — огненный шлейф назад.
            var p = transform.position + Vector3.up * 1f;
            FireFx.Burst(hitFire, p, 8, -transform.forward * 3f, 2.5f, 0.2f, blastScale);
        }

        void OnLand(float impactSpeed)
        {
            // onLand passes the impact speed; the fall height is v²/2g.
            float height = impactSpeed * impactSpeed / (2f * movement.gravity);
            // Falls under 3 m give nothing. k rises from 0 at 3 m to 1 at 13 m, so 8 m gives 0.5
            // and 16 sparks. For instance, with gravity 20 and speed 12, height is 144 / 40 = 3.6
            // m.
            if (height < 3f) return;
            float k = Mathf.Clamp01((height - 3f) / 10f);
            FireFx.Burst(hitSparks, transform.position + Vector3.up * 0.1f,
                         Mathf.RoundToInt(6f + 20f * k), Vector3.up * 2f, 4f, 0.8f, 1f);
        }

        void OnSlamLand(float height) => SlamFx(height);

        /// <summary>
        /// Public so a slam can be shown without the movement event. The ring, floor splash, spark
        /// count and scorch all size from the wave radius, which is 3 without combat.
        /// </summary>
        public void SlamFx(float height)
        {
            if (fireLight != null) fireLight.Flare(1.6f);

            // Тот же расчёт, что и у волны: видимый всплеск = урон.
            float radius = combat != null ? combat.SlamWaveRadius(height) : 3f;

            // Taken from this object, not from the height or the hit data.
            var p = transform.position;

            // Кольцо: растёт до радиуса волны.
            var ep = new ParticleSystem.EmitParams
            {
                position = p + Vector3.up * 0.08f,
                velocity = Vector3.zero,
                startSize = radius * 2.2f, // диаметр ≈ радиус × 2.2
                applyShapeToPosition = false,
            };
            ring.Emit(ep, 1);

            // Всплеск у пола: пламя и языки в стороны, как от взрыва.
            int n = Mathf.RoundToInt(24f + radius * 7f);
            // n = round(24 + 7 × radius), for example 45 when the radius is 3.
            for (int i = 0; i < n; i++)
            {
                // Each particle gets its own slice of the circle, shifted by up to 0.7 of a slice.
                // Directions stay evenly spread but not regular.
                float a = (i + UnityEngine.Random.value * 0.7f) / n * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                ep.position = p + dir * 0.4f + Vector3.up * 0.3f;
                // Outward speed grows with radius: 9 to 10.8 m/s at radius 3.
                ep.velocity = dir * radius * UnityEngine.Random.Range(3f, 3.6f)
                              + Vector3.up * UnityEngine.Random.Range(0.5f, 2f);
                ep.startSize = UnityEngine.Random.Range(0.9f, 1.5f) * blastScale;
                hitFire.Emit(ep, 1);

                // ep is reused for both systems, so applyShapeToPosition stays off.
                ep.position = p + dir * 0.3f + Vector3.up * 0.2f;
                ep.velocity = dir * radius * UnityEngine.Random.Range(2.5f, 3.5f)
                              + Vector3.up * UnityEngine.Random.Range(1f, 3f);
                ep.startSize = UnityEngine.Random.Range(0.5f, 0.9f);
                hitTongues.Emit(ep, 1);
            }

            // Огненный всплеск вверх и искры.
            FireFx.Burst(hitFire, p + Vector3.up * 0.5f, 10, Vector3.up * 7f, 2f, 0.9f, 1.3f * blastScale);
            // Spark count grows with the radius: 48 at radius 3.
            FireFx.Burst(hitSparks, p + Vector3.up * 0.2f, Mathf.RoundToInt(30f + radius * 6f),
                         Vector3.up * 4f, 9f, 0.7f, 1f);
            // Короткий дымок.
            FireFx.Burst(hitSmoke, p + Vector3.up * 0.4f, 6, Vector3.up * 1.5f, 2.5f, 0.6f, 1.5f);

            var sp = new ParticleSystem.EmitParams
            {
                position = p + Vector3.up * 0.03f, velocity = Vector3.zero,
                startSize = radius * 1.3f, applyShapeToPosition = false,
            };
            // A random rotation keeps repeated scorch marks from lining up.
            sp.rotation = UnityEngine.Random.Range(0f, 360f);
            scorchSys.Emit(sp, 1);
        }
    }
}
