/*
 * Runs a battle scene as a small state machine over Mode. Update reads input for the current mode,
 * OnGUI draws the matching IMGUI screen, and WaveDirector's static events (WaveCleared,
 * PlayerDied, Victory) switch modes from outside. Start subscribes to those events and to the
 * player's attack, dash and slam listeners, then either shows the intro comic or calls Begin,
 * which hands the saved wave to the director. Counters live in the shared GameProgress.Current
 * object and are saved after every cleared wave, death, victory and exit. Dying and Won count down
 * with a fade before Load opens the afterlife scene.
 */
using System.Collections.Generic;
using Lanlerix.Audio;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Movement;
using Lanlerix.Style;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lanlerix.Game
{
    /// <summary>
    /// Поток боя: комикс-вступление, подсказки обучения, пауза и настройки,
    /// выбор одного улучшения из трёх между волнами; после смерти или победы — переход в загробье.
    /// Всё рисуется через IMGUI, никакого Canvas.
    /// </summary>
    [DefaultExecutionOrder(-40)]
    public class GameFlow : MonoBehaviour
    {
        public const string VillageScene = "VillageTest";
        public const string AfterlifeScene = "Afterlife";
        /// <summary>
        /// If this scene is in the build, Start skips the intro comic even when it has not been
        /// seen yet.
        /// </summary>
        public const string ExecutionScene = "Execution";
        public const string MenuScene = "MainMenu";

        /// <summary>
        /// One comic frame; image may be null, in which case DrawIntro gives it no width and draws
        /// only the caption, whose Length it reads to type it out.
        /// </summary>
        [System.Serializable]
        public class Slide
        {
            public Texture2D image;
            [TextArea] public string text;
        }

        [Tooltip("Комикс-вступление: картинка и подпись")]
        public List<Slide> intro = new List<Slide>();

        /// <summary>
        /// Settings is entered from the pause panel and returns through settingsReturn to the mode
        /// that opened it.
        /// </summary>
        enum Mode { Playing, Settings, Intro, Paused, Upgrade, Dying, Won }

        /// <summary>
        /// Starts as Playing, the enum's zero value, until Start picks Intro or calls Begin.
        /// </summary>
        Mode mode;
        Mode settingsReturn;
        WaveDirector director;
        GameObject player;
        /// <summary>
        /// Time scale restored on unpause; a scale at or below 0.5 is not kept, so unpausing from a
        /// slowed moment resumes at 1.
        /// </summary>
        float savedTimeScale = 1f;

        int slide;
        /// <summary>
        /// Unscaled seconds since the current slide appeared; drives the fade-in, the typing of the
        /// caption and the 0.35 s input guard.
        /// </summary>
        float slideTime;
        /// <summary>
        /// Alpha of the full-screen fade, from 0 to 1, raised only during Dying and Won.
        /// </summary>
        float fade;
        float endTimer;

        /// <summary>
        /// Cards of the current upgrade choice; set in OnWaveCleared and set back to null in Pick.
        /// </summary>
        List<Upgrades.Def> offer;
        /// <summary>
        /// Index into Hints of the hint on screen, or -1 when none is shown.
        /// </summary>
        int hint = -1;
        float hintTime;
        /// <summary>
        /// Order matters: hints 0 to 3 are completed by the matching action through HintDone, while
        /// 4 and 5 only go away on their timer.
        /// </summary>
        static readonly string[] Hints =
        {
            "<b>ЛКМ</b> — удары: левой, правой, размах",
            "<b>ПКМ</b> — держи и отпусти: «Кувалда». Сильный замах поджигает",
            "<b>Shift</b> — дэш. Во время дэша удары проходят мимо",
            "<b>Пробел</b>, в воздухе <b>Ctrl</b> — удар оземь",
            "<b>Красное на снегу</b> — сюда сейчас ударят. Уходи",
            "Топливо — это жизнь. Бей, чтобы гореть. <b>V</b> — вид от третьего лица"
        };

        /// <summary>
        /// Resets the time scale and loads settings; DefaultExecutionOrder(-40) runs this ahead of
        /// default-order scripts.
        /// </summary>
        private void Awake()
        {
            Time.timeScale = 1f;
            GameSettings.Load();
        }

        void Start()
        {
            // Director and player may both be missing; every later use checks for null.
            director = WaveDirector.Instance;
            var movement = FindAnyObjectByType<ZhdanMovement>();
            player = movement != null ? movement.gameObject : null;
            if (director != null)
            {
                // Wave start is left to this flow: the director is started explicitly from Begin
                // with the saved wave.
                director.autoStart = false;
                director.externalFlow = true;
            }
            // These events are static, so OnDestroy must remove the handlers or a destroyed
            // instance would stay subscribed after the scene reloads.
            WaveDirector.WaveCleared += OnWaveCleared;
            WaveDirector.PlayerDied += OnDied;
            WaveDirector.Victory += OnVictory;

            if (player != null)
            {
                var combat = player.GetComponent<ZhdanCombat>();
                if (combat != null) combat.onAttackStart.AddListener(OnAttack);
                if (movement != null)
                {
                    // HintDone ignores these calls unless that hint is the one currently shown.
                    movement.onDash.AddListener(() => HintDone(2));
                    movement.onSlamStart.AddListener(() => HintDone(3));
                }
                PlayerTarget.Find();
                Upgrades.ApplyAll(player);
            }

            // 0.1 is this scene's base mouse sensitivity, which the settings slider multiplies.
            GameSettings.Apply(0.1f);

            bool executionInBuild = Application.CanStreamedLevelBeLoaded(ExecutionScene);
            // The comic plays only when it was never seen, slides exist and the execution scene is
            // absent from the build.
            if (!GameProgress.Current.introSeen && intro.Count > 0 && !executionInBuild)
                StartComic();
            else
                Begin();
        }

        void OnDestroy()
        {
            WaveDirector.WaveCleared -= OnWaveCleared;
            WaveDirector.PlayerDied -= OnDied;
            WaveDirector.Victory -= OnVictory;
            // Leaves time running even if the object dies while paused.
            Time.timeScale = 1f;
        }

        void StartComic()
        {
            // Player controls are off and the cursor is free while slides are shown.
            SetControl(false);
            mode   = Mode.Intro;
            slide  = 0;
            slideTime = 0f;
            LanlerixMusic.Play("limbo");
        }

        /// <summary>Старт боя: первый или продолжение после смерти.</summary>
        void Begin()
        {
            var p = GameProgress.Current;
            // Marks the intro seen and saves even when Esc skipped the comic, so it does not come
            // back.
            p.introSeen = true;
            GameProgress.Save();

            mode = Mode.Playing;
            SetControl(true);
            LanlerixMusic.Play("battle");

            // Death count takes priority over wave: deaths 0 and wave 3 give the return banner,
            // and both 0 give the first-start banner.
            string banner = p.deaths > 0 ? $"Смерть {p.deaths}. Ждан вернулся"
                          : p.wave > 0   ? "Ждан вернулся" : "Отомсти им, Ждан";
            if (director != null)
                director.Begin(p.wave, banner);

            // Until the tutorial is finished, each Begin restarts hints from the first one.
            if (!p.tutorialDone)
            {
                hint = 0;
                hintTime = 0f;
            }
        }

        void SetControl(bool on)
        {
            // Components missing from the player are skipped; the array is built anew on every
            // call.
            if (player != null)
                foreach (var b in new Behaviour[] { player.GetComponent<ZhdanMovement>(),
                                                    player.GetComponent<ZhdanCombat>(),
                                                    player.GetComponent<FirstPersonLook>() })
                    if (b != null) b.enabled = on;
            // Cursor is locked and hidden while playing, free and visible in any menu.
            Cursor.lockState = on ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !on;
        }

        void Pause(bool on)
        {
            if (on)
            {
                // timeScale 0 freezes scaled time, which is why menu timers and input in Update
                // use unscaled time.
                savedTimeScale = Time.timeScale > 0.5f ? Time.timeScale : 1f;
                Time.timeScale = 0f;
                mode = Mode.Paused;
                SetControl(false);
                AudioListener.pause = true;
            }
            else
            {
                Time.timeScale = savedTimeScale;
                mode = Mode.Playing;
                SetControl(true);
                AudioListener.pause = false;
            }
        }

        // --- циклы ---

        void OnWaveCleared(int wave)
        {
            // wave is the index of the cleared wave, so p.wave becomes the next one to continue
            // from.
            var p = GameProgress.Current;
            p.wave = wave + 1;
            // director.Kills is added only as the difference since the last addition; Kills 12
            // after wave 0 adds 12, and Kills 20 after wave 1 adds 8 more.
            p.kills += director != null ? director.Kills - killsCounted : 0;
            killsCounted = director != null ? director.Kills : 0;
            GameProgress.Save();

            // With WaveCount 5, clearing wave 4 gives 5 >= 5, so no cards appear after the last
            // wave.
            if (director != null && wave + 1 >= director.WaveCount) return; // последняя — без выбора

            offer = Upgrades.Offer(3);
            // Offer may return fewer than three cards; with none the game simply stays in Playing.
            if (offer.Count == 0) return;
            mode = Mode.Upgrade;
            upgradeShownAt = Time.unscaledTime;
            // Set for as long as the cards are up and cleared again in Pick.
            if (director != null) director.holdBreak = true;
            SetControl(false);
        }

        /// <summary>
        /// Part of director.Kills already added to p.kills in this scene.
        /// </summary>
        int killsCounted;
        /// <summary>
        /// Unscaled time at which the cards appeared; the input delay counts from here.
        /// </summary>
        float upgradeShownAt;
        [Tooltip("Сколько секунд после появления карточек улучшений выбор не принимается: чтобы не выбрать случайно, добивая волну")]
        public float upgradeInputDelay = 1.5f;

        /// <summary>
        /// With the default 1.5 and cards shown at 10.0, choices are refused until 11.5.
        /// </summary>
        bool UpgradeLocked => Time.unscaledTime - upgradeShownAt < upgradeInputDelay;

        /// <summary>
        /// Number keys from Update and clicks from DrawUpgrade both end here; invalid indices and a
        /// locked choice are ignored.
        /// </summary>
        void Pick(int i)
        {
            if (offer == null || i < 0 || i >= offer.Count || UpgradeLocked) return;
            Upgrades.Take(offer[i], player);
            LanlerixSfx.Play2D("fire_burst", 0.9f, 1.1f);
            offer = null;
            if (director != null) director.holdBreak = false;
            mode = Mode.Playing;
            SetControl(true);
        }

        void OnDied()
        {
            var p = GameProgress.Current;
            // Death count rises and is saved before the scene changes, so the next Begin shows the
            // death banner.
            p.deaths++;
            if (director != null) { p.kills += director.Kills - killsCounted; killsCounted = director.Kills; p.time += director.SurvivedTime; }
            GameProgress.Save();
            mode = Mode.Dying;
            // Three seconds: the banner ramps in at once and the white fade starts when 1.2 s
            // remain.
            endTimer = 3f;
            SetControl(false);
        }

        void OnVictory()
        {
            var p = GameProgress.Current;
            if (director != null) { p.kills += director.Kills - killsCounted; p.time += director.SurvivedTime; }
            GameProgress.Save();
            mode = Mode.Won;
            // Four seconds, the last 1.2 of them fading to black; player controls stay enabled
            // here.
            endTimer = 4f;
            LanlerixMusic.Play("hell");
            LanlerixMusic.Combat = false;
        }

        void OnAttack(AttackKind k)
        {
            // Light attacks complete hint 0, the heavy attack hint 1, the slam wave hint 3.
            if (k == AttackKind.Light1 || k == AttackKind.Light2 || k == AttackKind.Light3) HintDone(0);
            else if (k == AttackKind.Heavy) HintDone(1);
            else if (k == AttackKind.SlamWave) HintDone(3);
        }

        void HintDone(int i)
        {
            // Only the current hint can be completed, so acting out of order never skips one.
            if (hint == i) NextHint();
        }

        void NextHint()
        {
            hint++;
            hintTime = 0f;
            // After the last hint the tutorial is marked done and saved, so Begin no longer starts
            // hints.
            if (hint >= Hints.Length)
            {
                hint = -1;
                GameProgress.Current.tutorialDone = true;
                GameProgress.Save();
            }
        }

        void Update()
        {
            // Unscaled, so the intro and ending timers keep running at timeScale 0.
            float dt = Time.unscaledDeltaTime;

            switch (mode)
            {
                case Mode.Playing:
                    if (Ui.Pressed("esc")) Pause(true);
                    if (hint >= 0)
                    {
                        // Scaled time, so the hint timer stands still during pause.
                        hintTime += Time.deltaTime;
                        // Hints 4 and 5 advance after 7 s, earlier ones after 14 s without the
                        // matching action.
                        if (hintTime > (hint >= 4 ? 7f : 14f)) NextHint();
                    }
                    break;

                case Mode.Paused:
                    if (Ui.Pressed("esc")) Pause(false);
                    break;

                case Mode.Settings:
                    if (Ui.Pressed("esc")) CloseSettings();
                    break;

                case Mode.Intro:
                    slideTime += dt;
                    // Esc skips the whole comic; returning stops further handling in this frame.
                    if (Ui.Pressed("esc")) { Begin(); return; }
                    // A press within 0.35 s of a slide appearing is ignored, so one quick double
                    // press cannot skip two slides.
                    if ((Ui.Pressed("next") || Ui.Clicked()) && slideTime > 0.35f)
                    {
                        slide++;
                        slideTime = 0f;
                        LanlerixSfx.Play2D("cloth", 0.6f, 1f);
                        if (slide >= intro.Count) { Begin(); return; }
                    }
                    break;

                case Mode.Upgrade:
                    // Keys 1 to 3 map to indices 0 to 2; Pick drops indices beyond a shorter
                    // offer.
                    for (int i = 0; i < 3; i++)
                        if (Ui.Pressed((i + 1).ToString())) Pick(i);
                    break;

                case Mode.Dying:
                case Mode.Won:
                    endTimer -= dt;
                    // Moving by dt / 1.2 per frame takes the fade from 0 to 1 over the last 1.2 s.
                    if (endTimer < 1.2f) fade = Mathf.MoveTowards(fade, 1f, dt / 1.2f);
                    // Victory sends Zhdan to Hell, death to Limbo.
                    if (endTimer <= 0f) { GameProgress.NextAfterlife = mode == Mode.Won ? GameProgress.Afterlife.Hell : GameProgress.Afterlife.Limbo; Load(AfterlifeScene); }
                    break;
            }
        }

        public static void Load(string scene)
        {
            // Resets time and audio pause because the pause menu calls this with both stopped.
            Time.timeScale = 1f;
            AudioListener.pause = false;
            SceneManager.LoadScene(scene);
        }

        // --- настройки ---

        void OpenSettings()
        {
            // Called from the pause panel, so closing returns to Paused.
            settingsReturn = mode;
            mode = Mode.Settings;
        }

        void CloseSettings()
        {
            // Esc and the Done button both end here, so settings are saved either way.
            GameSettings.Save();
            mode = settingsReturn;
        }

        // --- рисование ---

        void OnGUI()
        {
            // Negative depth draws this GUI above IMGUI with a higher depth.
            GUI.depth = -10;
            float w = Screen.width, h = Screen.height, s = Ui.S;

            switch (mode)
            {
                case Mode.Settings:
                    GameSettings.DrawPanel(w, h, s, CloseSettings);
                    break;
                case Mode.Intro:
                    DrawIntro(w, h, s);
                    break;
                case Mode.Paused:
                    DrawPause(w, h, s);
                    break;
                case Mode.Upgrade:
                    DrawUpgrade(w, h, s);
                    break;
                case Mode.Playing:
                    DrawHint(w, h, s);
                    break;
                case Mode.Won:
                    // The victory banner hides once the black fade begins.
                    if (endTimer > 1.2f)
                    {
                        Ui.Fill(new Rect(0f, h * 0.4f, w, 110f * s), new Color(0f, 0f, 0f, 0.75f));
                        GUI.Label(new Rect(0f, h * 0.4f, w, 110f * s), "ПАЛАЧ КОРНЕЙ МЁРТВ", Ui.Title(56f, Ui.Fire));
                    }
                    break;
            }

            if (fade > 0f)
                Ui.Shade(mode == Mode.Dying ? Color.white : Color.black, fade);

            // смерть Ждана: символическое сообщение
            if (mode == Mode.Dying)
            {
                // Ramps from 0 to 1 over the first third of a second: endTimer 3 gives 0, 2.9
                // gives 0.3, 2.67 and below give 1.
                float t = Mathf.Clamp01((3f - endTimer) * 3f);
                float bh = 150f * s;
                float by = h * 0.5f - bh * 0.5f;
                Ui.Fill(new Rect(0f, by, w, bh), new Color(Ui.Ink.r, Ui.Ink.g, Ui.Ink.b, 0.92f * t));
                Ui.Fill(new Rect(0f, by, w, 4f * s), new Color(Ui.Fire.r, Ui.Fire.g, Ui.Fire.b, t));
                Ui.Fill(new Rect(0f, by + bh - 4f * s, w, 4f * s), new Color(Ui.Fire.r, Ui.Fire.g, Ui.Fire.b, t));
                var c = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, t);
                GUI.Label(new Rect(0f, by + 18f * s, w, 80f * s), "ОГОНЬ ПОГАС", Ui.Title(64f, Ui.Paper));
                GUI.Label(new Rect(0f, by + 96f * s, w, 36f * s), "но в золе осталась искра", Ui.Title(24f, Ui.Fire));
                GUI.color = c;
            }
        }

        void DrawPause(float w, float h, float s)
        {
            Ui.Shade(Ui.Paper, 0.6f);
            GUI.Label(new Rect(0f, h * 0.22f, w, 90f * s), "ПАУЗА", Ui.Title(72f, Ui.Ink));

            // Four buttons stacked downward with a 14 * s gap; every size scales with Ui.S.
            float bw = 340f * s, bh = 60f * s, bx = w * 0.5f - bw * 0.5f;
            float by = h * 0.22f + 120f * s;
            if (Ui.Button(new Rect(bx, by, bw, bh), "Продолжить", false, true)) Pause(false);
            by += bh + 14f * s;
            if (Ui.Button(new Rect(bx, by, bw, bh), "Настройки", false, true)) OpenSettings();
            by += bh + 14f * s;
            // Progress is saved before leaving for the menu.
            if (Ui.Button(new Rect(bx, by, bw, bh), "В главное меню", false, true)) { GameProgress.Save(); Load(MenuScene); }
            by += bh + 14f * s;
            if (Ui.Button(new Rect(bx, by, bw, bh), "Выход", false, true)) Quit();

            var p = GameProgress.Current;
            GUI.Label(new Rect(0f, by + bh + 20f * s, w, 30f * s), $"смертей: {p.deaths} · улучшений: {p.upgrades.Count}", Ui.Text(20f, Ui.Ink, TextAnchor.MiddleCenter));
        }

        void DrawIntro(float w, float h, float s)
        {
            if (intro.Count == 0) return;
            // Index is clamped so a slide number past the end draws the last slide.
            var sl = intro[Mathf.Min(slide, intro.Count - 1)];
            Ui.Shade(Ui.Paper, 1f);
            // Fades in over 0.4 s.
            float t = Mathf.Clamp01(slideTime * 2.5f); // лёгкое появление

            // картинка масштабируется по высоте, её пропорции решают остальное
            float ih = h * 0.78f;
            // Width keeps the image's aspect: on a 1080-pixel screen ih is 842.4, and a 1600x900
            // image gets iw 1497.6.
            float iw = sl.image != null ? ih * sl.image.width / sl.image.height : 0f;
            // Centres image and a 640 * s caption column together.
            float x0 = w * 0.5f - (iw + 640f * s) * 0.5f;

            if (sl.image != null)
            {
                var r = new Rect(x0, h * 0.11f, iw, ih);
                var c = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, t);
                GUI.DrawTexture(r, sl.image, ScaleMode.ScaleToFit);
                GUI.color = c;
                Ui.Frame(r, Ui.Ink, 4f);
            }

            // подпись печатается посимвольно
            float tx = x0 + iw + 50f * s;
            var tr = new Rect(tx, h * 0.3f, 590f * s, h * 0.45f);
            // 45 characters per second: after 0.5 s the first 22 are shown.
            int shown = Mathf.Clamp(Mathf.FloorToInt(slideTime * 45f), 0, sl.text.Length);
            GUI.Label(tr, sl.text.Substring(0, shown), Ui.Text(34f, Ui.Ink, TextAnchor.UpperLeft));

            Ui.Fill(new Rect(tr.x, tr.y - 18f * s, 80f * s, 6f * s), Ui.Blood);

            GUI.Label(new Rect(0f, h - 50f * s, w - 30f * s, 40f * s),
                      $"{slide + 1}/{intro.Count}   Пробел — дальше · Esc — пропустить",
                      Ui.Text(18f, Ui.Gray, TextAnchor.MiddleRight));
        }

        void DrawUpgrade(float w, float h, float s)
        {
            if (offer == null) return;
            Ui.Shade(Color.black, 0.55f);
            GUI.Label(new Rect(0f, h * 0.14f, w, 70f * s), "ОГОНЬ РАСТЁТ", Ui.Title(56f, Ui.FireCore));
            GUI.Label(new Rect(0f, h * 0.14f + 70f * s, w, 36f * s), "выбери одно · 1, 2, 3 или мышью", Ui.Title(22f, Ui.Paper));

            bool locked = UpgradeLocked;
            float cw = 330f * s, ch = 300f * s, gap = 30f * s;
            // Three cards at s = 1 take 3 * 330 + 2 * 30 = 1050 pixels.
            float total = offer.Count * cw + (offer.Count - 1) * gap;
            float x0 = w * 0.5f - total * 0.5f;
            float y0 = h * 0.34f;

            for (int i = 0; i < offer.Count; i++)
            {
                var r = new Rect(x0 + i * (cw + gap), y0, cw, ch);
                var d = offer[i];
                // наведение — только когда карточкой реально можно пользоваться
                bool hover = !locked && r.Contains(Event.current.mousePosition);

                Ui.Panel(r, 1f);
                if (hover) Ui.Frame(r, Ui.Fire, 5f);
                GUI.Label(new Rect(r.x, r.y + 18f * s, r.width, 40f * s), (i + 1).ToString(), Ui.Title(34f, Ui.Blood));
                GUI.Label(new Rect(r.x + 16f * s, r.y + 66f * s, r.width - 32f * s, 70f * s), d.title, Ui.Title(30f, Ui.Ink));
                GUI.Label(new Rect(r.x + 24f * s, r.y + 150f * s, r.width - 48f * s, 120f * s), d.text, Ui.Text(22f, Ui.Ink, TextAnchor.UpperCenter));

                int taken = Upgrades.Count(d.id);
                if (d.max > 1)
                    GUI.Label(new Rect(r.x, r.yMax - 40f * s, r.width, 30f * s), $"{taken}/{d.max}", Ui.Text(18f, Ui.Gray, TextAnchor.MiddleCenter));

                // пока свежую пачку не рассмотрели, её не берут
                if (locked)
                    Ui.Fill(r, new Color(0f, 0f, 0f, 0.45f));
                else if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    // Pick clears the offer, so the loop must not read it again.
                    Pick(i);
                    break;
                }
            }

            if (locked)
            {
                // Progress of the input delay from 0 to 1; Max avoids division by zero when the
                // delay is 0.
                float t = Mathf.Clamp01((Time.unscaledTime - upgradeShownAt) / Mathf.Max(upgradeInputDelay, 0.01f));
                Ui.Fill(new Rect(x0, y0 + ch + 24f * s, total, 6f * s), new Color(1f, 1f, 1f, 0.15f));
                Ui.Fill(new Rect(x0, y0 + ch + 24f * s, total * t, 6f * s), Ui.Fire);
            }
        }

        void DrawHint(float w, float h, float s)
        {
            // Also guards against an index that Update has not yet reset.
            if (hint < 0 || hint >= Hints.Length) return;
            var bar = new Rect(w * 0.5f - 340f * s, h - 150f * s, 680f * s, 54f * s);
            Ui.Panel(bar, 0.9f);
            Ui.Fill(new Rect(bar.x, bar.y, 8f * s, bar.height), Ui.Fire);
            GUI.Label(new Rect(bar.x + 20f * s, bar.y, bar.width - 30f * s, bar.height), Hints[hint], Ui.Text(22f, Ui.Ink, TextAnchor.MiddleLeft));
        }

        static void Quit()
        {
            // Progress is saved before the application quits.
            GameProgress.Save();
            Application.Quit();
        }
    }

    // --- прогресс: хранится в PlayerPrefs как JSON ---

    [System.Serializable]
    public class GameProgress
    {
        /// <summary>
        /// The whole progress object is stored as one JSON string under this key.
        /// </summary>
        const string Key = "lanlerix.progress";

        public int wave;                       // с какой волны продолжать
        public int deaths;
        public int kills;
        public float time;
        public bool tutorialDone;
        public bool introSeen;
        public int bestWave;
        public List<string> upgrades = new List<string>();

        public enum Afterlife { Limbo, Heaven, Hell }

        static GameProgress current;
        /// <summary>
        /// Loaded on first access, after which every caller shares the same instance until Reset
        /// replaces it.
        /// </summary>
        public static GameProgress Current
        {
            get { return current ?? (current = Load()); }
        }

        /// <summary>В какой уголок загробья отправить Ждана после боя.</summary>
        public static Afterlife NextAfterlife = Afterlife.Limbo;

        /// <summary>Есть ли что продолжать.</summary>
        public static bool CanContinue =>
            Current.introSeen && (Current.wave > 0 || Current.deaths > 0 || Current.upgrades.Count > 0);

        static GameProgress Load()
        {
            // A missing key, empty string or unparsable JSON gives fresh defaults; parse
            // exceptions are swallowed.
            var json = PlayerPrefs.GetString(Key, "");
            if (!string.IsNullOrEmpty(json))
            {
                try { return JsonUtility.FromJson<GameProgress>(json) ?? new GameProgress(); }
                catch { }
            }
            return new GameProgress();
        }

        public static void Save()
        {
            var p = Current;
            // Best wave only ever rises, and only when progress is saved.
            p.bestWave = Mathf.Max(p.bestWave, p.wave);
            PlayerPrefs.SetString(Key, JsonUtility.ToJson(p));
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            // A new run keeps the best wave and the finished tutorial; everything else, introSeen
            // included, is cleared, so CanContinue turns false.
            var best = Current.bestWave;
            var tutorial = Current.tutorialDone;
            current = new GameProgress { bestWave = best, tutorialDone = tutorial };
            Save();
        }
    }
}
