/*
 * Draws an immediate-mode HUD every OnGUI pass: a coloured edge vignette when the player is hurt,
 * health bars over damaged enemies and the boss, a wave scorecard, a sliding announcement banner,
 * a dodge message and the end screens. PlayerTarget's static Hurt and Dodged events set the flash
 * strength and colour and a dodge countdown. Update decays both in unscaled time. All game state
 * is read from a WaveDirector, which is taken from WaveDirector.Instance when not assigned. GUI
 * styles and the vignette texture are built lazily on the first draw.
 */
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// HUD by the book: flat paper/ink/orange, sharp rectangles, no bloom.
    /// Owns nothing — reads WaveDirector + PlayerTarget.
    /// </summary>
    public class GameHud : MonoBehaviour
    {
        static readonly Color Paper = new Color32(242, 240, 234, 255);
        static readonly Color Ink = new Color32(11, 11, 11, 255);
        static readonly Color Fire = new Color32(255, 122, 24, 255);
        static readonly Color Blood = new Color32(163, 18, 28, 255);
        static readonly Color Water = new Color32(94, 134, 168, 255);

        /// <summary>
        /// If left unassigned, this is filled from WaveDirector.Instance in Start and again on each
        /// OnGUI until found; while it is null, only the vignette and enemy bars are drawn.
        /// </summary>
        public WaveDirector director;
        /// <summary>
        /// These are built inside OnGUI because GUI.skin is only usable there; small being null is
        /// the single flag for all four, and mid, big and huge copy small and change only size and
        /// boldness.
        /// </summary>
        GUIStyle small, mid, big, huge;
        /// <summary>
        /// flash is the vignette's alpha and falls by 1.6 per second; dodgeTimer counts down from
        /// 0.7 s, and the dodge text shows while it is positive.
        /// </summary>
        float flash, dodgeTimer;
        Color flashColor = Blood;

        void OnEnable()
        {
            // The events are static, so each subscription must be undone in OnDisable, or the
            // event keeps calling into a disabled or destroyed HUD.
            PlayerTarget.Hurt += OnHurt;
            PlayerTarget.Dodged += OnDodged;
        }

        void OnDisable()
        {
            PlayerTarget.Hurt -= OnHurt;
            PlayerTarget.Dodged -= OnDodged;
        }

        void Start()
        {
            // Removing the handlers before adding them keeps exactly one subscription, and it
            // restores them if PlayerTarget.Reset nulled both events after OnEnable ran.
            OnDisable();
            OnEnable();
            if (director == null)
            {
                director = WaveDirector.Instance;
            }
        }

        void OnHurt(float dmg, bool water, Vector3 from)
        {
            // The dmg value already includes the perk multiplier: dmg 10 gives 0.55, dmg 0 gives
            // 0.35 clamped up to 0.4, and dmg 30 gives 0.95 clamped down to 0.85.
            flash = Mathf.Clamp(0.35f + dmg * 0.02f, 0.4f, 0.85f);
            flashColor = water ? Water : Blood;
        }

        void OnDodged(Vector3 from) => dodgeTimer = 0.7f;

        void Update()
        {
            // Unscaled time lets the flash and dodge text fade even when Time.timeScale is 0.
            flash = Mathf.MoveTowards(flash, 0f, Time.unscaledDeltaTime * 1.6f);
            dodgeTimer -= Time.unscaledDeltaTime;
        }

        Camera cam;
        static Texture2D vignetteTex;

        void OnGUI()
        {
            if (director == null)
            {
                director = WaveDirector.Instance;
            }
            if (small == null)
            {
                small = new GUIStyle(GUI.skin.label) { fontSize = 16, alignment = TextAnchor.MiddleCenter, normal = { textColor = Ink } };
                mid = new GUIStyle(small) { fontSize = 22, fontStyle = FontStyle.Bold };
                big = new GUIStyle(small) { fontSize = 40, fontStyle = FontStyle.Bold };
                huge = new GUIStyle(small) { fontSize = 64, fontStyle = FontStyle.Bold };
            }

            float w = Screen.width, h = Screen.height;

            // the flash, the stain, the ash — edges only, so the screen stays readable
            if (flash > 0.01f)
            {
                // The texture is drawn only when the flash is visible, and it is drawn first so
                // that every other element sits on top of it.
                Vignette(w, h, flashColor, flash);
            }
            // Enemy bars come before the director check, so they still appear with no
            // WaveDirector.
            EnemyBars();

            if (director == null) { return; }

            var phase = director.CurrentPhase;

            // wave scorecard
            if (phase == WaveDirector.Phase.Fighting || phase == WaveDirector.Phase.Break)
            {
                // s scales layout from a 1080-pixel-tall reference and is clamped to 0.6..2; 720p
                // gives about 0.67 and 2160p gives 2.
                float s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f);
                var r = new Rect(w * 0.5f - 210 * s, 18 * s, 420 * s, 84 * s);
                Fill(r, new Color(Ink.r, Ink.g, Ink.b, 0.86f));
                Fill(new Rect(r.x, r.yMax - 4 * s, r.width, 4 * s), Fire);
                // wave pips
                int total = director.WaveCount;
                int cur = director.WaveIndex;
                float pip = 14 * s, gap = 10 * s;
                // This centres the pip row: with 5 waves at s = 1, the row is 5·14 + 4·10 = 110 px
                // wide, so it starts at w/2 − 55.
                float left = w * 0.5f - (total * pip + (total - 1) * gap) * 0.5f;
                float py = r.y + 54 * s;
                for (int i = 0; i < total; i++)
                {
                    var pr = new Rect(left + i * (pip + gap), py, pip, pip);
                    // Cleared waves are solid orange, the current wave pulses between orange and
                    // paper, later waves are grey, and the final wave turns blood red until it is
                    // reached.
                    Color c = i < cur ? Fire : i == cur ? Color.Lerp(Fire, Paper, 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f)) : new Color(0.3f, 0.3f, 0.3f);
                    if (i == total - 1 && i > cur)
                    {
                        c = Blood;
                    }
                    Fill(pr, c);
                }
                var ms = new GUIStyle(mid) { fontSize = Mathf.RoundToInt(26 * s), alignment = TextAnchor.MiddleCenter, normal = { textColor = Paper } };
                // The wave number is shown 1-based; during the break, the phase timer is rounded
                // up, so 2.1 s reads as 3.
                string line = phase == WaveDirector.Phase.Fighting
                    ? $"волна {cur + 1} · врагов {director.Remaining}"
                    : $"передышка {Mathf.CeilToInt(director.PhaseTimer)} с";
                GUI.Label(new Rect(r.x, r.y + 6 * s, r.width, 40 * s), line, ms);
            }

            // announce banner
            if (director.BannerTimer > 0f && director.Banner != "" && Time.timeScale > 0.01f)
            {
                float s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f);
                // The banner fades over the last half second of BannerTimer; at 0.25 s left, alpha
                // is 0.5.
                float a = Mathf.Clamp01(director.BannerTimer * 2f);
                // slide is 1 when the banner appears and reaches 0 at 0.25 s of age, so the panel
                // enters from 120·s pixels to the left of centre.
                float slide = 1f - Mathf.Clamp01(director.BannerAge * 4f);
                var r = new Rect(w * 0.5f - 380 * s - slide * 120 * s, h * 0.24f, 760 * s, 120 * s);
                Fill(r, new Color(Ink.r, Ink.g, Ink.b, 0.85f * a));
                Fill(new Rect(r.x, r.y, r.width, 5 * s), new Color(Fire.r, Fire.g, Fire.b, a));
                Fill(new Rect(r.x, r.yMax - 5 * s, r.width, 5 * s), new Color(Fire.r, Fire.g, Fire.b, a));
                // announcements can carry "НАГРАДА\nсейчас — Факел": subtitle in orange above
                var lines = director.Banner.Split('\n');
                var ins = new GUIStyle(big) { fontSize = Mathf.RoundToInt((lines.Length > 1 ? 22 : 40) * s), normal = { textColor = new Color(Fire.r, Fire.g, Fire.b, a) } };
                var bs = new GUIStyle(big) { fontSize = Mathf.RoundToInt(44f * s), normal = { textColor = new Color(Paper.r, Paper.g, Paper.b, a) } };
                if (lines.Length > 1)
                {
                    GUI.Label(new Rect(r.x, r.y + 10 * s, r.width, 34 * s), lines[0].ToUpperInvariant(), ins);
                    GUI.Label(new Rect(r.x, r.y + 42 * s, r.width, 66 * s), lines[1], bs);
                }
                else
                {
                    GUI.Label(r, director.Banner, bs);
                }
            }

            if (dodgeTimer > 0f)
            {
                var ds = new GUIStyle(mid) { normal = { textColor = Fire } };
                GUI.Label(new Rect(0, h * 0.6f, w, 30), "уклонился!", ds);
            }

            // End screens appear only when director.externalFlow is false; game over uses an ink
            // background with paper text, and victory inverts that.
            if (phase == WaveDirector.Phase.GameOver && !director.externalFlow)
            {
                EndScreen(w, h, Ink, Paper, "ОГОНЬ ПОГАС", director.externalFlow ? "" : $"волна {director.WaveIndex + 1}/{director.WaveCount} · убито: {director.Kills}\n\nR — заново");
            }
            else if (phase == WaveDirector.Phase.Victory && !director.externalFlow)
            {
                // Survived time is shown as minutes:seconds, so 125.4 s reads "2:05".
                EndScreen(w, h, Paper, Ink, "ДЕРЕВНЯ ОТБИТА", $"убито: {director.Kills} · время {Mathf.FloorToInt(director.SurvivedTime / 60)}:{Mathf.FloorToInt(director.SurvivedTime % 60):00}\n\nR — ещё раз");
            }
        }

        void EndScreen(float w, float h, Color bg, Color fg, string title, string sub)
        {
            // A near-opaque backdrop with a blood-red rule across the middle; the title sits above
            // the rule and the subtitle below, at fixed pixel offsets that do not scale with s.
            Fill(new Rect(0, 0, w, h), new Color(bg.r, bg.g, bg.b, 0.88f));
            Fill(new Rect(0, h * 0.5f - 2, w, 4), Blood);
            GUI.Label(new Rect(0, h * 0.5f - 110, w, 90), title, new GUIStyle(huge) { normal = { textColor = fg } });
            GUI.Label(new Rect(0, h * 0.5f + 20, w, 120), sub, new GUIStyle(mid) { normal = { textColor = fg } });
        }

        void EnemyBars()
        {
            // Camera.main is cached and looked up again only while the cache is null.
            if (cam == null) { cam = Camera.main; }
            if (cam == null) { return; }
            // the bar only once somebody's recently hurt, so the swarm stays uncluttered;
            // the boss bar is always shown
            foreach (var e in Enemy.All)
            {
                if (e == null || !e.IsAlive) { continue; }
                bool boss = e.kind == EnemyKind.Executioner;
                // A regular enemy shows a bar only if it was hit within the last 3 s and is below
                // full health; the boss always shows one.
                if (!boss && (e.SinceHit > 3f || e.Health >= e.maxHealth)) { continue; }
                Vector3 head = e.transform.position + Vector3.up * (boss ? 2.6f : 2.2f);
                var sp = cam.WorldToScreenPoint(head);
                // Points behind the camera or more than 40 units in front of it are skipped.
                if (sp.z <= 0 || sp.z > 40) { continue; }
                float bw = boss ? 90f : 50f;
                // Screen points count y from the bottom while GUI rects count from the top, so the
                // value is flipped.
                float y = Screen.height - sp.y;
                var bg = new Rect(sp.x - bw * 0.5f, y, bw, boss ? 7f : 5f);
                Fill(new Rect(bg.x - 1, bg.y - 1, bg.width + 2, bg.height + 2), Ink);
                // The red fill is the clamped health fraction of the bar width; 30 of 60 health
                // fills 25 of 50 px.
                Fill(new Rect(bg.x, bg.y, bg.width * Mathf.Clamp01(e.Health / e.maxHealth), bg.height), Blood);
            }
        }

        static void Vignette(float w, float h, Color c, float a)
        {
            // The texture is built once and shared through a static field; HideAndDontSave keeps
            // it out of the hierarchy and across scene loads.
            if (vignetteTex == null)
            {
                const int R = 256;
                vignetteTex = new Texture2D(R, R, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                var p = new Color32[R * R];
                for (int y = 0; y < R; y++)
                {
                    for (int x = 0; x < R; x++)
                    {
                        // Each pixel is mapped to −1..1 on both axes, with the centre at 0.
                        float nx = x / (R - 1f) * 2f - 1f, ny = y / (R - 1f) * 2f - 1f;
                        // the noise lives in the angle (smooth along the curve, so no grid lines)
                        float ang = Mathf.Atan2(ny, nx);
                        // This wobble depends only on the angle, so it adds up to 0.09 to the
                        // distance and makes the edge ragged without breaking it into blocks.
                        float wob = 0.06f * Mathf.PerlinNoise(ang * 3 + 10, 0.5f) + 0.03f * Mathf.PerlinNoise(ang * 11, 3.3f);
                        // Distance is scaled by √0.85 ≈ 0.92. Alpha is 0 below d = 0.62 and 1
                        // above 1.18, eased by SmoothStep. The corners (d ≈ 1.30) are fully
                        // opaque, while the edge midpoints (d ≈ 0.92) come out around half.
                        float d = Mathf.Sqrt(nx * nx * 0.85f + ny * ny * 0.85f) + wob;
                        float alpha = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.62f, 1.18f, d));
                        p[y * R + x] = new Color32(255, 255, 255, (byte)(alpha * 255));
                    }
                }
                vignetteTex.SetPixels32(p);
                vignetteTex.Apply();
            }
            var old = GUI.color;
            // The white texture is tinted by GUI.color; the 1.15 boost lets the strongest flash of
            // 0.85 reach about 0.98 alpha.
            GUI.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(a * 1.15f));
            GUI.DrawTexture(new Rect(0, 0, w, h), vignetteTex);
            // GUI.color is restored so later draws are not tinted.
            GUI.color = old;
        }

        static void Fill(Rect r, Color c)
        {
            var old = GUI.color;
            GUI.color = c;
            // A solid rectangle is drawn by tinting Unity's built-in white texture.
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = old;
        }
    }
}
