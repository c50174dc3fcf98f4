// Stand-in for Unity.Entities' ComponentLookup<T>: random access to one component type by entity.
using System;

namespace Unity.Entities
{
    public struct ComponentLookup<T> where T : unmanaged, IComponentData
    {
        private EntityManager m_Manager;
        private readonly bool m_ReadOnly;

        internal ComponentLookup(EntityManager manager, bool isReadOnly)
        {
            m_Manager = manager;
            m_ReadOnly = isReadOnly;
        }

        public void Update(ref SystemState state) => m_Manager = state.EntityManager;
        public void Update(SystemBase system) => m_Manager = system.EntityManager;

        public bool HasComponent(Entity entity) => m_Manager.Exists(entity) && m_Manager.HasComponent<T>(entity);
        public bool HasComponent(Entity entity, out bool entityExists)
        {
            entityExists = m_Manager.Exists(entity);
            return entityExists && m_Manager.HasComponent<T>(entity);
        }
        public bool EntityExists(Entity entity) => m_Manager.Exists(entity);

        public bool TryGetComponent(Entity entity, out T componentData)
        {
            if (HasComponent(entity))
            {
                componentData = m_Manager.GetComponentData<T>(entity);
                return true;
            }

            componentData = default;
            return false;
        }

        public T this[Entity entity]
        {
            get => m_Manager.GetComponentData<T>(entity);
            set
            {
                if (m_ReadOnly) throw new InvalidOperationException($"ComponentLookup<{typeof(T).Name}> is read-only.");
                m_Manager.SetComponentData(entity, value);
            }
        }

        /// <summary>
        /// Grants write access even on a read-only lookup, with no check; Unity's safety checks
        /// throw when write access is missing.
        /// </summary>
        public RefRW<T> GetRefRW(Entity entity) => m_Manager.GetRefRW<T>(entity);
        public RefRO<T> GetRefRO(Entity entity) => m_Manager.GetRefRO<T>(entity);
        public RefRW<T> GetRefRWOptional(Entity entity) => HasComponent(entity) ? GetRefRW(entity) : default;
        public RefRO<T> GetRefROOptional(Entity entity) => HasComponent(entity) ? GetRefRO(entity) : default;
    }
}
