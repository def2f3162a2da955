/*
 * Plays the opening execution cutscene as one coroutine, Run, which moves the camera through timed
 * shots, switches character animations, lights the pyre and shows subtitles and title cards, then
 * marks the intro as seen and loads VillageTest. Side coroutines for the torch throw, ignition,
 * struggle, release and fades run alongside Run and write to shared fields: fade, subtitle,
 * bigText, and the BoundPose weight and struggle. OnGUI and BoundPose.LateUpdate read those fields
 * every frame. All timing uses unscaled time. The done flag, set by Finish on Esc or at the end,
 * stops camera moves and the pyre flicker loop.
 */
using UnityEngine;
using Lanlerix.Audio;

namespace Lanlerix.Game
{
    // Заставка казни: кадры камеры, анимации героев, костёр, субтитры и титры,
    // затем переход на VillageTest. Esc пропускает.

    [DefaultExecutionOrder(200)]
    public class BoundPose : MonoBehaviour
    {
        /// <summary>
        /// Any of these may be left unassigned: Arm skips an arm with a missing bone, and chest and
        /// head are only rotated when set.
        /// </summary>
        public Transform upperL, foreL, handL, upperR, foreR, handR, chest, head;
        [Tooltip("Узел за столбом: сюда сведены запястья. Ось X — вбок")] public Transform anchor;
        /// <summary>
        /// Blends between the animated arm pose (0) and the pose aimed at the anchor (1); above 0.5
        /// with no struggle the head is also tipped forward, and at or below 0.001 the arms are
        /// left to the Animator.
        /// </summary>
        [Range(0f, 1f)] public float weight = 1f;
        // Третья фаза: не развязался, а рвётся. Тянет руки в стороны, дёргает грудь,
        // пока жгут не сгорел и тело не осело.
        [Range(0f, 1f)] public float struggle;
        /// <summary>
        /// Random offset of 0 to 50 seconds into the noise timeline, so several BoundPose instances
        /// do not shake in step.
        /// </summary>
        float seed;

        void Awake() { seed = Random.value * 50f; }

        /// <summary>
        /// Runs after the Animator has posed the bones, so every rotation here is reapplied on top
        /// of the animation each frame; execution order 200 puts it after default-order scripts.
        /// </summary>
        void LateUpdate()
        {
            float tt = Time.unscaledTime + seed;
            if (struggle > 0.001f)
            {
                // Three Perlin samples at different speeds and rows give separate values in
                // roughly -0.5..0.5 scaled by struggle; at struggle 1 the head yaw can swing about
                // ±25 degrees (0.5 × 50).
                float a = (Mathf.PerlinNoise(tt * 3.1f, 0.3f) - 0.5f) * struggle,
                      b = (Mathf.PerlinNoise(tt * 2.3f, 7.7f) - 0.5f) * struggle,
                      c = (Mathf.PerlinNoise(tt * 5.3f, 2.1f) - 0.5f) * struggle;
                if (chest) chest.rotation = Quaternion.Euler(a * 14f, b * 22f, c * 8f) * chest.rotation;
                // The -12 × struggle pitch keeps the head thrown back on average while struggling,
                // opposite to the 14 degree forward droop used when still.
                if (head) head.rotation = Quaternion.Euler(c * 40f - 12f * struggle, a * 50f, b * 20f) * head.rotation;
            }
            else if (head && weight > 0.5f)
                head.rotation = Quaternion.Euler(14f, 0f, 0f) * head.rotation; // уже без сознания
            // Only the arm pull needs an anchor and a weight; the head and chest motion above has
            // already been applied either way.
            if (weight <= 0.001f || anchor == null) return;
            Arm(upperL, foreL, handL, -1f);
            Arm(upperR, foreR, handR, 1f);
        }

        /// <summary>
        /// Each wrist sits 0.05 to its side of the anchor (side is -1 left, +1 right); the elbow is
        /// halfway from shoulder to wrist, pushed 0.12 outward along the anchor's X axis and 0.04
        /// down.
        /// </summary>
        void Arm(Transform upper, Transform fore, Transform hand, float side)
        {
            if (!upper || !fore || !hand) return;
            // Запястья сведены к узлу, локти чуть в стороны и ниже середины руки
            Vector3 wrist = anchor.position + anchor.right * side * 0.05f;
            Vector3 elbow = Vector3.Lerp(upper.position, wrist, 0.5f)
                          + anchor.right * side * 0.12f - Vector3.up * 0.04f;
            // Order matters: turning the upper bone moves the forearm and hand, so the forearm is
            // aimed at the wrist only after the elbow is in place.
            Aim(upper, fore, elbow);
            Aim(fore, hand, wrist);
        }

        /// <summary>
        /// Finds the shortest rotation from the current bone-to-child direction to the
        /// bone-to-target direction and blends to it by weight, so at weight 0.5 the bone turns
        /// halfway; directions shorter than 0.001 are skipped because no rotation can be built from
        /// them.
        /// </summary>
        void Aim(Transform bone, Transform child, Vector3 target)
        {
            Vector3 cur = child.position - bone.position, want = target - bone.position;
            if (cur.sqrMagnitude < 1e-6f || want.sqrMagnitude < 1e-6f) return;
            Quaternion delta = Quaternion.FromToRotation(cur, want);
            // delta is a world-space rotation, so it multiplies on the left of the bone's current
            // rotation.
            bone.rotation = Quaternion.Slerp(bone.rotation, delta * bone.rotation, weight);
        }
    }

    public class ExecutionCutscene : MonoBehaviour
    {
        public Camera cam;
        /// <summary>
        /// Used with R to build the stake-relative positions in Run and ThrowTorch; R normalizes
        /// its own result, but those callers scale front directly, so its length stretches their
        /// offsets.
        /// </summary>
        [Tooltip("Направление от столба к толпе")] public Vector3 front = Vector3.forward;
        [Tooltip("Основание столба (центр костра)")] public Transform stake;
        public Animator zhdan, gavrila, nikodim, king, korney;
        public Animator[] crowd = new Animator[0];
        [Tooltip("Факел в руке Корнея")] public Transform korneyTorch;
        /// <summary>
        /// World positions for Korney's root: Start snaps him to korneyFrom and Track walks him to
        /// korneyTo.
        /// </summary>
        public Vector3 korneyFrom, korneyTo;
        public ParticleSystem pyreFire, pyreEmbers, pyreSmoke;
        public Light pyreLight;
        public AudioSource pyreSound;
        [Tooltip("Заполняющий свет у камеры: сила подстраивается под расстояние до героя кадра")] public Light fill;
        [Tooltip("Поза «привязан к столбу» на Ждане")] public BoundPose bound;
        [Tooltip("Верёвки на груди Ждана: сгорают вместе с костром")] public GameObject ropes;

        /// <summary>
        /// fade is the overlay opacity from 0 to 1 shared by Fade, Big and OnGUI; subTime and
        /// bigTime count real seconds since the last Say or Big.
        /// </summary>
        float fade, subTime, bigTime;
        Color fadeColor = Color.black;
        string subtitle = "", bigText = "";
        /// <summary>
        /// Set once by Finish; camera moves and the pyre flicker end on it, and Update stops
        /// checking Esc.
        /// </summary>
        bool done;

        /// <summary>
        /// Horizontal right-hand direction of front, of unit length; if front points straight up or
        /// down the cross product is zero and so is R.
        /// </summary>
        Vector3 R => Vector3.Cross(Vector3.up, front).normalized;
        /// <summary>
        /// Falls back to the world origin when no stake is assigned, so the cutscene still plays.
        /// </summary>
        Vector3 S => stake ? stake.position : Vector3.zero;

        void Awake()
        {
            // В сцену могут войти из паузы (меню, смерть): время и звук
            // возвращаются до Start
            Time.timeScale = 1f;
            AudioListener.pause = false;
            GameSettings.Load();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
        }

        void Start()
        {
            GameSettings.Apply(0.1f);
            LanlerixMusic.Play("menu");
            // The pyre starts cleared and dark; particles and light appear only when Ignite runs.
            if (pyreFire) pyreFire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (pyreEmbers) pyreEmbers.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (pyreSmoke) pyreSmoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            if (pyreLight) pyreLight.intensity = 0f;
            if (korney) Root(korney).position = korneyFrom;
            // Each crowd member gets a random state (about 35% talk) and a random start offset of
            // up to one second, so their loops are out of step.
            foreach (Animator a in crowd)
                Anim(a, Random.value < 0.35f ? "Talk" : "Idle", Random.value); // не через одного
            Anim(gavrila, "Idle"); Anim(nikodim, "Idle"); Anim(king, "Idle"); Anim(korney, "Idle");
            // Starts fully covered; Run's first step fades it to 0 over 2 seconds.
            fade = 1f;
            StartCoroutine(Run());
        }

        void Update()
        {
            subTime += Time.unscaledDeltaTime;
            bigTime += Time.unscaledDeltaTime;
            // Esc can skip at any time; Finish ignores repeat calls.
            if (!done && Ui.Pressed("esc")) Finish();
        }

        /// <summary>
        /// Each yielded Shot, Close or Track lasts its dur argument and paces the script, while
        /// effects started with StartCoroutine overlap the next shot. Stake, front and right are
        /// captured once, so later shots keep the positions from the start.
        /// </summary>
        System.Collections.IEnumerator Run()
        {
            Vector3 up = Vector3.up, F = front, r = R, s = S;

            Say("Зима. Голодный год.\nУ пекаря Гаврилы пропал каравай.");
            // Started rather than yielded, so the fade-in happens during the first 7 second shot.
            StartCoroutine(Fade(0f, 2f));
            yield return Shot(7f, s - r * 6f + F * 19f + up * 11f, s - r * 3f + F * 11f + up * 4.5f,
                              s + up * 2f, s + up * 1.6f);

            Anim(gavrila, "Talk");
            Say("— Вор! Каравай украл Ждан!\nЕго поймали у реки с хлебом за пазухой.");
            yield return Close(gavrila, 5.5f, 3.3f, 1.8f, 0.9f);

            Say("Ждана привязали к столбу на площади.\nПод ноги сложили хворост.");
            yield return Shot(6f, s + F * 4.6f + r * 1.2f + up * 1.4f, s + F * 3.2f + r * 0.6f + up * 1.6f,
                              s + up * 1.6f, s + up * 1.9f);

            Anim(nikodim, "Talk");
            foreach (Animator a in crowd) Anim(a, Random.value < 0.5f ? "Pray" : "Idle", Random.value);
            Say("Поп Никодим сказал: вор и бесово отродье.\nНа площади все кивали.");
            yield return Close(nikodim, 6f, 2.6f, 1.8f, -0.8f);

            Anim(king, "Talk");
            Say("Царь даже не поднял глаз.\n— Сжечь.");
            yield return Close(king, 5f, 4.4f, 3.6f, 0.8f);

            Anim(korney, "Walk");
            Say("Палач Корней взял факел.");
            // With no Korney, Track gets null and just waits 7 seconds, keeping the timing.
            yield return Track(korney ? Root(korney) : null, korneyFrom, korneyTo, 7f);
            Anim(korney, "Idle");
            Anim(korney, "Throw");            // факел летит, костёр вспыхивает
            Say("И поднёс его к хворосту.");
            // The torch leaves the hand at 0.45 s and lands at 1.0 s (0.45 + 0.55 flight), when
            // Ignite fires; both happen during the following 5 second shot.
            StartCoroutine(ThrowTorch(0.45f));
            StartCoroutine(Ignite(1f));
            yield return Shot(5f, s + F * 10f - r * 4f + up * 3f, s + F * 8.5f - r * 3f + up * 2.6f,
                              s + up * 1.5f, s + up * 1.8f);

            foreach (Animator a in crowd) Anim(a, Random.value < 0.6f ? "Cower" : "Idle", Random.value);
            Anim(gavrila, "Cower");
            // Ramps the bound pose's struggle from its current value to 1 over 1.5 seconds.
            StartCoroutine(Struggle(1f, 1.5f));
            LanlerixMusic.Play("boss");
            Say("Ждан горел долго.\nТолпа молчала.");
            yield return Shot(7f, s + F * 4.5f + up * 2.2f, s + F * 3.2f + up * 2.4f,
                              s + up * 2.2f, s + up * 2.4f);

            Say("Он был голоден. Огонь тоже.\nИ они узнали друг друга.");
            yield return Close(zhdan, 6f, 2.4f, 1.9f, -0.6f, 0.3f);

            Say("Огонь съел верёвки, хворост и столб.\nА Ждана доесть не смог: голод в нём был сильнее огня.");
            // The ropes vanish after 1.2 s and the pose lets go over another 1.2 s, all inside the
            // 6.5 s shot.
            StartCoroutine(Release(1.2f));
            yield return Shot(6.5f, s + F * 3f + r * 1.5f + up * 2f, s + F * 6.5f + r * 2.5f + up * 7.5f,
                              s + up * 2.2f, s + up * 1.4f);

            Say("");
            // The white fade goes fully opaque; Big also forces fade to 1, so title cards always
            // sit on an opaque overlay, and the switch back to black before the last card is
            // instant.
            fadeColor = Color.white;
            yield return Fade(1f, 1.8f);

            Big("Ждан сгорел.\nНо огонь не ушёл из него.");
            yield return new WaitForSecondsRealtime(4f);
            Big("Теперь они одно: пока горит огонь, жив и Ждан.\nВода и удары гасят его. Чужое тепло кормит.");
            yield return new WaitForSecondsRealtime(5.5f);
            Big("Погаснет огонь — Ждан уйдёт в пустоту.\nНо огонь нельзя убить, только загасить:\nв золе всегда остаётся искра.");
            yield return new WaitForSecondsRealtime(6f);
            fadeColor = Color.black;
            Big("Теперь горит деревня.");
            yield return new WaitForSecondsRealtime(3.2f);
            // If Esc already finished the scene, this call returns at once.
            Finish();
        }

        /// <summary>
        /// Guarded by done, so the Esc path and the end of Run save progress and load the village
        /// scene only once.
        /// </summary>
        void Finish()
        {
            if (done) return;
            done = true;
            GameProgress.Current.introSeen = true;
            GameProgress.Save();
            GameFlow.Load("VillageTest");
        }

        // --- Камеры ---

        // Проезд камеры от from к to с плавным разгоном и торможением
        System.Collections.IEnumerator Shot(float dur, Vector3 from, Vector3 to, Vector3 lookFrom, Vector3 lookTo)
        {
            // Time is added after the yield, so the first frame shows exactly from and the loop
            // ends at the last eased point before to.
            float t = 0f;
            while (t < dur)
            {
                if (done) yield break;
                // SmoothStep eases in and out: at a quarter of dur u is 0.15625, at half it is
                // 0.5.
                float u = Mathf.SmoothStep(0f, 1f, t / dur);
                Place(Vector3.Lerp(from, to, u), Vector3.Lerp(lookFrom, lookTo, u));
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        // Кадр на героя спереди и сбоку: камера наезжает на него
        System.Collections.IEnumerator Close(Animator who, float dur, float dist, float height, float sideOff,
                                             float lookUp = 0f)
        {
            // Without an animator the shot becomes a plain wait of the same length, so Run's
            // timing stays fixed.
            if (!who) { yield return new WaitForSecondsRealtime(dur); yield break; }
            Transform root = who.transform.parent ? who.transform.parent : who.transform;
            // Смотрим в грудь, не в макушку
            Vector3 look = root.position + Vector3.up * 1.6f;
            Vector3 fwd = root.forward, side = Vector3.Cross(Vector3.up, fwd);
            // The camera starts dist in front, sideOff to the side and height up, and moves to 75%
            // of the distance and 80% of the side offset; for Gavrila 3.3 and 0.9 become 2.475 and
            // 0.72, a slow push-in.
            Vector3 from = root.position + fwd * dist + side * sideOff + Vector3.up * height;
            Vector3 to = root.position + fwd * (dist * 0.75f) + side * (sideOff * 0.8f) + Vector3.up * height;
            yield return Shot(dur, from, to, look + Vector3.up * lookUp, look + Vector3.up * lookUp);
        }

        System.Collections.IEnumerator Track(Transform target, Vector3 from, Vector3 to, float dur)
        {
            // Without a target the walk becomes a plain wait of the same length.
            if (!target) { yield return new WaitForSecondsRealtime(dur); yield break; }
            // Flattened to the ground so the walker turns without tilting; if from and to differ
            // only in height, dir is zero.
            Vector3 dir = (to - from); dir.y = 0f; dir.Normalize();
            target.rotation = Quaternion.LookRotation(dir);
            Vector3 side = Vector3.Cross(Vector3.up, dir);
            for (float t = 0f; t < dur && !done; t += Time.unscaledDeltaTime)
            {
                // The walk itself is linear in u, while the camera path uses the eased v.
                float u = t / dur;
                target.position = Vector3.Lerp(from, to, u);
                float v = Mathf.SmoothStep(0f, 1f, u);
                // The camera starts 1.2 ahead and 3.6 to the walker's left and ends 3.2 behind and
                // 1.5 to the left, rising from 1.9 to 2.3, so it swings from a front view to
                // following from behind.
                Vector3 pos = target.position + dir * Mathf.Lerp(1.2f, -3.2f, v) - side * Mathf.Lerp(3.6f, 1.5f, v)
                                               + Vector3.up * Mathf.Lerp(1.9f, 2.3f, v);
                // The look point moves from the walker's head toward the stake but only reaches
                // halfway (u × 0.5).
                Place(pos, Vector3.Lerp(target.position + Vector3.up * 1.4f, S + Vector3.up * 1.8f, u * 0.5f));
                yield return null;
            }
            // Snaps to the end point, since the loop stops just short of u = 1 or early on done.
            target.position = to;
        }

        static Transform Root(Animator a) { return a.transform.parent ? a.transform.parent : a.transform; }

        [Tooltip("Освещённость героя кадра от заполняющего света (свет гаснет как 1/d²)")]
        public float fillLevel = 1f;
        [Tooltip("Яркость костра в разгаре")] public float pyreIntensity = 11f;
        /// <summary>
        /// Smoothed pulled-in distance; -1 means no obstruction, and the next hit then starts from
        /// the wanted distance directly.
        /// </summary>
        float pulled = -1f;

        // Камера не уходит за стены: если между взглядом и камерой есть препятствие,
        // её плавно подтягивает ближе. Заполняющий свет растёт с расстоянием
        // и слабеет, когда разгорается костёр
        void Place(Vector3 pos, Vector3 look)
        {
            if (!cam) return;
            Vector3 dir = pos - look;
            float dist = dir.magnitude;
            RaycastHit hit;
            // Only when the camera is over 1.5 away: the cast starts 0.9 out from the look point,
            // skipping geometry right at the subject, and stops 0.25 short of the camera.
            if (dist > 1.5f && Physics.SphereCast(look + dir / dist * 0.9f, 0.25f, dir / dist,
                                                  out hit, dist - 0.9f - 0.25f, ~0, QueryTriggerInteraction.Ignore))
            {
                // The camera stops 0.15 before the hit but never closer than 1.6; a hit at 2.0
                // gives 0.9 + 2.0 - 0.15 = 2.75.
                float want = Mathf.Max(1.6f, 0.9f + hit.distance - 0.15f);
                // Frame-rate independent smoothing at rate 8: at 60 fps each frame closes about
                // 12.5% of the gap.
                pulled = Mathf.Lerp(pulled < 0f ? want : pulled, want, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 8f));
                // Never places the camera farther than the requested position.
                pos = look + dir / dist * Mathf.Min(pulled, dist);
            }
            else pulled = -1f;
            cam.transform.position = pos;
            cam.transform.rotation = Quaternion.LookRotation(look - pos);
            if (fill)
            {
                float d = (look - pos).magnitude;
                // 0 before ignition and 1 at full blaze, which cuts the fill light to a quarter.
                float inferno = pyreLight ? Mathf.Clamp01(pyreLight.intensity / Mathf.Max(pyreIntensity, 0.01f)) : 0f;
                fill.range = Mathf.Max(14f, d * 1.8f);
                fill.intensity = Mathf.Clamp(fillLevel * d * d, 1.5f, 220f) * Mathf.Lerp(1f, 0.25f, inferno);
            }
        }

        // --- Костёр ---

        System.Collections.IEnumerator ThrowTorch(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            if (!korneyTorch) yield break;
            // Detached with its world position kept, so Korney's animation no longer moves it.
            korneyTorch.SetParent(null, true);
            Vector3 a = korneyTorch.position, b = S + Vector3.up * 0.5f + front * 0.6f;
            for (float t = 0f; t < 0.55f; t += Time.unscaledDeltaTime)
            {
                float u = t / 0.55f;
                // A straight path plus a sine arc peaking 1.2 above the midpoint, spinning 720
                // degrees per second.
                korneyTorch.position = Vector3.Lerp(a, b, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 1.2f;
                korneyTorch.Rotate(Vector3.right, 720f * Time.unscaledDeltaTime, Space.Self);
                yield return null;
            }
            korneyTorch.position = b;
        }

        System.Collections.IEnumerator Ignite(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            LanlerixSfx.Play("fire_burst", S + Vector3.up, 1f, 0.7f);
            if (pyreFire) pyreFire.Play();
            if (pyreEmbers) pyreEmbers.Play();
            if (pyreSmoke) pyreSmoke.Play();
            if (pyreSound) { pyreSound.volume = 0f; pyreSound.Play(); }
            // em is only written when pyreFire exists; the default module just fills the variable.
            var em = pyreFire ? pyreFire.emission : new ParticleSystem.EmissionModule();
            // The Inspector's constant emission rate is taken as full strength.
            float rate = pyreFire ? em.rateOverTime.constant : 0f;
            // Over 4.5 s emission grows from 15% to full and light from 2 to pyreIntensity, then
            // holds to 6 s; Perlin flicker varies light by ±15%.
            for (float t = 0f; t < 6f; t += Time.unscaledDeltaTime)
            {
                float u = Mathf.Clamp01(t / 4.5f);
                if (pyreFire) em.rateOverTime = rate * Mathf.Lerp(0.15f, 1f, u);
                if (pyreLight) pyreLight.intensity = Mathf.Lerp(2f, pyreIntensity, u)
                    * (0.85f + 0.3f * Mathf.PerlinNoise(Time.unscaledTime * 8f, 2.3f));
                // Volume follows the settings volume, starting from the 0 set above.
                if (pyreSound) pyreSound.volume = u * GameSettings.Volume;
                yield return null;
            }
            while (!done)   // мерцание до конца сцены
            {
                if (pyreLight) pyreLight.intensity = pyreIntensity
                    * (0.85f + 0.3f * Mathf.PerlinNoise(Time.unscaledTime * 8f, 2.3f));
                yield return null;
            }
        }

        System.Collections.IEnumerator Struggle(float to, float dur)
        {
            // Starts from the current value, so a ramp picks up smoothly from whatever the pose
            // has.
            if (!bound) yield break;
            float from = bound.struggle;
            for (float t = 0f; t < dur; t += Time.unscaledDeltaTime)
            {
                bound.struggle = Mathf.Lerp(from, to, t / dur);
                yield return null;
            }
            bound.struggle = to;
        }

        System.Collections.IEnumerator Release(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // The ropes are hidden even when there is no bound pose.
            if (ropes) ropes.SetActive(false);
            if (!bound) yield break;
            LanlerixSfx.Play("fire_burst", S + Vector3.up * 1.5f, 0.8f, 1.2f); // жгут лопнул
            for (float t = 0f; t < 1.2f; t += Time.unscaledDeltaTime)
            {
                // Over 1.2 s the arms return to the Animator pose and the shaking eases to 0.15,
                // which keeps the struggle noise running.
                bound.weight = 1f - t / 1.2f;
                bound.struggle = Mathf.Lerp(1f, 0.15f, t / 1.2f);
                yield return null;
            }
            bound.weight = 0f;
        }

        // --- Надписи ---

        System.Collections.IEnumerator Fade(float to, float dur)
        {
            // Starts from the current value, so a new fade continues from wherever the overlay is.
            float from = fade;
            for (float t = 0f; t < dur; t += Time.unscaledDeltaTime)
            {
                fade = Mathf.Lerp(from, to, t / dur);
                yield return null;
            }
            fade = to;
        }

        /// <summary>
        /// Resetting subTime makes OnGUI type the new line from its first character.
        /// </summary>
        void Say(string text) { subtitle = text; subTime = 0f; }

        /// <summary>
        /// Forces the overlay fully opaque so the title has a backdrop, and restarts its fade-in.
        /// </summary>
        void Big(string text) { bigText = text; bigTime = 0f; fade = 1f; }

        /// <summary>
        /// Falls back to Idle when layer 0 lacks the state, and does nothing if neither exists or
        /// the animator is inactive; offset is a start time in seconds and the crossfade takes 0.3
        /// s.
        /// </summary>
        static void Anim(Animator a, string state, float offset = 0f)
        {
            if (!a || !a.isActiveAndEnabled) return;
            int h = Animator.StringToHash(state);
            if (!a.HasState(0, h)) h = Animator.StringToHash("Idle");
            if (a.HasState(0, h)) a.CrossFadeInFixedTime(h, 0.3f, 0, offset);
        }

        void OnGUI()
        {
            // A negative depth draws this GUI over OnGUI calls with higher depth.
            GUI.depth = -20;
            float w = Screen.width, h = Screen.height, s = Ui.S;
            // Letterbox bars each 11% of screen height; subtitles are drawn inside the bottom one.
            float bar = h * 0.11f;
            Ui.Fill(new Rect(0, 0, w, bar), Color.black);
            Ui.Fill(new Rect(0, h - bar, w, bar), Color.black);
            if (fade > 0f) Ui.Shade(fadeColor, fade);  // чёрная сцена или белый свет за огнём
            // Subtitles are hidden once the overlay passes 0.9, as under title cards.
            if (!string.IsNullOrEmpty(subtitle) && fade < 0.9f)
            {
                // Typewriter reveal at 40 characters per second: a 60 character line takes 1.5 s.
                int n = Mathf.Clamp(Mathf.FloorToInt(subTime * 40f), 0, subtitle.Length);
                GUI.Label(new Rect(0, h - bar + 12 * s, w, bar), subtitle.Substring(0, n),
                          Ui.Text(30f, Ui.Paper, TextAnchor.UpperCenter));
            }
            // Title text shows only while the overlay is more than half opaque.
            if (!string.IsNullOrEmpty(bigText) && fade > 0.5f)
            {
                // Picks the text colour by the overlay's brightness, one for white and another for
                // black.
                Color tc = fadeColor.grayscale > 0.5f ? Ui.Ink : Ui.Paper;
                GUIStyle st = Ui.Title(44f, tc);
                Color was = GUI.color;
                // Each title fades in over about 0.67 s after Big.
                GUI.color = new Color(1, 1, 1, Mathf.Clamp01(bigTime * 1.5f));
                GUI.Label(new Rect(0, h * 0.35f, w, h * 0.3f), bigText, st);
                GUI.color = was;
            }
            // Подсказка о пропуске
            GUI.Label(new Rect(0, h - 36 * s, w - 24 * s, 30 * s), "Esc — пропустить",
                      Ui.Text(16f, Ui.Gray, TextAnchor.MiddleRight));
        }
    }
}
