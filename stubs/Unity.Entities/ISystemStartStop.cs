// Stand-in for Unity.Entities' ISystemStartStop: start/stop callbacks of an unmanaged system.
namespace Unity.Entities
{
    public interface ISystemStartStop
    {
        void OnStartRunning(ref SystemState state);
        void OnStopRunning(ref SystemState state);
    }
}
