namespace Lanlerix.Movement
{
    /// <summary>Ввод боя на кадр: атака и тяжёлый удар.</summary>
    public struct CombatInput
    {
        public bool attackPressed; // лёгкий цикл и выпад
        public bool attackHeld;    // атака удерживается
        public bool heavyHeld;     // тяжёлый: заряд до отпускания
    }
}
