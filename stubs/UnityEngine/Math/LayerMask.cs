// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
namespace UnityEngine
{
    // A 32-bit layer bit mask; converts implicitly to and from int.
    public struct LayerMask
    {
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
