// Stand-in for Unity.Entities' World: an EntityManager plus its systems, updated group by group each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public class World : IDisposable
    {
        private static readonly List<World> s_All = new List<World>();
        private readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();

        public static World DefaultGameObjectInjectionWorld { get; set; }
        public static IReadOnlyList<World> All => s_All;

        public World(string name)
        {
            Name = name;
            EntityManager = new EntityManager(this);
            IsCreated = true;
            s_All.Add(this);
        }

        public string Name { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager { get; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);
        public Unity.Core.TimeData Time { get; private set; }
        public IReadOnlyList<ComponentSystemBase> Systems => m_Systems;
        internal int UpdateCount { get; private set; }

        public void SetTime(Unity.Core.TimeData time) => Time = time;

        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)GetExistingSystemManaged(typeof(T));

        public ComponentSystemBase GetExistingSystemManaged(Type type) => m_Systems.FirstOrDefault(s => s.SystemType == type);

        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase => (T)GetOrCreateSystemManaged(typeof(T));

        public ComponentSystemBase GetOrCreateSystemManaged(Type type) => GetExistingSystemManaged(type) ?? CreateSystemInternal(type);

        public T CreateSystemManaged<T>() where T : ComponentSystemBase => (T)CreateSystemInternal(typeof(T));

        public SystemHandle CreateSystem<T>() where T : unmanaged, ISystem => new SystemHandle(CreateSystemInternal(typeof(T)));

        public SystemHandle CreateSystem(Type type) => new SystemHandle(CreateSystemInternal(type));

        public SystemHandle GetExistingSystem<T>() => new SystemHandle(GetExistingSystemManaged(typeof(T)));

        public SystemHandle GetOrCreateSystem<T>() where T : unmanaged, ISystem => new SystemHandle(GetOrCreateSystemManaged(typeof(T)));

        private ComponentSystemBase CreateSystemInternal(Type type)
        {
            ComponentSystemBase system = typeof(ISystem).IsAssignableFrom(type) && type.IsValueType
                ? new UnmanagedSystem(type)
                : (ComponentSystemBase)Activator.CreateInstance(type, true);
            m_Systems.Add(system);
            system.Create(this);
            return system;
        }

        /// <summary>Advances the World's time by the engine's frame time (Unity's UpdateWorldTimeSystem).</summary>
        internal void UpdateTime()
        {
            UpdateCount++;
            // Unity clamps this delta to the World's MaximumDeltaTime in its world-time system;
            // here the raw frame delta is used.
            float dt = UnityEngine.Time.deltaTime;
            Time = new Unity.Core.TimeData(Time.ElapsedTime + dt, dt);
        }

        /// <summary>Updates the three root groups in Unity's player-loop order.</summary>
        public void Update()
        {
            if (!IsCreated) return;
            // Time advances here even when no InitializationSystemGroup exists, whereas Unity
            // advances it from a system inside that group.
            UpdateTime();
            GetExistingSystemManaged<InitializationSystemGroup>()?.Update();
            GetExistingSystemManaged<SimulationSystemGroup>()?.Update();
            GetExistingSystemManaged<PresentationSystemGroup>()?.Update();
        }

        public void DestroySystemManaged(ComponentSystemBase system)
        {
            system.Destroy();
            m_Systems.Remove(system);
            foreach (var g in m_Systems.OfType<ComponentSystemGroup>()) g.RemoveSystemFromUpdateList(system);
        }

        public void Dispose()
        {
            if (!IsCreated) return;
            for (int i = m_Systems.Count - 1; i >= 0; i--)
            {
                try { m_Systems[i].Destroy(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }

            m_Systems.Clear();
            IsCreated = false;
            s_All.Remove(this);
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }

        public static void DisposeAllWorlds()
        {
            foreach (var w in s_All.ToArray()) w.Dispose();
        }
    }
}
