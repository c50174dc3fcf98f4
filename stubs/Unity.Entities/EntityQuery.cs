// Stand-in for Unity.Entities' EntityQuery: walks an EntityManager's entities that match All / Any / None.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public sealed class EntityQuery : IDisposable
    {
        private readonly EntityManager m_Manager;
        private readonly EntityQueryDesc[] m_Descs;

        internal EntityQuery(EntityManager manager, params EntityQueryDesc[] descs)
        {
            m_Manager = manager;
            m_Descs = descs;
        }

        internal EntityManager Manager => m_Manager;

        private bool MatchesDesc(int index, EntityQueryDesc d)
        {
            // Only the Disabled tag is checked before matching, so entities with a Prefab
            // component still match, unlike Unity, which leaves them out unless IncludePrefab is
            // set.
            if ((d.Options & EntityQueryOptions.IncludeDisabledEntities) == 0)
            {
                var disabled = m_Manager.GetStore(typeof(Disabled), false);
                if (disabled != null && disabled.Has(index)) return false;
            }

            foreach (var t in d.All ?? Array.Empty<ComponentType>())
            {
                var s = m_Manager.GetStore(t.ManagedType, false);
                if (s == null || !s.Has(index)) return false;
            }

            foreach (var t in d.None ?? Array.Empty<ComponentType>())
            {
                var s = m_Manager.GetStore(t.ManagedType, false);
                if (s != null && s.Has(index)) return false;
            }

            foreach (var t in d.Absent ?? Array.Empty<ComponentType>())
            {
                var s = m_Manager.GetStore(t.ManagedType, false);
                if (s != null && s.Has(index)) return false;
            }

            var any = d.Any ?? Array.Empty<ComponentType>();
            if (any.Length == 0) return true;
            foreach (var t in any)
            {
                var s = m_Manager.GetStore(t.ManagedType, false);
                if (s != null && s.Has(index)) return true;
            }

            return false;
        }

        internal bool Matches(int index)
        {
            if (!m_Manager.IsAliveSlot(index)) return false;
            foreach (var d in m_Descs)
                if (MatchesDesc(index, d)) return true;
            return false;
        }

        internal List<Entity> Collect()
        {
            var list = new List<Entity>();
            int n = m_Manager.SlotCount;
            for (int i = 0; i < n; i++)
                if (Matches(i)) list.Add(m_Manager.EntityAt(i));
            return list;
        }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Collect().ToArray(), allocator);

        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : unmanaged, IComponentData
        {
            var entities = Collect();
            var r = new NativeArray<T>(entities.Count, allocator);
            for (int i = 0; i < entities.Count; i++) r[i] = m_Manager.GetComponentData<T>(entities[i]);
            return r;
        }

        public int CalculateEntityCount() => Collect().Count;
        public int CalculateEntityCountWithoutFiltering() => CalculateEntityCount();

        public bool IsEmpty => CalculateEntityCount() == 0;
        public bool IsEmptyIgnoreFilter => IsEmpty;

        public Entity GetSingletonEntity()
        {
            var entities = Collect();
            if (entities.Count != 1)
                throw new InvalidOperationException($"GetSingletonEntity() requires that exactly one entity exists that matches this query, but there are {entities.Count}.");
            return entities[0];
        }

        public bool TryGetSingletonEntity<T>(out Entity entity)
        {
            var entities = Collect();
            entity = entities.Count == 1 ? entities[0] : Entity.Null;
            return entities.Count == 1;
        }

        public T GetSingleton<T>() where T : unmanaged, IComponentData => m_Manager.GetComponentData<T>(GetSingletonEntity());

        public bool TryGetSingleton<T>(out T value) where T : unmanaged, IComponentData
        {
            var entities = Collect();
            value = entities.Count == 1 ? m_Manager.GetComponentData<T>(entities[0]) : default;
            return entities.Count == 1;
        }

        public void SetSingleton<T>(T value) where T : unmanaged, IComponentData => m_Manager.SetComponentData(GetSingletonEntity(), value);

        /// <summary>Change filters are not tracked here: every matching entity counts as changed.</summary>
        public void SetChangedVersionFilter(ComponentType componentType) { }
        public void SetChangedVersionFilter(ComponentType[] componentType) { }
        public void SetOrderVersionFilter() { }
        public void ResetFilter() { }
        public void AddChangedVersionFilter(ComponentType componentType) { }

        /// <summary>
        /// Dispose does nothing in this stub and the query stays usable afterwards, unlike Unity,
        /// where a disposed query must no longer be used.
        /// </summary>
        public void Dispose() { }
    }
}
