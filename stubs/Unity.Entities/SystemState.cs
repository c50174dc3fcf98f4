// Stand-in for Unity.Entities' SystemState: one system's world, queries, dependency and enabled flag.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Entities
{
    public sealed class SystemState
    {
        [ThreadStatic] internal static SystemState Current;

        internal readonly List<EntityQuery> m_Queries = new List<EntityQuery>();
        internal readonly List<EntityQuery> m_RequiredQueries = new List<EntityQuery>();

        internal SystemState(World world, Type systemType)
        {
            World = world;
            SystemType = systemType;
        }

        internal Type SystemType { get; }
        public World World { get; }
        public EntityManager EntityManager => World.EntityManager;
        public WorldUnmanaged WorldUnmanaged => World.Unmanaged;
        public JobHandle Dependency { get; set; }
        public bool Enabled { get; set; } = true;
        public uint GlobalSystemVersion => (uint)World.UpdateCount;
        public uint LastSystemVersion { get; internal set; }

        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData =>
            new ComponentLookup<T>(EntityManager, isReadOnly);

        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) =>
            Track(EntityManager.CreateEntityQuery(componentTypes));

        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => Track(EntityManager.CreateEntityQuery(queryDesc));

        public EntityQuery GetEntityQuery(EntityQueryBuilder builder) => builder.Build(EntityManager);

        private EntityQuery Track(EntityQuery q)
        {
            m_Queries.Add(q);
            return q;
        }

        public void RequireForUpdate<T>() => m_RequiredQueries.Add(EntityManager.CreateEntityQuery(ComponentType.ReadOnly<T>()));
        public void RequireForUpdate(EntityQuery query) => m_RequiredQueries.Add(query);

        /// <summary>
        /// The body is empty, so no job is completed here, unlike Unity, which completes the
        /// system's Dependency handle.
        /// </summary>
        public void CompleteDependency() { }
    }
}
