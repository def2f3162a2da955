using UnityEngine;

namespace Lanlerix.Movement
{
    /// <summary>
    /// Тряска и толчки камеры. Камера — ребёнок CameraPivot; её базовое положение пишет
    /// ZhdanCameraMode, тряска ложится сверху, толчок поворачивает камеру и сам оседает.
    /// Время немасштабированное: стоп-кадр замедляет время до 0.02, а камера трясётся.
    /// </summary>
    [DefaultExecutionOrder(50)] // после ZhdanCameraMode (40)
    public class ZhdanCameraFx : MonoBehaviour
    {
        [Tooltip("Локальное положение камеры без тряски (пишет ZhdanCameraMode)")]
        public Vector3 baseLocalOffset;
        [Tooltip("Потолок тряски, м")]
        public float maxShake = 0.4f;
        [Tooltip("Затухание тряски, 1/с")]
        public float shakeDecay = 7f;
        [Tooltip("Частота дрожания, Гц")]
        public float shakeFrequency = 22f;
        [Tooltip("Как быстро толчок возвращается, 1/с")]
        public float punchReturn = 9f;

        float shake;
        Vector3 punch;
        float seed;

        void Awake() => seed = Random.value * 100f;

        /// <summary>Тряска складывается с текущей, до maxShake.</summary>
        public void AddShake(float metres) => shake = Mathf.Min(maxShake, shake + Mathf.Max(0f, metres));

        /// <summary>Толчок поворотом: x — наклон, y — рыскание, z — крен, градусы.</summary>
        public void Punch(Vector3 degrees) => punch += degrees;

        void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            // Шум Перлина около 0.5, так что смещение лежит в ±shake.
            float t = Time.unscaledTime * shakeFrequency;
            var jitter = new Vector3(Mathf.PerlinNoise(t, seed) - 0.5f, Mathf.PerlinNoise(seed, t) - 0.5f, 0f) * (2f * shake);
            transform.localPosition = baseLocalOffset + jitter;
            transform.localRotation = Quaternion.Euler(punch);

            shake *= Mathf.Exp(-shakeDecay * dt);
            punch *= Mathf.Exp(-punchReturn * dt);
        }
    }
}
