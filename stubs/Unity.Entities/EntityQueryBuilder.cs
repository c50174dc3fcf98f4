// Stand-in for Unity.Entities' EntityQueryBuilder: collects All / Any / None types and builds an EntityQuery.
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct EntityQueryBuilder
    {
        private List<ComponentType> m_All;
        private List<ComponentType> m_Any;
        private List<ComponentType> m_None;
        private EntityQueryOptions m_Options;

        /// <summary>
        /// The allocator is ignored and the lists are ordinary managed lists, unlike Unity, which
        /// allocates the builder's storage with it.
        /// </summary>
        public EntityQueryBuilder(Allocator allocator)
        {
            m_All = new List<ComponentType>();
            m_Any = new List<ComponentType>();
            m_None = new List<ComponentType>();
            m_Options = EntityQueryOptions.Default;
        }

        public EntityQueryBuilder WithAll<T1>() { m_All.Add(ComponentType.ReadOnly<T1>()); return this; }
        public EntityQueryBuilder WithAll<T1, T2>() { WithAll<T1>(); return WithAll<T2>(); }
        public EntityQueryBuilder WithAll<T1, T2, T3>() { WithAll<T1, T2>(); return WithAll<T3>(); }
        public EntityQueryBuilder WithAll<T1, T2, T3, T4>() { WithAll<T1, T2, T3>(); return WithAll<T4>(); }
        public EntityQueryBuilder WithAllRW<T1>() { m_All.Add(ComponentType.ReadWrite<T1>()); return this; }
        public EntityQueryBuilder WithAllRW<T1, T2>() { WithAllRW<T1>(); return WithAllRW<T2>(); }
        public EntityQueryBuilder WithAny<T1>() { m_Any.Add(ComponentType.ReadOnly<T1>()); return this; }
        public EntityQueryBuilder WithAny<T1, T2>() { WithAny<T1>(); return WithAny<T2>(); }
        public EntityQueryBuilder WithNone<T1>() { m_None.Add(ComponentType.Exclude<T1>()); return this; }
        public EntityQueryBuilder WithNone<T1, T2>() { WithNone<T1>(); return WithNone<T2>(); }
        public EntityQueryBuilder WithOptions(EntityQueryOptions options) { m_Options = options; return this; }

        private EntityQueryDesc Desc() => new EntityQueryDesc { All = m_All.ToArray(), Any = m_Any.ToArray(), None = m_None.ToArray(), Options = m_Options };

        public EntityQuery Build(EntityManager entityManager) => entityManager.CreateEntityQuery(Desc());
        public EntityQuery Build(ref SystemState systemState) => systemState.GetEntityQuery(Desc());
        public EntityQuery Build(SystemBase systemBase) => systemBase.EntityManager.CreateEntityQuery(Desc());

        public void Dispose() { }
    }
}
