using UnityEngine;

namespace Lanlerix.Movement
{
    /// <summary>Состояния движения Ждана.</summary>
    public enum MoveState
    {
        Grounded,
        Airborne,
        Sliding,
        Dashing,
        /// <summary>
        /// ZhdanAnimator gives slamming priority over dashing, sliding and air.
        /// </summary>
        Slamming,  // молот вниз: удар о землю
    }

    /// <summary>Ввод для симуляции движения на кадр: значение + нажатие.</summary>
    public struct MovementInput
    {
        /// <summary>
        /// Both axes are expected in -1..1.
        /// </summary>
        public Vector2 move;       // x вправо, y вперёд, -1..1
        public bool jumpPressed;   // нажат в этот кадр
        public bool jumpHeld;      // отпущен раньше — короче прыжок
        public bool dashPressed;
        public bool slidePressed;
        public bool slideHeld;
    }
}
