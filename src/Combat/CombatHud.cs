/*
 * Draws an IMGUI combat overlay: a fuel tank filled with animated flame, a charge bar while an
 * attack charges, plates with the current move name and series count, a control hint, and rotated
 * screen-wide lines after each hit. Update advances every time-based value with unscaled time, and
 * OnGUI only reads those values and draws. Hits arrive through the combat component's onHit event;
 * OnHit turns each one into an impulse that Update decays and SpeedLines renders. The procedural
 * textures are built once on first draw and shared as static fields by every instance, and all
 * sizes scale with screen height through S.
 */
using Lanlerix.Style;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Минимальный индикатор комбо-ударов.
    /// Текущий приём, серия, заряд удара и топливо.
    /// </summary>
    public class CombatHud : MonoBehaviour
    {
        /// <summary>
        /// combat and fuel may be left empty in the inspector, and Awake then looks for them on the
        /// same GameObject. Without combat nothing is drawn, and without fuel the gauge is skipped.
        /// </summary>
        public ZhdanCombat combat;
        public ZhdanFuel fuel;
        public bool visible = true;
        [Tooltip("Подсказка по клавишам в левом нижнем углу (для тестовых сцен)")]
        public bool showHelp = true;

        // Палитра
        static readonly Color Paper = new Color32(242, 240, 234, 255);
        static readonly Color Ink = new Color32(11, 11, 11, 255);
        static readonly Color Fire = new Color32(255, 122, 24, 255);
        static readonly Color FireCore = new Color32(255, 209, 102, 255);
        static readonly Color FireDeep = new Color32(194, 78, 0, 255);
        static readonly Color Blood = new Color32(163, 18, 28, 255);
        static readonly Color Gray = new Color32(110, 110, 110, 255);

        /// <summary>
        /// The styles are created lazily inside OnGUI because GUI.skin is only usable there. label
        /// doubles as the marker that all four styles exist.
        /// </summary>
        GUIStyle label, big, num, cap;
        MangaGloom gloom;
        /// <summary>
        /// lastName is the text on the move plate, and nameTimer keeps it on screen for 0.8 s after
        /// it was last taken from combat.
        /// </summary>
        string lastName = "";
        float nameTimer;

        // Топливо: текущее (ползёт с запаздыванием), задержанная полоска, вспышка прихода
        float shown = -1, trail = -1, gain;
        float lastFuel = -1;
        /// <summary>
        /// The HideFlags.DontSave set on these textures keeps them out of scene saving.
        /// </summary>
        static Texture2D gradient, tongues, glow, speedLines;

        /// <summary>
        /// impact decays toward 0 at 4.5 per second, and impactMax keeps the strength of the hit
        /// that started the impulse, so impact/impactMax gives the remaining life of the lines.
        /// </summary>
        float impact, impactMax, impactAngle;

        /// <summary>
        /// UI scale against a 1080-pixel-high reference, clamped: 720 px gives 0.667, 540 px clamps
        /// to 0.6, and 4320 px clamps to 2.
        /// </summary>
        static float S => Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f);

        void Awake()
        {
            if (combat == null) combat = GetComponent<ZhdanCombat>();
            if (fuel == null) fuel = GetComponent<ZhdanFuel>();
            gloom = GetComponentInChildren<MangaGloom>();
        }

        void OnEnable()
        {
            // Pairing AddListener in OnEnable with RemoveListener in OnDisable leaves one listener
            // while the HUD is enabled. Awake resolves combat before the first OnEnable.
            if (combat != null) combat.onHit.AddListener(OnHit);
        }

        void OnDisable()
        {
            if (combat != null) combat.onHit.RemoveListener(OnHit);
        }

        void OnHit(AttackKind kind)
        {
            // Hit strength by kind: Heavy and DashStrike give 1, Light3 and Uppercut give 0.7, and
            // any other kind gives 0.45. A weaker hit never replaces a stronger impulse still
            // fading, so after a Heavy a 0.45 hit is ignored until impact falls below 0.45, about
            // 0.12 s later at 4.5 per second.
            float t = kind == AttackKind.Heavy || kind == AttackKind.DashStrike ? 1f
                : kind == AttackKind.Light3 || kind == AttackKind.Uppercut ? 0.7f : 0.45f;
            if (t < impact) return;
            impact = impactMax = t;
            // Each accepted hit picks a new random rotation, so consecutive hits don't draw the
            // same pattern.
            impactAngle = Random.Range(0f, 360f);
        }

        /// <summary>Линии удара по экрану: повёрнуты на случайный угол, гаснут вместе с импульсом удара.</summary>
        void SpeedLines(float w, float h)
        {
            MakeTextures();
            // life runs from 1 down to 0 as the impulse fades, and the 0.01 floor avoids dividing
            // by zero. The opening alpha is 0.85 for a strength-1 hit and 0.85 × lerp(0.6, 1,
            // 0.45) ≈ 0.66 for a 0.45 hit. The square shrinks from 1.5 to 1.35 times the larger
            // screen side as it fades.
            float life = Mathf.Clamp01(impact / Mathf.Max(impactMax, 0.01f));
            float a = 0.85f * life * Mathf.Lerp(0.6f, 1f, impactMax);
            float size = Mathf.Max(w, h) * (1.5f - 0.15f * (1f - life));
            // GUI.matrix and GUI.color are saved and restored so that the rotation and the black
            // tint don't carry over to the rest of this OnGUI pass.
            Matrix4x4 prevM = GUI.matrix;
            Color prevC = GUI.color;
            GUIUtility.RotateAroundPivot(impactAngle, new Vector2(w * 0.5f, h * 0.5f));
            GUI.color = new Color(0, 0, 0, a);
            GUI.DrawTexture(new Rect(w * 0.5f - size * 0.5f, h * 0.5f - size * 0.5f, size, size), speedLines);
            GUI.matrix = prevM;
            GUI.color = prevC;
        }

        void Update()
        {
            var kb = Keyboard.current;
            // F1 toggles the whole HUD. Keyboard.current is null when no keyboard is connected.
            if (kb != null && kb.f1Key.wasPressedThisFrame) visible = !visible;

            // A non-empty name that differs from lastName restarts the 0.8 s timer. Once the timer
            // clears lastName, a name that is still current counts as different on the next frame
            // and is shown again.
            if (combat != null && combat.CurrentName != "" && combat.CurrentName != lastName)
            {
                lastName = combat.CurrentName;
                nameTimer = 0.8f;
            }

            // Unscaled time keeps the HUD animating during hitstop or any other change to
            // Time.timeScale.
            nameTimer -= Time.unscaledDeltaTime;
            if (nameTimer <= 0f) lastName = "";

            impact = Mathf.MoveTowards(impact, 0f, Time.unscaledDeltaTime * 4.5f);

            if (fuel != null)
            {
                float f = fuel.Fuel01;
                float dt = Time.unscaledDeltaTime;
                // The first frame with a fuel component seeds all three values from the real
                // level, so the gauge doesn't animate up from -1.
                if (shown < 0f) shown = trail = lastFuel = f;
                // A rise of more than 0.005 counts as a refill and starts the flash, which fades
                // out in 0.4 s at 2.5 per second.
                if (f > lastFuel + 0.005f) gain = 1f;
                lastFuel = f;
                // Frame-rate-independent exponential easing closes 1 − e^(−14·dt) of the remaining
                // gap each frame, about 21% at 60 fps, so the gap halves in roughly 0.05 s.
                shown = Mathf.Lerp(shown, f, 1f - Mathf.Exp(-dt * 14f));
                // trail snaps up to shown at once but falls at only 0.25 per second. After losing
                // half a tank, the red band therefore takes about 2 s to catch up.
                trail = trail < shown ? shown : Mathf.MoveTowards(trail, shown, dt * 0.25f);
                gain = Mathf.MoveTowards(gain, 0f, dt * 2.5f);
            }
        }

        void OnGUI()
        {
            // The fuel gauge is also hidden when combat is missing, because everything below
            // depends on this check.
            if (!visible || combat == null) return;

            if (label == null)
            {
                label = new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Ink } };
                big = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
                num = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                cap = new GUIStyle(num);
            }

            float w = Screen.width, h = Screen.height, s = S;

            // The hit lines are drawn first so that every other element sits on top of them.
            if (impact > 0.01f) SpeedLines(w, h);

            if (fuel != null) FireGauge(h, s);

            if (combat.Phase == AttackPhase.Charging)
            {
                float ch = combat.Charge01;
                // The bar is 120 by 8 units times S, centred horizontally and 26·S below the
                // middle of the screen. An ink frame 2 px larger surrounds it, and the fill
                // switches to FireCore once Charge01 reaches 1.
                var bar = new Rect(w * 0.5f - 60f * s, h * 0.5f + 26f * s, 120f * s, 8f * s);
                Fill(new Rect(bar.x - 2f, bar.y - 2f, bar.width + 4f, bar.height + 4f), Ink);
                Fill(new Rect(bar.x, bar.y, bar.width * ch, bar.height), ch >= 1f ? FireCore : Fire);
            }

            // Название приёма, под ним серия
            big.fontSize = Mathf.RoundToInt(30f * s);
            // big.fontSize is set on every pass, just above, so the plates follow S when the
            // window is resized. Plate sets the text colour for each call.
            if (lastName != "") Plate(new Rect(w - 360f * s, 70f * s, 330f * s, 48f * s), lastName, Paper);
            // The series plate appears only from the second strike of a series onward.
            if (combat.Series > 1) Plate(new Rect(w - 240f * s, 124f * s, 210f * s, 48f * s), $"серия ×{combat.Series}", FireCore);

            // The hint uses fixed pixel coordinates, not S. The G line is added only when a
            // MangaGloom was found among the children.
            if (showHelp)
                GUI.Label(new Rect(16, h - 130, 420, 110),
                    "ЛКМ — комбо (3 удара)   ПКМ держать — тяжёлый\n" +
                    "ЛКМ в дэше — таран   ЛКМ в слайде — апперкот\n" +
                    "слэм (Ctrl в воздухе) — ударная волна" +
                    (gloom != null ? $"\nG — мрак ({(gloom.IsOn ? "вкл" : "выкл")})" : ""), label);
        }

        /// <summary>Манга-полоса: чёрный блок с огненной чертой слева</summary>
        void Plate(Rect r, string text, Color c)
        {
            // The plate is an 85%-opaque ink block with a Fire stripe 6·S wide on its left edge.
            // Text is right-aligned with a 14·S margin.
            Fill(r, new Color(Ink.r, Ink.g, Ink.b, 0.85f));
            Fill(new Rect(r.x, r.y, 6f * S, r.height), Fire);
            big.normal.textColor = c;
            GUI.Label(new Rect(r.x, r.y, r.width - 14f * S, r.height), text, big);
        }

        /// <summary>Огненный топливный бак: пламя поднимается по уровню топлива</summary>
        void FireGauge(float h, float s)
        {
            MakeTextures();
            // The gauge draws the eased shown value, not the raw fuel. Below 0.3 the warning pulse
            // speeds up from 6 rad/s at 0.3 to 15 rad/s when empty, and the sideways jitter grows
            // from 0 to ±3·S.
            float f = Mathf.Clamp01(shown);
            float t = Time.unscaledTime;
            bool low = f < 0.3f;
            float pulse = low ? 0.5f + 0.5f * Mathf.Sin(t * (6f + (0.3f - f) * 30f)) : 0f;
            float dx = low ? (Mathf.PerlinNoise(t * 20f, 0f) - 0.5f) * 6f * s * (1f - f / 0.3f) : 0f;

            // The tank is 88·S wide and 58% of the screen height. It is centred vertically and
            // then raised by 20·S, sits 46·S from the left edge plus the jitter, and has its inner
            // area inset by 7·S.
            float bw = 88f * s, bh = h * 0.58f;
            var box = new Rect(46f * s + dx, h * 0.5f - bh * 0.5f - 20f * s, bw, bh);
            var inner = new Rect(box.x + 7f * s, box.y + 7f * s, box.width - 14f * s, box.height - 14f * s);

            // Отсвет вокруг бака — тускнеет на пустом
            var prevC = GUI.color;
            // Glow alpha goes from 0.12 when empty to 0.42 when full, plus up to 0.25 during a
            // refill flash. The glow rectangle covers the filled height and extends 1.6 tank
            // widths beyond it on every side.
            GUI.color = new Color(Fire.r, Fire.g, Fire.b, 0.12f + 0.3f * f + 0.25f * gain);
            float gpad = bw * 1.6f;
            GUI.DrawTexture(new Rect(box.x - gpad, inner.yMax - bh * f - gpad, bw + gpad * 2f, bh * f + gpad * 2f), glow);
            GUI.color = prevC;

            // Кромка корпуса: при малом топливе мигает цветом крови
            Color lip = Color.Lerp(Paper, Blood, pulse);
            Fill(new Rect(box.x - 3f * s, box.y - 3f * s, box.width + 6f * s, box.height + 6f * s), lip);
            Fill(box, Ink);
            Fill(inner, new Color(0.10f, 0.06f, 0.04f, 1f));

            float lvl = inner.height * f;
            // След: моментально поднимается с новым топливом, отстаёт вниз
            if (trail > f + 0.002f)
            {
                float yt = inner.yMax - inner.height * trail;
                Fill(new Rect(inner.x, yt, inner.width, inner.height * (trail - f)), Blood);
            }

            if (f > 0.001f)
            {
                var fill = new Rect(inner.x, inner.yMax - lvl, inner.width, lvl);
                // The texture coordinates (0,0,1,f) sample only the bottom f of the gradient. A
                // low tank therefore shows only blood to deep orange, and the yellow core appears
                // only near full.
                GUI.DrawTextureWithTexCoords(fill, gradient, new Rect(0, 0, 1, f));

                // Flame height wanders between 26 and 40 times S by Perlin noise and is scaled
                // down to half when the tank is nearly empty. The flame overlaps the top of the
                // fill by 2·S.
                float tall = (26f + 14f * Mathf.PerlinNoise(t * 3f, 1f)) * s * Mathf.Lerp(0.5f, 1f, f);
                var flame = new Rect(inner.x, fill.y - tall + 2f * s, inner.width, tall);
                // The group clips the flame to the tank interior. When the flame would rise above
                // the inner top, the group starts at that top and ly becomes negative, shifting
                // the flame up so its tips are cut at the rim.
                var gp = new Rect(inner.x, Mathf.Max(inner.y, flame.y),
                    inner.width, flame.yMax - Mathf.Max(inner.y, flame.y));
                GUI.BeginGroup(gp);
                float ly = flame.y - Mathf.Max(inner.y, flame.y);
                GUI.color = Fire;
                // Two tongue layers scroll in opposite directions over 1.3 and 1.1 texture widths,
                // which relies on the tongues texture repeating. The FireCore layer covers only
                // the lower 65% of the flame.
                GUI.DrawTextureWithTexCoords(new Rect(0, ly, inner.width, tall), tongues,
                    new Rect(t * 0.35f, 0, 1.3f, 1));
                GUI.color = FireCore;
                GUI.DrawTextureWithTexCoords(new Rect(0, ly + tall * 0.35f, inner.width, tall * 0.65f), tongues,
                    new Rect(-t * 0.5f + 0.37f, 0, 1.1f, 1));
                // The colour is restored inside the group so that later Fill calls start from the
                // saved tint.
                GUI.color = prevC;
                GUI.EndGroup();

                // The refill flash lays white over the fill at up to 45% opacity.
                if (gain > 0f) Fill(fill, new Color(1, 1, 1, gain * 0.45f));
            }

            // Деления 25/50/75 — белые штрихи
            for (int i = 1; i < 4; i++)
            {
                // Tick marks sit at 25, 50 and 75 percent of the inner height and are drawn on
                // both sides of the tank.
                float ly = inner.yMax - inner.height * i * 0.25f;
                Fill(new Rect(box.xMax - 16f * s, ly - 1.5f * s, 16f * s, 3f * s), Paper);
                Fill(new Rect(box.x, ly - 1.5f * s, 9f * s, 3f * s), Paper);
            }
            // Подпись: при малом топливе пульсирует цветом крови
            cap.fontSize = Mathf.RoundToInt(26f * s);
            // One pulse value drives the lip, the caption and the number, so all three blink in
            // step when fuel is low.
            cap.normal.textColor = low ? Color.Lerp(Paper, Blood, pulse) : Fire;
            GUI.Label(new Rect(box.x - 40f * s, box.y - 44f * s, box.width + 80f * s, 34f * s), "ОГОНЬ", cap);

            // Число под баком: чёрная плашка с цветной чертой снизу
            var tag = new Rect(box.x - 12f * s, box.yMax + 12f * s, box.width + 24f * s, 60f * s);
            Fill(tag, Ink);
            Fill(new Rect(tag.x, tag.yMax - 5f * s, tag.width, 5f * s), low ? Blood : Fire);
            num.fontSize = Mathf.RoundToInt(42f * s);
            num.normal.textColor = low ? Color.Lerp(Paper, Blood, pulse) : Paper;
            // The number uses the raw fuel.Fuel rounded up, not the eased level, so it changes at
            // once, and 0.2 fuel reads as 1.
            GUI.Label(tag, Mathf.CeilToInt(fuel.Fuel).ToString(), num);
        }

        static void MakeTextures()
        {
            // All four textures are created in this single call, so checking gradient alone tells
            // whether they exist.
            if (gradient != null) return;
            gradient = new Texture2D(1, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            for (int i = 0; i < 64; i++)
            {
                // The gradient stops are Blood at row 0 (bottom), FireDeep at 0.5, Fire at 0.85
                // and FireCore at the top, spread over 64 rows.
                float y = i / 63f;
                Color c = y < 0.5f ? Color.Lerp(Blood, FireDeep, y * 2f)
                    : y < 0.85f ? Color.Lerp(FireDeep, Fire, (y - 0.5f) / 0.35f)
                    : Color.Lerp(Fire, FireCore, (y - 0.85f) / 0.15f);
                gradient.SetPixel(0, i, c);
            }
            gradient.Apply();

            // Языки: высота пламени меняется по ширине, текстура повторяется
            tongues = new Texture2D(128, 48, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Repeat, hideFlags = HideFlags.DontSave };
            for (int x = 0; x < 128; x++)
            {
                // Each column gets a flame height of 0.45, plus up to 0.3 and up to 0.2 from two
                // sine harmonics, clamped to 1. Because u covers exactly one period over 128
                // columns and the harmonics are whole numbers, the texture tiles without a seam.
                float u = x / 128f * Mathf.PI * 2f;
                float thr = 0.45f + 0.3f * Mathf.Abs(Mathf.Sin(u * 3)) + 0.2f * Mathf.Abs(Mathf.Sin(u * 5 + 1.3f));
                thr = Mathf.Clamp01(thr);
                for (int y = 0; y < 48; y++)
                {
                    float yy = y / 47f;
                    // Pixels below the column height are opaque. Alpha falls to zero over a band
                    // 0.1 high above it, which softens the tongue edges.
                    float a = Mathf.Clamp01((thr - yy) * 10f);
                    tongues.SetPixel(x, y, new Color(1, 1, 1, a));
                }
            }
            tongues.Apply();

            glow = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // The glow is a radial falloff centred between pixels 15 and 16, and squaring
                    // alpha makes its edge softer. Pixels at distance 1 or more, including the
                    // corners, are transparent.
                    float dx = (x - 15.5f) / 15.5f, dy = (y - 15.5f) / 15.5f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    glow.SetPixel(x, y, new Color(1, 1, 1, a * a));
                }
            glow.Apply();

            // Линии удара: радиальные иглы от центра, разбитые по углу на полосы,
            // гаснут к центру; цвет задаётся при отрисовке
            speedLines = new Texture2D(512, 512, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            // The fixed seed gives the same needle layout on every run. Each of the 90 sectors of
            // 4 degrees gets a width of 0.25 to 1 of its sector and a start radius of 0.42 to
            // 0.67.
            var rnd = new System.Random(5);
            float[] width = new float[90], rin = new float[90];
            for (int i = 0; i < 90; i++)
            {
                width[i] = 0.25f + (float)rnd.NextDouble() * 0.75f;
                rin[i] = 0.42f + (float)rnd.NextDouble() * 0.25f;
            }
            var px = new Color[512 * 512];
            for (int y = 0; y < 512; y++)
                for (int x = 0; x < 512; x++)
                {
                    float dx = (x - 256f) / 256f, dy = (y - 256f) / 256f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    // The angle is mapped to 0..90 sector units. i picks the sector, and frac is
                    // the position across it, with the needle centred at 0.5.
                    float an = (Mathf.Atan2(dy, dx) / (Mathf.PI * 2f) + 1f) % 1f * 90f;
                    int i = Mathf.FloorToInt(an) % 90;
                    float frac = an - Mathf.Floor(an);
                    // A needle starts with zero width at rin, widens to its full width at rin +
                    // 0.5, and fades in over the first 1/6 radius units. Pixels nearer the centre
                    // than rin stay transparent.
                    float w = 0.5f * width[i] * Mathf.Clamp01((r - rin[i]) / 0.5f);
                    float on = Mathf.Abs(frac - 0.5f) < w ? 1f : 0f;
                    on *= Mathf.Clamp01((r - rin[i]) * 6f);
                    // Only alpha is stored. SpeedLines tints the lines black when it draws them.
                    px[y * 512 + x] = new Color(1, 1, 1, on);
                }
            speedLines.SetPixels(px);
            speedLines.Apply();
        }

        /// <summary>
        /// Fill tints Unity's built-in white texture with the given colour and then restores
        /// GUI.color.
        /// </summary>
        static void Fill(Rect r, Color col)
        {
            var c = GUI.color;
            GUI.color = col;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = c;
        }
    }
}
