// Stand-in for Unity.Entities' SystemAPI: the members the code calls, bound to the system that is updating.
using System;

namespace Unity.Entities
{
    public static class SystemAPI
    {
        /// <summary>
        /// SystemState.Current is thread-static, so these members work only on the thread running a
        /// system update and throw anywhere else. Unity's source generator rejects such calls at
        /// compile time.
        /// </summary>
        private static SystemState State => SystemState.Current ?? throw new InvalidOperationException("SystemAPI is only available inside a system update.");

        public static Unity.Core.TimeData Time => State.World.Time;

        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => State.GetComponentLookup<T>(isReadOnly);
        public static bool HasComponent<T>(Entity entity) => State.EntityManager.HasComponent<T>(entity);
        public static T GetComponent<T>(Entity entity) where T : unmanaged, IComponentData => State.EntityManager.GetComponentData<T>(entity);
        public static void SetComponent<T>(Entity entity, T value) where T : unmanaged, IComponentData => State.EntityManager.SetComponentData(entity, value);
        public static DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => State.EntityManager.GetBuffer<T>(entity);
        public static Entity GetSingletonEntity<T>() => State.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<T>()).GetSingletonEntity();
        public static T GetSingleton<T>() where T : unmanaged, IComponentData => State.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<T>()).GetSingleton<T>();
        public static bool TryGetSingletonEntity<T>(out Entity entity) => State.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<T>()).TryGetSingletonEntity<T>(out entity);

        public static QueryEnumerable<T1> Query<T1>() => new QueryEnumerable<T1>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType));
        public static QueryEnumerable<T1, T2> Query<T1, T2>() => new QueryEnumerable<T1, T2>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType));
        public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() => new QueryEnumerable<T1, T2, T3>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType, QueryItem<T3>.ComponentType));
        public static QueryEnumerable<T1, T2, T3, T4> Query<T1, T2, T3, T4>() => new QueryEnumerable<T1, T2, T3, T4>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType, QueryItem<T3>.ComponentType, QueryItem<T4>.ComponentType));
        public static QueryEnumerable<T1, T2, T3, T4, T5> Query<T1, T2, T3, T4, T5>() => new QueryEnumerable<T1, T2, T3, T4, T5>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType, QueryItem<T3>.ComponentType, QueryItem<T4>.ComponentType, QueryItem<T5>.ComponentType));
        public static QueryEnumerable<T1, T2, T3, T4, T5, T6> Query<T1, T2, T3, T4, T5, T6>() => new QueryEnumerable<T1, T2, T3, T4, T5, T6>(new QueryCore(State.EntityManager, QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType, QueryItem<T3>.ComponentType, QueryItem<T4>.ComponentType, QueryItem<T5>.ComponentType, QueryItem<T6>.ComponentType));
    }
}
