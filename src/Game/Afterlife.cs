/*
 * Runs the afterlife scene in one of three forms chosen by GameProgress.NextAfterlife: a limbo
 * walk and dialogue, or a scripted heaven or hell ending. Update drives a small state machine
 * (Walk, Talk, Ending), and OnGUI draws what the current mode needs; both read the same line
 * index, timers and fade fields. Endings go through StartEnding, which launches one scene
 * coroutine that chains camera moves (Shot, Orbit, Pan, Crane) with subtitles and finally raises
 * the title card. A shared skip flag set from input makes every timed loop exit early, so the
 * chain races through to the card. Leaving the scene goes through FadeTo, and Update loads the
 * target once the full-screen fade is opaque.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lanlerix.Game
{
    /// <summary>
    /// Лимб.
    ///
    /// Разговор идёт про тебя: сколько убил, сколько раз
    /// умер — а потом прямой выбор. «Пусть горят».
    /// Концовки — катсцены: камера идёт вокруг героя,
    /// и только потом экран с текстом.
    /// </summary>
    public class Afterlife : MonoBehaviour
    {
        /// <summary>
        /// The references in this group and the two below are set from outside, and every use
        /// null-checks them, so a missing one only drops its part of the scene.
        /// </summary>
        [Header("Сцена (ставит GameSetup)")]
        public Transform limbo;
        public Renderer ground;
        public Camera cam;
        public ParticleSystem hellFire;         // в аду всегда горит
        public Light sun;
        /// <summary>
        /// Measured on the ground plane from player to Limbo. The "e" action also starts the talk
        /// from any distance.
        /// </summary>
        [Tooltip("Ближе этого к Лимбу — он заговорит, м")]
        public float talkDistance = 4.5f;

        [Header("Портрет Лимба в разговоре")]
        public Texture2D limboImage;

        [Header("Концовки-катсцены (ставит GameSetup)")]
        [Tooltip("Камера концовок; при концовке герой с камерой выключается")]
        public Camera endCam;
        [Tooltip("Ждан со стороны: модель героя с анимацией")]
        public Transform actor;
        public ParticleSystem actorFire;     // огонь на самой модели
        public Light actorLight;
        [Tooltip("Рай: постамент с караваем, светлые искры")]
        public GameObject heavenProps;
        public Transform bread;
        [Tooltip("Ад: убитые жители стоят в огне")]
        public GameObject hellCrowd;

        /// <summary>
        /// Each sky color also becomes the fog color and the clear color of both cameras, so
        /// distant geometry dissolves into the background.
        /// </summary>
        static readonly Color HellSky = new Color32(18, 6, 6, 255);
        static readonly Color HellGround = new Color32(90, 12, 16, 255);
        static readonly Color HeavenSky = new Color32(255, 246, 226, 255);

        /// <summary>
        /// Walk lets the player move until reaching Limbo. Talk shows the dialogue ending in the
        /// yes/no question. Ending plays the cutscene and then the title card.
        /// </summary>
        enum Mode { Walk, Talk, Ending }

        Mode mode;
        /// <summary>
        /// Picks the ending coroutine and the color of the scene fade in OnGUI. It stays Limbo
        /// unless an ending is set up.
        /// </summary>
        GameProgress.Afterlife kind;
        GameObject player;
        /// <summary>
        /// Index into lines. lineTime counts seconds on the current line and drives both the typing
        /// and the 0.4 s advance guard.
        /// </summary>
        int line;
        float lineTime, endTime;
        /// <summary>
        /// Opacity of the scene-wide overlay. Starting at 1 makes the scene open on a solid screen
        /// and clear over 1.5 s.
        /// </summary>
        float fade = 1f;
        bool fadingOut;
        string fadeTarget;

        List<string> lines;
        List<string> ending;
        /// <summary>
        /// Set by input and never cleared here, so once set, every later Shot, Orbit, Pan, Crane,
        /// Flare and LimboLeaves loop ends at once.
        /// </summary>
        bool skip;
        /// <summary>
        /// Switches DrawEnding from letterboxed subtitles to the title card, and changes what the
        /// skip key does in Update.
        /// </summary>
        bool finalCard;
        /// <summary>
        /// Separate from fade. endFadeColor makes it white for heaven and black for hell.
        /// </summary>
        float endFade;                       // полотно поверх всего
        Color endFadeColor = Color.white;
        /// <summary>
        /// With subTime, types cutscene text at 40 characters a second. Say resets both.
        /// </summary>
        string subtitle = "";
        float subTime;

        void Awake()
        {
            // timeScale and AudioListener.pause are global and survive scene loads, so a pause
            // left by the previous scene is undone first.
            Time.timeScale = 1f;
            AudioListener.pause = false;
            GameSettings.Load();
        }

        void Start()
        {
            // The request is consumed and reset to Limbo, so loading this scene again without a
            // new request lands in limbo.
            kind = GameProgress.NextAfterlife;
            GameProgress.NextAfterlife = GameProgress.Afterlife.Limbo;
            // May be null. Every later use checks it.
            var pc = Object.FindAnyObjectByType<Lanlerix.Movement.ZhdanMovement>();
            player = pc != null ? pc.gameObject : null;
            GameSettings.Apply();

            var p = GameProgress.Current;
            // Hell and heaven skip the walk and talk and go straight to their cutscene.
            if (kind == GameProgress.Afterlife.Hell) { SetupHell(); StartEnding(HellText(p)); return; }
            if (kind == GameProgress.Afterlife.Heaven) { SetupHeaven(); StartEnding(HeavenText(p)); return; }

            Lanlerix.Audio.LanlerixMusic.Play("limbo");

            mode = Mode.Walk;
            // Also locks and hides the cursor for first-person walking.
            SetControl(true);
            lines = LimboLines(p);
        }

        /// <summary>
        /// Лимб говорит про тебя — на сколько смертей пришёл, сколько убил.
        /// </summary>
        static List<string> LimboLines(GameProgress p)
        {
            var l = new List<string>();
            // Deaths 0 and 1 share the first-visit speech, 2 gets a short return, and 3 or more
            // quote the counts. For example, deaths 5 and kills 12 give two lines plus the
            // question, so index 2 is the last. The question is always last, and it is the line
            // answered with 1 or 2.
            if (p.deaths == 0 || p.deaths == 1)
            {
                l.Add("Здесь нет ни снега, ни огня, Ждан. Здесь ничего нет.");
                l.Add("Тебя сожгли за краюху хлеба. А ты сжёг их за это.");
                l.Add("Твой огонь погас. Но в золе осталась искра — поэтому ты здесь, а не дальше.");
                l.Add("Я могу её раздуть. Огонь вернётся, и ты с ним. Только есть он будет их тепло.");
            }
            else if (p.deaths == 2)
            {
                l.Add("Опять ты. Огонь снова погас, а искра всё тлеет.");
                l.Add($"Ты убил уже {p.kills}. Им тоже было холодно и голодно.");
            }
            else
            {
                l.Add($"Это {p.deaths}-я смерть, Ждан. Я перестал удивляться.");
                l.Add($"{p.kills} душ прошли мимо меня. Все спрашивали про тебя.");
            }
            l.Add("Я спрошу один раз. Будешь ещё убивать?");
            return l;
        }

        /// <summary>
        /// Рай: Ждан сам погасил в себе огонь.
        /// </summary>
        static List<string> HeavenText(GameProgress p) => new List<string>
        {
            "Ждан опустил руки. Огонь вышел из него, как вздох, и стало тихо.",
            "Снег над деревней падал ровно. Кто-то оставил на окне каравай — просто так.",
            p.kills > 0 ? $"Он убил {p.kills}. Но остановился сам. Этого хватило." : "Он не стал мстить. Этого хватило.",
            "КОНЕЦ\nЖдан в раю",
        };

        /// <summary>
        /// Ад: деревни больше нет, остался только огонь.
        /// </summary>
        static List<string> HellText(GameProgress p) => new List<string>
        {
            "Палач Корней упал в снег, и снег под ним зашипел.",
            "Деревни больше нет. Нет ни царя, ни попа, ни хлеба. Есть только огонь.",
            $"Убито: {p.kills}. Смертей: {p.deaths}. Лимб больше ни о чём не спрашивает.",
            "Огонь, который не гаснет, нужен только в одном месте.",
            "КОНЕЦ\nЖдан в аду",
        };

        void Update()
        {
            // Unscaled time is used throughout, so every timing here ignores Time.timeScale.
            float dt = Time.unscaledDeltaTime;
            // While fading out, all input is ignored. The overlay rises at 1/1.5 per second, so
            // from clear it takes 1.5 s before the load.
            if (fadingOut)
            {
                fade = Mathf.MoveTowards(fade, 1f, dt / 1.5f);
                if (fade >= 1f) GameFlow.Load(fadeTarget);
                return;
            }
            // Fades toward clear at the same rate. This only matters at scene start, since nothing
            // here clears fadingOut.
            fade = Mathf.MoveTowards(fade, 0f, dt / 1.5f);

            switch (mode)
            {
                case Mode.Walk:
                    if (limbo != null && player != null)
                    {
                        // Flattened so Limbo turns only about the vertical axis and the distance
                        // check ignores height. -d points from Limbo to the player, so Limbo turns
                        // to face them.
                        Vector3 d = limbo.position - player.transform.position;
                        d.y = 0;
                        // The squared-length guard keeps LookRotation from getting a near-zero
                        // vector when both stand on the same spot.
                        if (d.sqrMagnitude > 0.01f)
                            limbo.rotation = Quaternion.Slerp(limbo.rotation,
                                Quaternion.LookRotation(-d.normalized), dt * 2f);
                        // Either proximity or the key starts the talk, but only when both limbo
                        // and player exist.
                        if (d.magnitude < talkDistance || Ui.Pressed("e"))
                        {
                            mode = Mode.Talk; line = 0; lineTime = 0;
                            SetControl(false);
                        }
                    }
                    break;

                case Mode.Talk:
                    lineTime += dt;
                    // The question line stops the advance keys and enables keys 1 and 2.
                    bool last = line >= lines.Count - 1;
                    // The 0.4 s guard stops one burst of input from skipping several lines at
                    // once.
                    if (!last && (Ui.Pressed("next") || Ui.Clicked()) && lineTime > 0.4f) { line++; lineTime = 0; }
                    if (last)
                    {
                        // Keys answer as soon as the question line is reached, while DrawTalk
                        // shows its buttons only after the line is fully typed.
                        if (Ui.Pressed("1")) Answer(true);
                        else if (Ui.Pressed("2")) Answer(false);
                    }
                    break;

                case Mode.Ending:
                    endTime += dt;
                    subTime += dt;
                    // Before the card, a skip press after 0.6 s fast-forwards the cutscene. On the
                    // card, after 1 s, it clears progress and fades to the main menu.
                    bool skipKey = Ui.Pressed("next") || Ui.Clicked() || Ui.Pressed("esc");
                    if (finalCard && skipKey && endTime > 1f)
                    {
                        // Progress is reset when the fade starts, not when the menu loads.
                        GameProgress.Reset();
                        FadeTo("MainMenu");
                    }
                    else if (!finalCard && skipKey && endTime > 0.6f)
                        skip = true;
                    break;
            }
        }

        /// <summary>
        /// Yes plays a fire burst and fades to the village scene. No turns limbo into heaven in
        /// place.
        /// </summary>
        void Answer(bool keepKilling)
        {
            if (keepKilling)
            {
                Lanlerix.Audio.LanlerixSfx.Play2D("fire_burst", 1f, 0.8f);
                FadeTo("VillageTest");
            }
            else
            {
                // Must come first: it sets kind to Heaven, which StartEnding reads to choose
                // HeavenScene over HellScene.
                SetupHeaven();
                StartEnding(HeavenText(GameProgress.Current));
            }
        }

        /// <summary>
        /// Only arms the fade. The load happens in Update once fade reaches 1, and a later call
        /// replaces the target.
        /// </summary>
        void FadeTo(string scene)
        {
            fadingOut = true;
            fadeTarget = scene;
        }

        // ---------- концовки ----------

        void StartEnding(List<string> text)
        {
            // Restarting endTime makes the 0.6 s skip guard count from the start of the ending.
            mode = Mode.Ending;
            ending = text;
            endTime = 0;
            SetControl(false);
            // Each scene reads the text by position. Heaven uses entries 0–2 as subtitles and hell
            // uses 0–3. Both leave the last entry, a title and subtitle split by a newline, for
            // the card.
            StartCoroutine(kind == GameProgress.Afterlife.Hell ? HellScene() : HeavenScene());
        }

        /// <summary>
        /// Ставит главных актёров сцены: герой под своей камерой выключается,
        /// Ждан со стороны встаёт на его место и смотрит на Лимба.
        /// </summary>
        void StageOn()
        {
            // Without an end camera or actor nothing is staged. The player keeps its own camera,
            // which Place then moves.
            if (endCam == null || actor == null) return;
            // The actor takes the player's spot, turned horizontally toward Limbo. It faces world
            // forward when Limbo is missing or on the same spot.
            Vector3 gp = player != null ? player.transform.position : Vector3.zero;
            Vector3 to = limbo != null ? limbo.position - gp : Vector3.forward;
            to.y = 0;
            actor.SetPositionAndRotation(gp, Quaternion.LookRotation(to.sqrMagnitude > 0.01f ? to.normalized : Vector3.forward));
            actor.gameObject.SetActive(true);
            endCam.gameObject.SetActive(true);
            // Disabling the player hides its camera and model, so Place switches to endCam.
            if (player != null) player.SetActive(false);
        }

        /// <summary>
        /// Рай: огонь на Ждане гаснет, камера показывает каравай, Лимб уходит,
        /// а камера поднимается над Жданом.
        /// </summary>
        IEnumerator HeavenScene()
        {
            // Must run first, because hp and f are read from the staged actor.
            StageOn();
            // SetupHeaven hid Limbo, so it is shown again for the cutscene.
            if (limbo != null) limbo.gameObject.SetActive(true);
            if (heavenProps != null) heavenProps.SetActive(true);

            Vector3 hp = actor != null ? actor.position : Vector3.zero;
            Vector3 f = actor != null ? actor.forward : Vector3.forward;
            // The actor's right vector on the ground plane. Shots are placed with f and r relative
            // to where the actor faces.
            Vector3 r = Vector3.Cross(Vector3.up, f);
            Anim(LimboAnim, "Idle");
            // Fire and light die from full to zero over 4 s, alongside the first shots.
            StartCoroutine(FireTo(0f, 4f));

            endFadeColor = Color.white;
            // The white overlay starts opaque and clears over 1.5 s while the orbit plays.
            endFade = 1f;
            StartCoroutine(EndFade(0f, 1.5f));

            Say(ending[0]);
            // Angles -150 to -100 plus 180 give 30° to 80° clockwise from the actor's facing, seen
            // from above. The camera circles 4.2 out and 1.7 above the center for 7 s.
            yield return Orbit(hp + Vector3.up * 1.4f, 4.2f, 1.7f, -150, -100, 7f);
            Say(ending[1]);
            // Without a bread reference, the shot aims at a point 5 ahead of the actor and 3 to
            // its right.
            Vector3 bp = bread != null ? bread.position : hp + f * 5f + r * 3f;
            yield return Shot(6f, bp + Vector3.up * 0.45f - f * 1.7f + r * 0.7f,
                bp + Vector3.up * 0.3f - f * 1.1f + r * 0.4f,
                bp, bp + Vector3.up * 0.05f);
            Say(ending[2]);
            // Limbo walks off while the next shot moves behind the actor, looking from 8 to 14
            // units ahead.
            StartCoroutine(LimboLeaves(f));
            yield return Shot(7f, hp - f * 2.2f + r * 0.7f + Vector3.up * 1.8f,
                hp - f * 1.6f + r * 0.5f + Vector3.up * 1.7f,
                hp + f * 8f + Vector3.up * 1.5f, hp + f * 14f + Vector3.up * 1.6f);

            // Clearing the subtitle leaves only the rising fade over the crane shot.
            Say("");
            // Crane ends on a fully white overlay. FinalCard then only flips the flag.
            yield return Crane(hp, 6f, Color.white);
            yield return FinalCard();
        }

        /// <summary>
        /// Looked up on each use. It yields null when Limbo is missing, and Anim then does nothing.
        /// </summary>
        Animator LimboAnim =>
            limbo != null ? limbo.GetComponentInChildren<Animator>() : null;

        /// <summary>
        /// Лимб уходит вперёд, туда, куда смотрит Ждан.
        /// </summary>
        IEnumerator LimboLeaves(Vector3 f)
        {
            if (limbo == null) yield break;
            // Waits 1.5 s in real time, then walks at 1.1 units a second for up to 8 s, about 8.8
            // units, unless skipped.
            yield return new WaitForSecondsRealtime(1.5f);
            limbo.rotation = Quaternion.LookRotation(f);
            Anim(LimboAnim, "Walk");
            float t = 0;
            while (t < 8f && !skip)
            {
                // The step uses the previous frame's delta, and time is added after the yield, so
                // the loop counts real frames.
                limbo.position += f * 1.1f * Time.unscaledDeltaTime;
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Ад: убитые жители стоят в огне, камера обходит Ждана, смотрит на Лимба,
        /// и огонь на Ждане разгорается.
        /// </summary>
        IEnumerator HellScene()
        {
            StageOn();
            if (hellCrowd != null)
            {
                hellCrowd.SetActive(true);
                // Each animator gets Cower with 70% chance and Pray otherwise. A random start
                // offset of up to 1 s keeps the crowd out of step.
                foreach (var a in hellCrowd.GetComponentsInChildren<Animator>())
                    Anim(a, Random.value < 0.7f ? "Cower" : "Pray",
                        Random.value);
            }
            Vector3 hp = actor != null ? actor.position : Vector3.zero;
            Vector3 f = actor != null ? actor.forward : Vector3.forward;
            Vector3 r = Vector3.Cross(Vector3.up, f);
            if (limbo != null)
            {
                limbo.gameObject.SetActive(true);
                // Limbo is turned to face the same way as the actor.
                limbo.rotation = Quaternion.LookRotation(f);
            }
            // The fire rises from 30% to full in half a second.
            StartCoroutine(FireTo(1f, .5f));

            endFadeColor = Color.black;
            endFade = 1f;
            StartCoroutine(EndFade(0f, 1.5f));

            Say(ending[0]);
            // Angles 160 to 230 plus 180 give 340° to 410°, that is -20° to 50°. This is a low
            // swing, 0.6 up at radius 3.6, around the actor's front.
            yield return Orbit(hp + Vector3.up * 1.3f, 3.6f, .6f, 160, 230, 7f);
            Say(ending[1]);
            // Sweeps the view from 70° on one side of the actor's facing to 70° on the other over
            // 8 s.
            yield return Pan(hp + Vector3.up * 1.7f, f, -70, 70, 8f);
            Say(ending[2]);
            // With no Limbo, the shot looks at a point 14 units ahead of the actor.
            Vector3 lp = limbo != null ? limbo.position : hp + f * 14f;
            yield return Shot(6f, hp - f * 1.8f + r * 0.8f + Vector3.up * 1.9f,
                hp - f * 1.2f + r * 0.6f + Vector3.up * 1.8f,
                lp + Vector3.up * 1.4f, lp + Vector3.up * 1.6f);
            Say(ending[3]);
            // Runs alongside the final close-up, pushing the fire past full.
            StartCoroutine(Flare());
            yield return Shot(6f, hp + f * 2.6f + Vector3.up * 1.7f,
                hp + f * 1.7f + Vector3.up * 1.75f,
                hp + Vector3.up * 1.6f, hp + Vector3.up * 1.7f);

            Say("");
            // Crane ends on a fully black overlay before the card.
            yield return Crane(hp, 6f, Color.black);
            yield return FinalCard();
        }

        IEnumerator FinalCard()
        {
            // Resetting endTime makes the card's fade-in and the 1 s guard before leaving both
            // count from here.
            finalCard = true;
            endTime = 0;
            Say("");
            yield break;
        }

        /// <summary>Плавно меняет силу огня и света на герое.</summary>
        IEnumerator FireTo(float to, float dur)
        {
            if (actorFire == null) yield break;
            var em = actorFire.emission;
            const float rate = 90f;
            if (!actorFire.isPlaying) actorFire.Play();
            // A rising target starts from 0.3 and a falling one from 1. For example, FireTo(0, 4)
            // at t = 2 gives k 0.5: 45 particles a second and light 7.
            float from = to > .5f ? .3f : 1f;
            for (float t = 0; t < dur; t += Time.unscaledDeltaTime)
            {
                float k = Mathf.Lerp(from, to, t / dur);
                em.rateOverTime = rate * k;
                if (actorLight != null) actorLight.intensity = 14f * k;
                yield return null;
            }
            // Sets the exact end value, since t rarely lands on dur.
            em.rateOverTime = rate * to;
            if (actorLight != null) actorLight.intensity = 14f * to;
        }

        /// <summary>В аду огонь на герое разгорается сильнее.</summary>
        IEnumerator Flare()
        {
            if (actorFire == null) yield break;
            var em = actorFire.emission;
            for (float t = 0; t < 5f && !skip; t += Time.unscaledDeltaTime)
            {
                // k climbs from 1 to 2.6 over 3 s and then holds until 5 s: rate 90 to 234, light
                // 14 to 36.4. Nothing is set after the loop, so a skip keeps the value reached.
                float k = 1f + 1.6f * Mathf.Clamp01(t / 3f);
                em.rateOverTime = 90f * k;
                if (actorLight != null) actorLight.intensity = 14f * k;
                yield return null;
            }
        }

        // ---------- камера катсценами ----------

        /// <summary>Плавный проезд между двумя точками, взгляд плавно тоже.</summary>
        IEnumerator Shot(float dur, Vector3 from, Vector3 to,
            Vector3 lookFrom, Vector3 lookTo)
        {
            float t = 0;
            while (t < dur && !skip)
            {
                // SmoothStep eases in and out. Position and look target share k, so they arrive
                // together, and a skip leaves the camera where it is.
                float k = Mathf.SmoothStep(0, 1, t / dur);
                Place(Vector3.Lerp(from, to, k), Vector3.Lerp(lookFrom, lookTo, k));
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        /// <summary>Орбита вокруг цели на постоянных радиусе и высоте.</summary>
        IEnumerator Orbit(Vector3 center, float radius, float height,
            float a0, float a1, float dur)
        {
            Vector3 f = actor != null ? actor.forward : Vector3.forward;
            float t = 0;
            while (t < dur && !skip)
            {
                float k = Mathf.SmoothStep(0, 1, t / dur);
                // For a0 = -150, a1 = -100, the angle runs from 30° to 80° while k goes from 0 to
                // 1.
                float ang = Mathf.Lerp(a0, a1, k) + 180f;   // 180 — камера от героя
                // Angles are measured from the actor's facing, not from world axes.
                Vector3 dir = Quaternion.AngleAxis(ang, Vector3.up) * f;
                Place(center + dir * radius + Vector3.up * height, center);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        /// <summary>Камера на месте героя, голова поворачивается — осмотреться.</summary>
        IEnumerator Pan(Vector3 eye, Vector3 f, float a0, float a1, float dur)
        {
            float t = 0;
            while (t < dur && !skip)
            {
                float k = Mathf.SmoothStep(0, 1, t / dur);
                Vector3 dir = Quaternion.AngleAxis(Mathf.Lerp(a0, a1, k), Vector3.up) * f;
                // The camera sits 1.3 above eye and half a unit back along the view. It looks at a
                // point 10 ahead and 0.6 lower, so it tilts slightly down.
                Place(eye + Vector3.up * 1.3f - dir * .5f, eye + dir * 10f - Vector3.up * .6f);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        /// <summary>Последний крюк: камера поднимается и улетает, взгляд падает на героя.</summary>
        IEnumerator Crane(Vector3 c, float dur, Color fadeColor)
        {
            Vector3 f = actor != null ? actor.forward : Vector3.forward;
            // Rises from 3 behind and 3 up to 9 behind and 26 up, always looking 0.8 above c.
            Vector3 from = c - f * 3f + Vector3.up * 3f;
            Vector3 to = c - f * 9f + Vector3.up * 26f;
            endFadeColor = fadeColor;
            // The fade waits 55% of dur and fills the rest. For dur 6, that is a 3.3 s wait and
            // 2.7 s to opaque.
            StartCoroutine(EndFade(1f, dur, dur * .55f));
            for (float t = 0; t < dur && !skip; t += Time.unscaledDeltaTime)
            {
                float k = Mathf.SmoothStep(0, 1, t / dur);
                Place(Vector3.Lerp(from, to, k), c + Vector3.up * .8f);
                yield return null;
            }
            // Forced opaque after the loop, so the card opens on full shade even when the crane
            // was skipped.
            endFade = 1f;
        }

        IEnumerator EndFade(float to, float dur, float delay = 0f)
        {
            if (delay > 0) yield return new WaitForSecondsRealtime(delay);
            // Read after the delay, so the fade starts from whatever value endFade holds by then.
            float from = endFade;
            // The 0.01 floor avoids division by zero when delay reaches dur.
            float d = Mathf.Max(.01f, dur - delay);
            for (float t = 0; t < d; t += Time.unscaledDeltaTime)
            {
                // A skip stops the fade, so it cannot undo the full shade that Crane forces.
                if (skip) yield break;
                endFade = Mathf.Lerp(from, to, t / d);
                yield return null;
            }
            endFade = to;
        }

        void Place(Vector3 pos, Vector3 look)
        {
            // endCam counts only while active, which StageOn arranges. Otherwise the main camera
            // is moved.
            var c = endCam != null && endCam.isActiveAndEnabled ? endCam : cam;
            if (c == null) return;
            c.transform.position = pos;
            // Skips the rotation when look and pos coincide, where LookRotation would get a zero
            // vector.
            if ((look - pos).sqrMagnitude > .0001f)
                c.transform.rotation = Quaternion.LookRotation(look - pos);
        }

        void Say(string text) { subtitle = text; subTime = 0; }

        static void Anim(Animator a, string state, float offset = 0f)
        {
            // Inactive animators are skipped. A missing state falls back to Idle, and if Idle is
            // missing too nothing plays. offset is seconds into the target state.
            if (a == null || !a.isActiveAndEnabled) return;
            int hash = Animator.StringToHash(state);
            if (!a.HasState(0, hash))
                hash = Animator.StringToHash("Idle");
            if (a.HasState(0, hash))
                a.CrossFadeInFixedTime(hash, 0.3f, 0, offset);
        }

        // ---------- окружения ----------

        void SetupHeaven()
        {
            // Setting kind here also turns the OnGUI scene fade white.
            kind = GameProgress.Afterlife.Heaven;
            Lanlerix.Audio.LanlerixMusic.Play("heaven");
            if (cam != null) cam.backgroundColor = HeavenSky;
            if (endCam != null) endCam.backgroundColor = HeavenSky;
            RenderSettings.fogColor = HeavenSky;
            // Multiplies the current intensity rather than setting it.
            if (sun != null) { sun.color = new Color32(255, 232, 192, 255); sun.intensity *= 1.4f; }
            var z = player != null ? player.GetComponent<Lanlerix.Vfx.ZhdanFireVfx>() : null;
            if (z != null) z.heatOverride = 0;
            // Hidden here. HeavenScene shows it again after staging.
            if (limbo != null) limbo.gameObject.SetActive(false);
        }

        void SetupHell()
        {
            Lanlerix.Audio.LanlerixMusic.Play("hell");

            if (cam != null) cam.backgroundColor = HellSky;
            if (endCam != null) endCam.backgroundColor = HellSky;
            RenderSettings.fogColor = HellSky;
            // These distances take effect only when the fog mode is linear.
            RenderSettings.fogStartDistance = 5f;
            RenderSettings.fogEndDistance = 45f;
            if (ground != null)
            {
                // A property block recolors this renderer without touching the shared material.
                // Both names are set to cover shaders using _BaseColor or _Color.
                var mpb = new MaterialPropertyBlock();
                mpb.SetColor("_BaseColor", HellGround);
                mpb.SetColor("_Color", HellGround);
                ground.SetPropertyBlock(mpb);
            }
            if (sun != null) sun.color = new Color32(255, 122, 24, 255);
            if (limbo != null) limbo.gameObject.SetActive(false);
            if (hellFire != null) { hellFire.gameObject.SetActive(true); hellFire.Play(); }
            var z = player != null ? player.GetComponent<Lanlerix.Vfx.ZhdanFireVfx>() : null;
            // Sets heatOverride to 1 and fuel decay to zero on the player's components. This
            // happens before StageOn disables the player.
            if (z != null) z.heatOverride = 1f;
            var f = player != null ? player.GetComponent<Lanlerix.Combat.ZhdanFuel>() : null;
            if (f != null) f.decayPerSecond = 0f;
        }

        /// <summary>
        /// Toggles movement, combat and look together. Off frees and shows the cursor so dialogue
        /// buttons can be clicked.
        /// </summary>
        void SetControl(bool on)
        {
            if (player != null)
            {
                var m = player.GetComponent<Lanlerix.Movement.ZhdanMovement>();
                var c = player.GetComponent<Lanlerix.Combat.ZhdanCombat>();
                var l = player.GetComponent<Lanlerix.Movement.FirstPersonLook>();
                if (m != null) m.enabled = on;
                if (c != null) c.enabled = on;
                if (l != null) l.enabled = on;
            }
            Cursor.lockState = on ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !on;
        }

        // ---------- ui ----------

        void OnGUI()
        {
            float w = Screen.width, h = Screen.height;
            // UI scale factor. Every pixel size below is multiplied by it.
            float s = Ui.S;

            switch (mode)
            {
                case Mode.Walk:
                    GUI.Label(new Rect(0, h * 0.08f, w, 60 * s), "ЛИМБ", Ui.Title(54, Ui.Ink));
                    GUI.Label(new Rect(0, h - 90 * s, w, 40 * s),
                        "Иди к Лимбу", Ui.Text(24, Ui.Gray, TextAnchor.MiddleCenter));
                    break;

                case Mode.Talk:
                    DrawTalk(w, h, s);
                    break;

                case Mode.Ending:
                    DrawEnding(w, h, s);
                    break;
            }

            // Drawn last so it covers everything: black for hell, white for limbo and heaven.
            if (fade > 0f)
                Ui.Shade(kind == GameProgress.Afterlife.Hell ? Color.black : Color.white, fade);
        }

        void DrawTalk(float w, float h, float s)
        {
            // A panel 1040 wide and 230 tall, centered, with its top 300 above the bottom edge,
            // all scaled by s.
            var box = new Rect(w * .5f - 520 * s, h - 300 * s, 1040 * s, 230 * s);
            Ui.Panel(box, .96f);
            // Портрет Лимба.
            if (limboImage != null)
            {
                // Height is the box height minus 36, 194 scaled. Width keeps the image aspect, so
                // a 512×1024 image gets 97 scaled.
                var port = new Rect(box.x + 18 * s, box.y + 18 * s,
                    (box.height - 36 * s) * limboImage.width / limboImage.height, box.height - 36 * s);
                GUI.DrawTexture(port, limboImage, ScaleMode.ScaleToFit);
                Ui.Frame(port, Ui.Ink, 2);
            }
            float tx = box.x + 150 * s;
            GUI.Label(new Rect(tx, box.y + 14 * s, 400 * s, 34 * s),
                "Лимб", Ui.Text(24, Ui.Blood, TextAnchor.UpperLeft));
            // line stays in range, since it starts at 0 and grows only while not on the last line.
            string text = lines[line];
            // печать надписи — посимвольно
            int shown = Mathf.Clamp(Mathf.FloorToInt(lineTime * 40f), 0, text.Length);
            GUI.Label(new Rect(tx, box.y + 52 * s, box.width - 180 * s, 100 * s),
                text.Substring(0, shown), Ui.Text(30, Ui.Ink, TextAnchor.UpperLeft));

            if (line < lines.Count - 1)
            {
                GUI.Label(new Rect(box.x, box.yMax - 38 * s, box.width - 20 * s, 30 * s),
                    "Пробел — дальше", Ui.Text(18, Ui.Gray, TextAnchor.MiddleRight));
            }
            else if (shown >= text.Length)
            {
                float bw = 400 * s, bh = 58 * s;
                float by = box.yMax - bh - 18 * s;
                if (Ui.Button(new Rect(tx, by, bw, bh), "1 · Да. Пусть горят")) Answer(true);
                if (Ui.Button(new Rect(tx + bw + 24 * s, by, bw, bh), "2 · Нет. Хватит")) Answer(false);
            }
        }

        void DrawEnding(float w, float h, float s)
        {
            bool hell = kind == GameProgress.Afterlife.Hell;
            // Each letterbox bar is 11% of the screen height.
            float bars = h * .11f;
            if (!finalCard)
            {
                // киношные поля
                Ui.Fill(new Rect(0, 0, w, bars), Color.black);
                Ui.Fill(new Rect(0, h - bars, w, bars), Color.black);
            }
            // Drawn after the bars so a fade covers them too, and before the subtitle so the text
            // stays readable over it.
            if (endFade > 0f) Ui.Shade(endFadeColor, endFade);
            if (!finalCard)
            {
                if (!string.IsNullOrEmpty(subtitle))
                {
                    int shown = Mathf.Clamp(Mathf.FloorToInt(subTime * 40f), 0, subtitle.Length);
                    GUI.Label(new Rect(w * .1f, h - bars + 12 * s, w * .8f, bars),
                        subtitle.Substring(0, shown), Ui.Text(30, Ui.Paper, TextAnchor.UpperCenter));
                }
                GUI.Label(new Rect(0, h - 36 * s, w - 24 * s, 30 * s),
                    "Пробел — пропустить", Ui.Text(16, Ui.Gray, TextAnchor.MiddleRight));
            }
            else
            {
                // The last ending entry holds the title and subtitle, split on the newline.
                string[] parts = ending[ending.Count - 1].Split('\n');
                var prev = GUI.color;
                // Alpha reaches 1 after about 0.83 s of the card.
                GUI.color = new Color(1, 1, 1, Mathf.Clamp01(endTime * 1.2f));
                GUI.Label(new Rect(0, h * .36f, w, 120 * s),
                    parts[0], Ui.Title(110, hell ? Ui.Blood : Ui.Ink));
                if (parts.Length > 1)
                    GUI.Label(new Rect(0, h * .36f + 125 * s, w, 60 * s),
                        parts[1], Ui.Title(38, hell ? Ui.Fire : Ui.Gray));
                GUI.color = prev;
                // The prompt appears at 1 s, the same moment Update starts accepting the key.
                if (endTime > 1f)
                    GUI.Label(new Rect(0, h - 60 * s, w, 40 * s),
                        "Пробел — в главное меню", Ui.Text(20, Ui.Gray, TextAnchor.MiddleCenter));
            }
        }
    }
}
