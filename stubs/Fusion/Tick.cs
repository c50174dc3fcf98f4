// Stand-in for Fusion's Tick: the runner's frame counter.
namespace Fusion
{
    public struct Tick
    {
        public int Raw;

        public static implicit operator int(Tick tick) => tick.Raw;
        public override string ToString() => Raw.ToString();
    }
}
