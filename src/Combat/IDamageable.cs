using UnityEngine;

namespace Lanlerix.Combat
{
    /// <summary>Какой удар прошёл, куда и с какой силой.</summary>
    public struct HitInfo
    {
        public float damage;
        public Vector3 point;
        /// <summary>
        /// VillagerNpc turns to face −direction, so this points from the attacker toward the
        /// target.
        /// </summary>
        public Vector3 direction;
        /// <summary>
        /// VillagerNpc adds this to its velocity after dividing by its mass.
        /// </summary>
        public Vector3 knockback;
        public AttackKind kind;
        public GameObject attacker;
    }

    /// <summary>Ответ на удар.</summary>
    public struct HitResult
    {
        /// <summary>
        /// VillagerNpc caps this at the health it had left.
        /// </summary>
        public float damageDealt;
        public bool killed;
    }

    /// <summary>Что можно ударить.</summary>
    public interface IDamageable
    {
        bool IsAlive { get; }
        HitResult TakeHit(in HitInfo hit);
    }
}
