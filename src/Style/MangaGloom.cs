using UnityEngine;
using UnityEngine.InputSystem;

namespace Lanlerix.Style
{
    /// <summary>
    /// Манга-фильтр на камере: мрак, тушь и бумага. Картинку рисует рендерер, здесь — только
    /// сила фильтра (её ставят настройки) и переключение клавишей G.
    /// </summary>
    public class MangaGloom : MonoBehaviour
    {
        [Tooltip("Сила фильтра, 0 — выключен")]
        [Range(0f, 1f)] public float intensity = 1f;

        public bool IsOn => intensity > 0f;

        void Update()
        {
            var kb = Keyboard.current;
            if (kb != null && kb.gKey.wasPressedThisFrame) intensity = IsOn ? 0f : 1f;
        }
    }
}
