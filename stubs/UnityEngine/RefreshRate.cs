// Stand-in for Unity's RefreshRate: a display refresh rate as a ratio.
namespace UnityEngine
{
    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }
}
