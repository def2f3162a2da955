// Lanlerix. Главное меню

using UnityEngine;

namespace Lanlerix.Game
{
    /// <summary>
    /// Drives the menu scene. Each frame the camera is moved along a swinging arc around the hero,
    /// and the title and buttons are drawn with IMGUI. Mode decides what is shown: Main shows the
    /// buttons, Settings shows the settings panel, and Leaving fades the screen to black before the
    /// chosen scene is loaded.
    /// </summary>
    public class MainMenu : MonoBehaviour
    {
        public const string SceneName = "MainMenu";

        public Camera cam;
        [Tooltip("Вокруг кого ходит камера (Ждан)")]
        public Transform focus;
        [Tooltip("Куда смотрит Ждан (в сторону деревни)")]
        public Vector3 front = Vector3.forward;
        public float radius = 4.6f;
        public float height = 1.35f;
        [Tooltip("Размах дуги камеры, градусы")]
        public float arc = 38f;
        [Tooltip("Период качания дуги, секунды")]
        public float period = 70f;

        public Vector3 pyre;

        enum Mode { Main, Settings, Leaving }
        Mode mode = Mode.Main;
        /// <summary>
        /// fade starts at 1, so the scene opens fully black and fades in. titleIn counts seconds
        /// since start and drives the title's alpha.
        /// </summary>
        float time, fade = 1f, titleIn;
        /// <summary>
        /// Leave sets target, and Update reads it once the fade-out reaches full black.
        /// </summary>
        string target;

        /// <summary>
        /// Restores normal time scale and unpauses the audio listener. Settings are loaded here so
        /// that Start can apply them.
        /// </summary>
        void Awake()
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            GameSettings.Load();
        }

        void Start()
        {
            GameSettings.Apply(0.1f);
            Lanlerix.Audio.LanlerixMusic.Play("menu");
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // огонь оживает сразу: запускаются стоящие дочерние системы частиц
            foreach (var ps in FindObjectsByType<ParticleSystem>())
            {
                // Only particle systems that are stopped, have a parent, and whose parent has no
                // ParticleSystem are started. Play(true) also starts their own child systems,
                // which is how nested systems are reached.
                if (!ps.isPlaying && ps.transform.parent != null &&
                    ps.transform.parent.GetComponent<ParticleSystem>() == null)
                    ps.Play(true);
            }
            // все дробные параметры аниматора героя сбрасываются в ноль
            var heroAnim = focus != null ? focus.GetComponentInChildren<Animator>() : null;
            // Every float parameter on the first Animator under focus is set to 0. Parameters of
            // other types are left unchanged.
            if (heroAnim != null)
                foreach (var p in heroAnim.parameters)
                    if (p.type == AnimatorControllerParameterType.Float)
                        heroAnim.SetFloat(p.name, 0f);

            // Places the camera at once, so the first rendered frame already uses the arc
            // position.
            Place(0f);
        }

        // позиция камеры на дуге
        public void Place(float t)
        {
            // With no camera or focus both Start and Update do nothing here, instead of throwing.
            if (cam == null || focus == null) return;
            // front is flattened onto the ground plane. If it is zero or nearly vertical
            // (sqrMagnitude ≤ 0.01), world forward is used instead.
            var dir = front; dir.y = 0; dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.forward;
            // The angle swings around 25° by ±arc/2, one full cycle every period seconds. With the
            // defaults it runs from 6° to 44° and back over 70 s.
            var swing = 25f + Mathf.Sin(t * 2f * Mathf.PI / period) * arc * 0.5f;
            var offset = Quaternion.AngleAxis(swing, Vector3.up) * dir;
            var look = focus.position + Vector3.up * 1.15f;
            // The net height above focus is height plus a slow bob of ±0.25. With the defaults
            // that is 1.10 to 1.60.
            var pos = look + offset * radius + Vector3.up * (height - 1.15f + 0.25f * Mathf.Sin(t * 0.21f));
            cam.transform.position = pos;
            // The aim point is shifted 1.25 units along Cross(up, look − pos), which is horizontal
            // and to the camera's right. Subtracting it aims left of the hero, so the hero sits
            // right of screen centre while the menu is drawn on the left.
            cam.transform.rotation = Quaternion.LookRotation(look - Vector3.Cross(Vector3.up, look - pos).normalized * 1.25f - pos);
        }

        void Update()
        {
            // Unscaled delta keeps the camera and the fades moving whatever Time.timeScale is.
            float dt = Time.unscaledDeltaTime;
            time += dt; titleIn += dt;
            Place(time);

            // While leaving, fade rises at 1.4 per second, about 0.71 s from clear to black.
            // Settings input and fade-in are skipped during this time.
            if (mode == Mode.Leaving)
            {
                fade += dt * 1.4f;
                if (fade >= 1f) GameFlow.Load(target);
                return;
            }
            // Fade-in runs at 0.7 per second, about 1.43 s from black, and is clamped at 0.
            fade = Mathf.Max(0f, fade - dt * 0.7f);
            // Esc only matters in Settings; in Main mode it does nothing.
            if (mode == Mode.Settings && Ui.Pressed("esc")) CloseSettings();
        }

        void Leave(string scene)
        {
            // Mode is not checked here. Repeat calls are held off because DrawMain disables the
            // buttons once mode leaves Main.
            target = scene; mode = Mode.Leaving;
            Lanlerix.Audio.LanlerixSfx.Play2D("fire_burst", 0.8f, 0.7f);
        }

        public void Continue() => Leave("VillageTest");
        /// <summary>
        /// Progress is reset before leaving. "Execution" is chosen only if that scene can be
        /// loaded; otherwise the game goes to the village scene.
        /// </summary>
        public void NewGame() { GameProgress.Reset(); Leave(Application.CanStreamedLevelBeLoaded("Execution") ? "Execution" : "VillageTest"); }
        public void OpenSettings() => mode = Mode.Settings;
        /// <summary>
        /// Settings are saved on every close. This path serves both Esc and the panel's own
        /// callback.
        /// </summary>
        public void CloseSettings() { GameSettings.Save(); mode = Mode.Main; }

        // ---------- интерфейс ----------
        void OnGUI()
        {
            // A lower depth draws this GUI above OnGUI calls that use a higher depth.
            GUI.depth = -10;
            float w = Screen.width, h = Screen.height, s = Ui.S;

            // тёмная полоска слева: текст читается на любом фоне
            float w1 = w * 0.6f / 96;
            for (int i = 0; i < 96; i++)
            {
                float t = 1f - i / 96f;
                Ui.Fill(new Rect(i * w1, 0, w1 + 1, h),
                    new Color(0, 0, 0, 0.85f * t * t));
            }

            // The settings panel replaces the buttons; the dark strip stays behind both.
            if (mode == Mode.Settings) { GameSettings.DrawPanel(w, h, s, CloseSettings); }
            else DrawMain(w, h, s);

            // The fade is drawn last, so it covers everything else.
            if (fade > 0f) Ui.Shade(Color.black, Mathf.Clamp01(fade));
        }

        void DrawMain(float w, float h, float s)
        {
            float x = 110 * s;
            // Title alpha stays 0 until 0.6 s, then climbs by 0.8 per second and reaches 1 at 1.85
            // s.
            float titleA = Mathf.Clamp01((titleIn - 0.6f) * 0.8f);

            // GUI.color's alpha tints the title, the underline and the subtitle together. It is
            // restored afterwards.
            var c = GUI.color; GUI.color = new Color(1, 1, 1, titleA);
            // Ui.Title returns a shared style that is reset on every call, so a copy is taken
            // before its alignment is changed.
            var title = new GUIStyle(Ui.Title(150, Ui.Paper)) { alignment = TextAnchor.MiddleLeft };
            GUI.Label(new Rect(x, h * 0.12f, w * 0.5f, 170 * s), "ЖДАН", title);
            Ui.Fill(new Rect(x + 6 * s, h * 0.12f + 168 * s, 210 * s, 7 * s), Ui.Fire);
            var sub = new GUIStyle(Ui.Title(28, Ui.Fire)) { alignment = TextAnchor.MiddleLeft };
            GUI.Label(new Rect(x + 4 * s, h * 0.12f + 182 * s, w * 0.5f, 44 * s), "его хотели сжечь", sub);
            GUI.color = c;

            float bw = 380 * s, bh = 62 * s, y = h * 0.12f + 280 * s;
            // Buttons react only in Main mode and once the title is over half visible, which is
            // after about 1.225 s.
            bool on = mode == Mode.Main && titleA > 0.5f;
            var p = GameProgress.Current;

            // When continuing is possible, its button is added and the rest move down one slot.
            // The wave number is shown counting from 1.
            if (GameProgress.CanContinue)
            {
                if (Ui.Button(new Rect(x, y, bw, bh), $"Продолжить · волна {p.wave + 1}", true, on)) Continue();
                y += bh + 16 * s;
            }
            if (Ui.Button(new Rect(x, y, bw, bh), "Новая игра", true, on)) NewGame();
            y += bh + 16 * s;
            if (Ui.Button(new Rect(x, y, bw, bh), "Настройки", true, on)) OpenSettings();
            y += bh + 16 * s;
            if (Ui.Button(new Rect(x, y, bw, bh), "Выход", true, on)) Quit();

            y += bh + 26 * s;
            // The record line appears after any best wave or death. It shows the higher of the
            // best and current waves, counting from 1.
            if (p.bestWave > 0 || p.deaths > 0)
                GUI.Label(new Rect(x, y, bw, 30 * s),
                    $"лучшее: волна {Mathf.Max(p.bestWave, p.wave) + 1} · смертей: {p.deaths}",
                    Ui.Text(20, Ui.Gray, TextAnchor.MiddleLeft));

            GUI.Label(new Rect(0, h - 44 * s, w - 30 * s, 34 * s), "Lanlerix · 2026",
                Ui.Text(16, Ui.Gray, TextAnchor.MiddleRight));
        }

        /// <summary>
        /// Progress is saved before Application.Quit, which has no effect inside the editor.
        /// </summary>
        static void Quit()
        {
            GameProgress.Save();
            Application.Quit();
        }
    }

    // дрожание света факела: яркость и дальность пляшут
    [RequireComponent(typeof(Light))]
    public class TorchFlicker : MonoBehaviour
    {
        public float intensity = 6f;
        [Range(0f, 0.6f)] public float amount = 0.25f;
        public float speed = 9f;

        /// <summary>
        /// The light's starting range, captured once, so each frame scales from it instead of from
        /// the last frame's value.
        /// </summary>
        Light lamp;
        float seed;
        float range;

        void Awake()
        {
            lamp = GetComponent<Light>();
            // A random noise offset per torch, so several torches don't flicker in step.
            seed = Random.value * 50f;
            range = lamp.range;
        }

        void Update()
        {
            // Two noise layers are weighted 0.7 and 0.3, the second 2.7 times faster, giving a
            // value near 0..1.
            float n = Mathf.PerlinNoise(Time.time * speed, seed) * 0.7f
                      + Mathf.PerlinNoise(Time.time * speed * 2.7f, seed + 9f) * 0.3f;
            // k spans 1 ± amount. With amount 0.25 and intensity 6, brightness moves between 4.5
            // and 7.5, and range between 0.99 and 1.01 of its base.
            float k = 1f + amount * (n - 0.5f) * 2f;
            lamp.intensity = intensity * k;
            // дальность дрожит вместе со светом
            lamp.range = range * (0.96f + 0.04f * k);
        }
    }
}
