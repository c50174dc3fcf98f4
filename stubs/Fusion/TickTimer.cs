// Stand-in for Fusion's TickTimer: a timer against the runner's simulation time.
namespace Fusion
{
    public struct TickTimer : INetworkStruct
    {
        /// <summary>
        /// A time target against SimulationTime, unlike Fusion's TickTimer, which stores a target
        /// tick.
        /// </summary>
        private float _target;
        private bool _running;

        public static TickTimer None => default;

        public bool IsRunning => _running;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds)
        {
            return new TickTimer { _target = runner.SimulationTime + delayInSeconds, _running = true };
        }

        public static TickTimer CreateFromTicks(NetworkRunner runner, int ticks) => CreateFromSeconds(runner, ticks * runner.DeltaTime);

        public bool Expired(NetworkRunner runner) => _running && runner.SimulationTime >= _target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !_running || Expired(runner);

        public float? RemainingTime(NetworkRunner runner) => _running ? System.Math.Max(_target - runner.SimulationTime, 0f) : null;
    }
}
