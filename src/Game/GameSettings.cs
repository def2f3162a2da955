/*
 * Keeps four static settings, loads them from PlayerPrefs only once, and Apply pushes them into
 * audio volume, music volume, each active ZhdanInput and each active MangaGloom. DrawPanel edits
 * the statics with sliders and calls Apply on every GUI pass, so changes show at once, while Save
 * writes them back only when the caller asks.
 */
using UnityEngine;

namespace Lanlerix.Game
{
    /// <summary>
    /// Настройки: громкость, музыка, чувствительность мыши и манга-фильтр; хранятся в PlayerPrefs.
    /// Панель рисуется через Ui.
    /// </summary>
    public static class GameSettings
    {
        public static float Volume = 1f;
        public static float Music = 1f;
        public static float Sensitivity = 1f;
        public static bool Gloom = true;

        /// <summary>
        /// Later Load calls do nothing, so values edited in memory are not overwritten by stored
        /// ones.
        /// </summary>
        static bool loaded;

        public static void Load()
        {
            if (loaded) return;
            loaded = true;
            Volume = PlayerPrefs.GetFloat("lanlerix.volume", 1f);
            Music = PlayerPrefs.GetFloat("lanlerix.music", 1f);
            Sensitivity = PlayerPrefs.GetFloat("lanlerix.sens", 1f);
            // Stored as 1 or 0, on by default.
            Gloom = PlayerPrefs.GetInt("lanlerix.gloom", 1) == 1;
        }

        public static void Save()
        {
            PlayerPrefs.SetFloat("lanlerix.volume", Volume);
            PlayerPrefs.SetFloat("lanlerix.music", Music);
            PlayerPrefs.SetFloat("lanlerix.sens", Sensitivity);
            PlayerPrefs.SetInt("lanlerix.gloom", Gloom ? 1 : 0);
            PlayerPrefs.Save();
        }

        /// <summary>Применить звук, чувствительность и фильтр; baseSensitivity - у каждой сцены своя.</summary>
        public static void Apply(float baseSensitivity = 0.1f)
        {
            Load();
            AudioListener.volume = Volume;
            Lanlerix.Audio.LanlerixMusic.VolumeScale = Music;
            // Only active objects are changed; inputs that appear later keep their value until
            // Apply runs again.
            foreach (var input in Object.FindObjectsByType<Lanlerix.Movement.ZhdanInput>(FindObjectsInactive.Exclude))
                input.mouseSensitivity = baseSensitivity * Sensitivity;
            foreach (var g in Object.FindObjectsByType<Lanlerix.Style.MangaGloom>(FindObjectsInactive.Exclude))
                g.intensity = Gloom ? 1f : 0f;
        }

        // Панель настроек на IMGUI: ползунки и кнопки Ui, без Canvas.
        public static void DrawPanel(float w, float h, float s, System.Action onDone)
        {
            Ui.Shade(Ui.Paper, 0.7f);
            var r = new Rect(w * 0.5f - 300f * s, h * 0.5f - 210f * s, 600f * s, 420f * s);
            Ui.Panel(r, 0.95f);
            GUI.Label(new Rect(r.x, r.y + 16f * s, r.width, 50f * s), "Настройки", Ui.Title(36f, Ui.Ink));

            float x = r.x + 40f * s, bw = r.width - 80f * s;
            float y = r.y + 90f * s, sh = 46f * s;

            Volume = Ui.Slider(new Rect(x, y, bw, sh), "Громкость", Volume, 0f, 1f); y += sh + 10f * s;
            Music = Ui.Slider(new Rect(x, y, bw, sh), "Музыка", Music, 0f, 1f); y += sh + 10f * s;
            // Multiplies the base: 2 with a base of 0.1 gives 0.2.
            Sensitivity = Ui.Slider(new Rect(x, y, bw, sh), "Мышь", Sensitivity, 0.2f, 3f); y += sh + 10f * s;
            if (Ui.Button(new Rect(x, y, bw, sh), Gloom ? "Манга-фильтр: вкл" : "Манга-фильтр: выкл", false, true))
                Gloom = !Gloom;

            // Called with its default base of 0.1 and without saving; saving is left to onDone's
            // caller.
            Apply();

            if (Ui.Button(new Rect(r.x + r.width * 0.5f - 120f * s, r.yMax - 70f * s, 240f * s, 52f * s), "Готово", false, true))
                onDone?.Invoke();
        }
    }
}
