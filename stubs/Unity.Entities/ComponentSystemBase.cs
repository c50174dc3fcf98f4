// Stand-in for Unity.Entities' ComponentSystemBase: the update cycle shared by managed and wrapped unmanaged systems.
using System;
using System.Reflection;

namespace Unity.Entities
{
    public abstract class ComponentSystemBase
    {
        internal SystemState m_State;
        private bool m_Running;

        public World World => m_State?.World;
        public EntityManager EntityManager => m_State.EntityManager;
        public WorldUnmanaged WorldUnmanaged => m_State.WorldUnmanaged;
        public ref SystemState CheckedStateRef => ref m_State;

        public bool Enabled
        {
            get => m_State.Enabled;
            set => m_State.Enabled = value;
        }

        internal virtual Type SystemType => GetType();

        internal void Create(World world)
        {
            m_State = new SystemState(world, SystemType);
            var previous = SystemState.Current;
            SystemState.Current = m_State;
            try { CreateInternal(); }
            finally { SystemState.Current = previous; }
        }

        internal virtual void CreateInternal() => OnCreate();
        internal virtual void UpdateInternal() { }
        internal virtual void StartRunningInternal() => OnStartRunning();
        internal virtual void StopRunningInternal() => OnStopRunning();
        internal virtual void DestroyInternal() => OnDestroy();

        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }

        /// <summary>Runs when enabled and the required queries have entities, as Unity's systems do.</summary>
        public bool ShouldRunSystem()
        {
            if (m_State.m_RequiredQueries.Count > 0)
            {
                foreach (var q in m_State.m_RequiredQueries)
                    if (q.IsEmptyIgnoreFilter) return false;
                return true;
            }

            if (SystemType.GetCustomAttribute<RequireMatchingQueriesForUpdateAttribute>() != null && m_State.m_Queries.Count > 0)
            {
                foreach (var q in m_State.m_Queries)
                    if (!q.IsEmptyIgnoreFilter) return true;
                return false;
            }

            return true;
        }

        public void Update()
        {
            if (m_State == null) return;
            var previous = SystemState.Current;
            SystemState.Current = m_State;
            try
            {
                if (Enabled && ShouldRunSystem())
                {
                    if (!m_Running)
                    {
                        m_Running = true;
                        StartRunningInternal();
                    }

                    UpdateInternal();
                    m_State.LastSystemVersion = m_State.GlobalSystemVersion;
                }
                else if (m_Running)
                {
                    m_Running = false;
                    StopRunningInternal();
                }
            }
            catch (Exception e)
            {
                // Exceptions from a system's update are logged and swallowed here, even when
                // Update is called directly; in Unity, SystemBase.Update lets them propagate, and
                // the parent group does the logging.
                UnityEngine.Debug.LogException(e);
            }
            finally
            {
                SystemState.Current = previous;
            }
        }

        internal void Destroy()
        {
            if (m_State == null) return;
            if (m_Running)
            {
                m_Running = false;
                StopRunningInternal();
            }

            DestroyInternal();
        }

        protected internal EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => m_State.GetEntityQuery(componentTypes);
        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => m_State.GetEntityQuery(queryDesc);
        public void RequireForUpdate<T>() => m_State.RequireForUpdate<T>();
        public void RequireForUpdate(EntityQuery query) => m_State.RequireForUpdate(query);
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData => m_State.GetComponentLookup<T>(isReadOnly);
    }
}
