// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
namespace UnityEngine
{
    // A 32-bit layer bit mask; converts implicitly to and from int.
    public struct LayerMask
    {
        int bits;

        public static implicit operator int(LayerMask mask) { return mask.bits; }
        public static implicit operator LayerMask(int bits) { return new LayerMask { bits = bits }; }
    }
}
