// Stand-in for Unity.Entities' EntityManager: keeps entities, their components, buffers and managed objects in memory.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public sealed class EntityManager
    {
        private int[] m_Versions = new int[16];
        private bool[] m_Alive = new bool[16];
        private bool[] m_Destroyed = new bool[16];
        private readonly Stack<int> m_Free = new Stack<int>();
        private int m_Capacity;
        private readonly Dictionary<Type, ComponentStore> m_Stores = new Dictionary<Type, ComponentStore>();
        private readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();

        internal EntityManager(World world) { World = world; }

        public World World { get; }
        public WorldUnmanaged WorldUnmanaged => World.Unmanaged;
        public bool IsCreated => World != null && World.IsCreated;
        public EntityQuery UniversalQuery => CreateEntityQuery(new EntityQueryDesc());

        internal int SlotCount => m_Capacity;
        internal bool IsAliveSlot(int index) => m_Alive[index];
        internal Entity EntityAt(int index) => new Entity { Index = index, Version = m_Versions[index] };

        // ---- stores -----------------------------------------------------------------------------

        internal ComponentStore GetStore(Type type, bool create)
        {
            if (m_Stores.TryGetValue(type, out var store) || !create) return store;
            Type storeType;
            object create_ = null, clone = null;
            if (typeof(IBufferElementData).IsAssignableFrom(type))
            {
                Type dataType = typeof(BufferData<>).MakeGenericType(type);
                storeType = typeof(ComponentStore<>).MakeGenericType(dataType);
                create_ = Delegate.CreateDelegate(typeof(Func<>).MakeGenericType(dataType), typeof(EntityManager).GetMethod(nameof(NewBuffer), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type));
                clone = Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(dataType, dataType), dataType.GetMethod("Clone"));
            }
            else if (!type.IsValueType)
            {
                storeType = typeof(ComponentStore<object>);
            }
            else
            {
                storeType = typeof(ComponentStore<>).MakeGenericType(type);
            }

            store = (ComponentStore)Activator.CreateInstance(storeType, type, create_, clone);
            store.EnsureCapacity(m_Capacity);
            m_Stores.Add(type, store);
            return store;
        }

        private static BufferData<T> NewBuffer<T>() where T : struct => new BufferData<T>();

        private ComponentStore<T> Store<T>(bool create) => (ComponentStore<T>)GetStore(typeof(T), create);

        private ComponentStore<BufferData<T>> BufferStore<T>(bool create) where T : unmanaged => (ComponentStore<BufferData<T>>)GetStore(typeof(T), create);

        private void Require(Entity entity)
        {
            if (!Exists(entity)) throw new ArgumentException($"{entity} does not exist.");
        }

        private ComponentStore<T> RequireComponent<T>(Entity entity)
        {
            Require(entity);
            var store = Store<T>(false);
            if (store == null || !store.Has(entity.Index))
                throw new ArgumentException($"A component with type:{typeof(T).Name} has not been added to the entity.");
            return store;
        }

        // ---- entities ---------------------------------------------------------------------------

        public bool Exists(Entity entity) =>
            entity.Index >= 0 && entity.Index < m_Capacity && m_Alive[entity.Index] && m_Versions[entity.Index] == entity.Version;

        public Entity CreateEntity()
        {
            int index;
            if (m_Free.Count > 0)
            {
                index = m_Free.Pop();
            }
            else
            {
                index = m_Capacity++;
                if (index >= m_Versions.Length)
                {
                    Array.Resize(ref m_Versions, m_Versions.Length * 2);
                    Array.Resize(ref m_Alive, m_Alive.Length * 2);
                    Array.Resize(ref m_Destroyed, m_Destroyed.Length * 2);
                }
                foreach (var s in m_Stores.Values) s.EnsureCapacity(m_Capacity);
            }

            m_Versions[index]++;
            m_Alive[index] = true;
            return new Entity { Index = index, Version = m_Versions[index] };
        }

        public Entity CreateEntity(params ComponentType[] types)
        {
            Entity e = CreateEntity();
            foreach (var t in types) AddComponent(e, t);
            return e;
        }

        public Entity Instantiate(Entity source)
        {
            Require(source);
            Entity e = CreateEntity();
            // Every component is copied here, including cleanup components and the Prefab tag, and
            // linked entity groups are not followed; Unity's Instantiate skips cleanup components,
            // drops Prefab from the copy and instantiates a LinkedEntityGroup.
            foreach (var s in m_Stores.Values)
                if (s.Has(source.Index)) s.CopyValue(source.Index, s, e.Index);
            return e;
        }

        public void DestroyEntity(Entity entity)
        {
            if (!Exists(entity)) return;
            bool keepForCleanup = false;
            foreach (var s in m_Stores.Values)
            {
                if (!s.Has(entity.Index)) continue;
                if (typeof(ICleanupComponentData).IsAssignableFrom(s.Type)) keepForCleanup = true;
                else s.Remove(entity.Index);
            }

            if (!keepForCleanup) Free(entity.Index);
            else m_Destroyed[entity.Index] = true;
        }

        public void DestroyEntity(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++) DestroyEntity(entities[i]);
        }

        public void DestroyEntity(EntityQuery query)
        {
            var entities = query.ToEntityArray(Allocator.Temp);
            DestroyEntity(entities);
        }

        private void Free(int index)
        {
            foreach (var s in m_Stores.Values) s.Remove(index);
            m_Alive[index] = false;
            m_Destroyed[index] = false;
            m_Versions[index]++;
            m_Names.Remove(index);
            m_Free.Push(index);
        }

        public void SetName(Entity entity, FixedString64Bytes name) => m_Names[entity.Index] = name.ToString();
        public void SetName(Entity entity, string name) => m_Names[entity.Index] = name;
        public void GetName(Entity entity, out FixedString64Bytes name) => name = new FixedString64Bytes(GetName(entity));
        public string GetName(Entity entity) => m_Names.TryGetValue(entity.Index, out var n) ? n : string.Empty;

        public NativeArray<Entity> GetAllEntities(Allocator allocator = Allocator.Temp) => UniversalQuery.ToEntityArray(allocator);

        public void CompleteAllTrackedJobs() { }

        // ---- components -------------------------------------------------------------------------

        public bool HasComponent<T>(Entity entity) => HasComponent(entity, typeof(T));

        public bool HasComponent(Entity entity, ComponentType type)
        {
            if (!Exists(entity)) return false;
            var store = GetStore(type.ManagedType, false);
            return store != null && store.Has(entity.Index);
        }

        public bool HasBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => HasComponent(entity, typeof(T));

        public bool AddComponent<T>(Entity entity) => AddComponent(entity, typeof(T));

        public bool AddComponent(Entity entity, ComponentType type)
        {
            Require(entity);
            var store = GetStore(type.ManagedType, true);
            if (store.Has(entity.Index)) return false;
            store.AddDefault(entity.Index);
            return true;
        }

        public void AddComponent<T>(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++) AddComponent<T>(entities[i]);
        }

        public bool AddComponentData<T>(Entity entity, T componentData) where T : unmanaged, IComponentData
        {
            Require(entity);
            var store = Store<T>(true);
            bool added = !store.Has(entity.Index);
            store.Set(entity.Index, componentData);
            return added;
        }

        public bool RemoveComponent<T>(Entity entity) => RemoveComponent(entity, typeof(T));

        public bool RemoveComponent(Entity entity, ComponentType type)
        {
            if (!Exists(entity)) return false;
            var store = GetStore(type.ManagedType, false);
            if (store == null || !store.Has(entity.Index)) return false;
            store.Remove(entity.Index);
            if (m_Destroyed[entity.Index] && IsDestroyedWithCleanup(entity.Index))
                Free(entity.Index);
            return true;
        }

        /// <summary>True when no cleanup component remains on a destroyed entity, so it can be freed.</summary>
        private bool IsDestroyedWithCleanup(int index)
        {
            bool anyCleanup = false;
            foreach (var s in m_Stores.Values)
            {
                if (s.Has(index) && typeof(ICleanupComponentData).IsAssignableFrom(s.Type)) anyCleanup = true;
            }

            return !anyCleanup;
        }

        public T GetComponentData<T>(Entity entity) where T : unmanaged, IComponentData => RequireComponent<T>(entity).values[entity.Index];

        public void SetComponentData<T>(Entity entity, T componentData) where T : unmanaged, IComponentData
        {
            var store = RequireComponent<T>(entity);
            store.values[entity.Index] = componentData;
            store.version++;
        }

        internal RefRW<T> GetRefRW<T>(Entity entity) where T : struct => new RefRW<T>(RequireComponent<T>(entity).values, entity.Index);
        internal RefRO<T> GetRefRO<T>(Entity entity) where T : struct => new RefRO<T>(RequireComponent<T>(entity).values, entity.Index);

        // ---- buffers ----------------------------------------------------------------------------

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData
        {
            Require(entity);
            var store = BufferStore<T>(true);
            store.Set(entity.Index, new BufferData<T>());
            return new DynamicBuffer<T>(store.values[entity.Index]);
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : unmanaged, IBufferElementData
        {
            Require(entity);
            var store = BufferStore<T>(false);
            if (store == null || !store.Has(entity.Index))
                throw new ArgumentException($"A component with type:{typeof(T).Name} has not been added to the entity.");
            return new DynamicBuffer<T>(store.values[entity.Index]);
        }

        // ---- managed components -----------------------------------------------------------------

        public void AddComponentObject(Entity entity, object componentData)
        {
            Require(entity);
            var store = (ComponentStore<object>)GetStore(componentData.GetType(), true);
            store.Set(entity.Index, componentData);
        }

        public T GetComponentObject<T>(Entity entity)
        {
            var store = RequireComponent<object>(entity, typeof(T));
            return (T)store.values[entity.Index];
        }

        public void SetComponentObject(Entity entity, ComponentType componentType, object componentObject)
        {
            Require(entity);
            var store = (ComponentStore<object>)GetStore(componentType.ManagedType, true);
            store.Set(entity.Index, componentObject);
        }

        public T GetComponentData<T>(Entity entity, bool managed) where T : class => GetComponentObject<T>(entity);

        private ComponentStore<object> RequireComponent<TStore>(Entity entity, Type type)
        {
            Require(entity);
            var store = GetStore(type, false) as ComponentStore<object>;
            if (store == null || !store.Has(entity.Index))
                throw new ArgumentException($"A component with type:{type.Name} has not been added to the entity.");
            return store;
        }

        // ---- queries ----------------------------------------------------------------------------

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) =>
            new EntityQuery(this, new EntityQueryDesc { All = SplitAll(requiredComponents), None = SplitNone(requiredComponents) });

        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queryDesc) => new EntityQuery(this, queryDesc);

        internal static ComponentType[] SplitAll(ComponentType[] types) => Array.FindAll(types, t => t.AccessModeType != ComponentType.AccessMode.Exclude);
        internal static ComponentType[] SplitNone(ComponentType[] types) => Array.FindAll(types, t => t.AccessModeType == ComponentType.AccessMode.Exclude);

        // ---- singletons -------------------------------------------------------------------------

        internal int StoreVersion(Type type) => GetStore(type, false)?.version ?? 0;
    }
}
