// Stand-in for Unity.Entities' WorldUnmanaged: the unmanaged view of a World (time and entity manager).
namespace Unity.Entities
{
    public struct WorldUnmanaged
    {
        private readonly World m_World;

        internal WorldUnmanaged(World world) { m_World = world; }

        public Unity.Core.TimeData Time => m_World.Time;
        public EntityManager EntityManager => m_World.EntityManager;
        public bool IsCreated => m_World != null && m_World.IsCreated;
        public string Name => m_World?.Name;
    }
}
