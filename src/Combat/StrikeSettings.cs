/*
 * Holds the serializable tuning for one strike, edited in the inspector as a nested field. It
 * covers damage, the windup, active and recovery timings in seconds with the point at which
 * recovery can be cancelled, reach as a distance and radius in metres, knockback, knock-up and
 * lunge as speeds, and hitstop and camera shake as feedback. Clone uses MemberwiseClone, so the
 * copy holds the same values in its own fields.
 */
using System;
using UnityEngine;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Параметры одного удара.
    /// </summary>
    [Serializable]
    public class StrikeSettings
    {
        public string displayName = "Удар";

        [Tooltip("Урон")]
        public float damage = 10f;
        [Tooltip("Замах до активной фазы, с")]
        public float windup = 0.05f;
        [Tooltip("Активная фаза — кулак бьёт, с")]
        public float active = 0.08f;
        [Tooltip("Откат после удара, с")]
        public float recovery = 0.2f;
        [Tooltip("Через сколько секунд отката можно начать следующий удар")]
        public float cancelAfter = 0.05f;

        [Tooltip("Дальность удара от глаз, м")]
        public float range = 2.2f;
        [Tooltip("Толщина удара (радиус), м")]
        public float radius = 0.45f;

        [Tooltip("Отбрасывание цели по направлению удара, м/с")]
        public float knockback = 4f;
        [Tooltip("Подброс цели вверх, м/с")]
        public float knockUp = 1f;
        [Tooltip("Шаг вперёд в начале удара, м/с (добавляется к скорости героя)")]
        public float lunge;
        [Tooltip("Стоп-кадр при попадании, с")]
        public float hitstop = 0.03f;
        [Tooltip("Тряска камеры при попадании, м")]
        public float shake = 0.03f;

        /// <summary>
        /// Every field is a float or a string, so changing a field on the copy leaves the original
        /// unchanged.
        /// </summary>
        public StrikeSettings Clone() => (StrikeSettings)MemberwiseClone();
    }
}
