namespace Lanlerix.Combat
{
    /// <summary>
    /// Виды ударов Ждана.
    /// </summary>
    public enum AttackKind
    {
        /// <summary>
        /// None means no attack. The animator's upper layer and villager fear both read it.
        /// </summary>
        None,
        Light1,
        Light2,
        Light3,
        Heavy,           // тяжёлый: заряд до отпускания
        DashStrike,
        Uppercut,
        /// <summary>
        /// SlamWave has no upper-layer clip in ZhdanAnimator.StateFor.
        /// </summary>
        SlamWave,
        Fire,            // огонь: поджог догорел
    }

    /// <summary>Фаза удара.</summary>
    public enum AttackPhase
    {
        Idle,
        Charging,
        Windup,
        Active,
        Recovery,
    }
}
