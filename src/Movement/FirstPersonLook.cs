using UnityEngine;

namespace Lanlerix.Movement
{
    /// <summary>
    /// Взгляд мышью и правым стиком: рыскание поворачивает тело, наклон — шарнир камеры
    /// (CameraPivot). Щелчок захватывает курсор, Esc отпускает.
    /// </summary>
    [DisallowMultipleComponent]
    public class FirstPersonLook : MonoBehaviour
    {
        public ZhdanInput input;
        [Tooltip("Шарнир взгляда (CameraPivot). Пусто — родитель ZhdanCameraFx")]
        public Transform cameraPivot;
        [Tooltip("Предел наклона вверх и вниз, градусы")]
        public float pitchLimit = 85f;

        float pitch;

        void Awake()
        {
            if (input == null) input = GetComponent<ZhdanInput>();
            if (cameraPivot == null)
            {
                var fx = GetComponentInChildren<ZhdanCameraFx>(true);
                if (fx != null) cameraPivot = fx.transform.parent;
            }
            if (cameraPivot != null) pitch = Mathf.DeltaAngle(0f, cameraPivot.localEulerAngles.x);
        }

        void Update()
        {
            if (input == null) return;
            if (input.UnlockCursorPressed()) { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
            else if (input.LockCursorPressed()) { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }

            // Немасштабированное время: стоп-кадр не замораживает стик.
            Vector2 look = input.ReadLookDegrees(Time.unscaledDeltaTime);
            transform.Rotate(Vector3.up, look.x, Space.World);
            if (cameraPivot == null) return;
            // Мышь вверх — взгляд вверх, то есть наклон по X в минус.
            pitch = Mathf.Clamp(pitch - look.y, -pitchLimit, pitchLimit);
            cameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }
    }
}
