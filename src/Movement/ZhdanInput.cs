/*
 * Polls the keyboard, mouse and gamepad directly on each call and turns their state into per-frame
 * snapshots: a MovementInput, a CombatInput, look angles in degrees and one-frame flags for the
 * camera toggle and cursor lock. Devices are merged, with button flags ORed together and the move
 * vector taken from whichever of keyboard or left stick is longer, then clamped to length 1. The
 * component keeps no state beyond its bindings and tuning fields. Every "pressed" flag comes from
 * wasPressedThisFrame, so it is true only in the frame the press happened.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

// Input. Keyboard is the main scheme. Gamepad is a thin layer over the same scheme,
// mouse is look, dash and attack. No delegated
// InputActions — everything is read directly from Gamepad/Keyboard/Mouse.current.

namespace Lanlerix.Movement
{
    [DisallowMultipleComponent]
    public class ZhdanInput : MonoBehaviour
    {
        [Header("Клавиатура")]
        public Key forward = Key.W;
        public Key back = Key.S;
        public Key left = Key.A;
        public Key right = Key.D;
        public Key jump = Key.Space;
        public Key dash = Key.LeftShift;
        [Tooltip("Слайд на земле / граунд-слэм в воздухе")]
        public Key slide = Key.LeftCtrl;
        [Tooltip("Дублирующая клавиша слайда (Ctrl неудобен на некоторых раскладках)")]
        public Key slideAlt = Key.C;
        [Tooltip("Переключить вид: от первого / от третьего лица")]
        public Key cameraToggle = Key.V;

        [Header("Мышь")]
        [Tooltip("Дэш также на боковую кнопку мыши (Mouse 4)")]
        public bool dashOnMouseButton4 = true;

        [Header("Геймпад")]
        public GamepadButton jumpButton = GamepadButton.South;      // A / Cross
        public GamepadButton dashButton = GamepadButton.RightShoulder;
        public GamepadButton slideButton = GamepadButton.East;
        public GamepadButton cameraToggleButton = GamepadButton.RightStick;
        public GamepadButton attackButton = GamepadButton.RightTrigger;    // R2 / RT
        public GamepadButton heavyButton = GamepadButton.LeftTrigger;     // L2 / LT (hold)

        [Tooltip("Скорость поворота камеры правым стиком, град/с")]
        public float gamepadLookSpeed = 220f;

        [Header("Обзор")]
        [Tooltip("Градусов поворота на пиксель движения мыши")]
        public float mouseSensitivity = 0.1f;
        public bool invertY;

        /// <summary>
        /// Keyboard axes add +1 or -1 per key, so opposite keys cancel; W+D gives (1,1), length
        /// about 1.41, which the final clamp cuts to about (0.71,0.71).
        /// </summary>
        public MovementInput ReadMovement()
        {
            var m = new MovementInput();

            var kb = Keyboard.current;
            var mouse = Mouse.current;
            var pad = Gamepad.current;

            Vector2 move = Vector2.zero;

            if (kb != null)
            {
                if (kb[forward].isPressed) move.y += 1f;
                if (kb[back].isPressed) move.y -= 1f;
                if (kb[right].isPressed) move.x += 1f;
                if (kb[left].isPressed) move.x -= 1f;

                m.jumpPressed |= kb[jump].wasPressedThisFrame;
                m.jumpHeld |= kb[jump].isPressed;
                m.dashPressed |= kb[dash].wasPressedThisFrame;
                m.slidePressed |=
                    kb[slide].wasPressedThisFrame || kb[slideAlt].wasPressedThisFrame;
                m.slideHeld |= kb[slide].isPressed || kb[slideAlt].isPressed;
            }

            if (mouse != null && dashOnMouseButton4)
            {
                m.dashPressed |= mouse.backButton.wasPressedThisFrame;
            }

            if (pad != null)
            {
                Vector2 stick = pad.leftStick.ReadValue();
                // The stick is not added to the keyboard vector but replaces it only when longer,
                // so a stick near rest does not override a held key and the two devices never
                // combine past full speed.
                if (stick.sqrMagnitude > move.sqrMagnitude) move = stick;

                m.jumpPressed |= pad[jumpButton].wasPressedThisFrame;
                m.jumpHeld |= pad[jumpButton].isPressed;
                m.dashPressed |= pad[dashButton].wasPressedThisFrame;
                m.slidePressed |= pad[slideButton].wasPressedThisFrame;
                m.slideHeld |= pad[slideButton].isPressed;
            }

            m.move = Vector2.ClampMagnitude(move, 1f);
            return m;
        }

        public CombatInput ReadCombat()
        {
            var c = new CombatInput();

            var mouse = Mouse.current;
            // Mouse buttons count only while the cursor is locked, so a click made with the cursor
            // free produces no attack.
            if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
            {
                c.attackPressed |= mouse.leftButton.wasPressedThisFrame;
                c.attackHeld |= mouse.leftButton.isPressed;
                c.heavyHeld |= mouse.rightButton.isPressed;
            }

            var pad = Gamepad.current;
            if (pad != null)
            {
                c.attackPressed |= pad[attackButton].wasPressedThisFrame;
                c.attackHeld |= pad[attackButton].isPressed;
                c.heavyHeld |= pad[heavyButton].isPressed;
            }

            return c;
        }

        /// <summary>
        /// Mouse delta is already a per-frame distance, so it is only scaled by sensitivity; the
        /// stick is a rate and is scaled by dt, so a full right stick at dt 0.02 gives 220 × 0.02 =
        /// 4.4 degrees, while a 10-pixel mouse move gives 1 degree.
        /// </summary>
        public Vector2 ReadLookDegrees(float dt)
        {
            Vector2 look = Vector2.zero;

            if (Mouse.current != null)
                look += Mouse.current.delta.ReadValue() * mouseSensitivity;

            if (Gamepad.current != null)
                look += Gamepad.current.rightStick.ReadValue() * gamepadLookSpeed * dt;

            // Inversion is applied to the summed value, so it flips both mouse and stick.
            if (invertY) look.y = -look.y;
            return look;
        }

        /// <summary>
        /// True only in the frame the key or button went down; ZhdanCameraMode calls this in each
        /// LateUpdate and flips its view once per press.
        /// </summary>
        public bool CameraTogglePressed()
        {
            bool kb = Keyboard.current != null && Keyboard.current[cameraToggle].wasPressedThisFrame;
            bool pad = Gamepad.current != null && Gamepad.current[cameraToggleButton].wasPressedThisFrame;
            return kb || pad;
        }

        public bool UnlockCursorPressed()
        {
            return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
        }

        public bool LockCursorPressed()
        {
            return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        }
    }
}
