// Stand-in for Unity.Entities' ISystem: an unmanaged system; World wraps it so it updates like a managed one.
namespace Unity.Entities
{
    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }
}
