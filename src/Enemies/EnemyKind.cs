/*
 * Lists the enemy types, each with a tooltip describing its behaviour. The Executioner is the only
 * kind described as not being interrupted by light hits.
 */
namespace Lanlerix.Enemies
{
    /// <summary>
    /// Пять видов врагов.
    /// </summary>
    public enum EnemyKind
    {
        [UnityEngine.Tooltip("стражник: удар копьём сверху, с шагом вперёд")]
        Spearman,
        [UnityEngine.Tooltip("крестьянин с вилами: быстрый прыжок-выпад, слабый, их много")]
        Pitchfork,
        [UnityEngine.Tooltip("стражник с вёдрами: держит дистанцию, кидает воду дугой")]
        Bucket,
        [UnityEngine.Tooltip("лучник: держит дистанцию, целится, стреляет")]
        Archer,
        [UnityEngine.Tooltip("палач Корней: удар оземь кругом и таран, не сбивается лёгкими ударами")]
        Executioner,
    }
}
