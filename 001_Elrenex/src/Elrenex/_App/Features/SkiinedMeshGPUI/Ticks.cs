/*
 * Turns a StopWatchTimer's scaled milliseconds into ticks (ten per millisecond) at the shared
 * GlobalTimeSpeed, and returns how far they lie past a given count.
 */
namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public static class Ticks {
        public const uint TicksPerSecond = 10000;
        public const double SecondsPerTick = 1f / TicksPerSecond;

        public static ulong CalcDeltaTicks(in ulong ticks, in StopWatchTimer s)
        {
            s.TimeMultiplier = GlobalTimeSpeed;
          
            ulong scaledMilliseconds = (ulong)(s.Tick() * (TicksPerSecond / 1000d));

            ulong deltaMilliseconds = scaledMilliseconds - ticks;

            // Rounds down to whole milliseconds: 1237 scaled ticks minus 1000 gives 237, which
            // becomes 230.
            ulong deltaTicks = (deltaMilliseconds / 10) * 10;

            return deltaTicks;
        }

        public static double GlobalTimeSpeed = 1;
    }
}
