// Part of the Unity.Entities stand-in: runs an ISystem struct (boxed once) through the managed update cycle.
using System;

namespace Unity.Entities
{
    internal sealed class UnmanagedSystem : ComponentSystemBase
    {
        private readonly ISystem m_System;
        private readonly Type m_Type;

        public UnmanagedSystem(Type type)
        {
            m_Type = type;
            // Unity keeps ISystem structs unboxed in unmanaged memory; here one boxed copy keeps
            // its field changes.
            m_System = (ISystem)Activator.CreateInstance(type);
        }

        internal override Type SystemType => m_Type;
        internal ISystem Boxed => m_System;

        internal override void CreateInternal() => m_System.OnCreate(ref m_State);
        internal override void UpdateInternal() => m_System.OnUpdate(ref m_State);
        internal override void DestroyInternal() => m_System.OnDestroy(ref m_State);

        internal override void StartRunningInternal()
        {
            if (m_System is ISystemStartStop s) s.OnStartRunning(ref m_State);
        }

        internal override void StopRunningInternal()
        {
            if (m_System is ISystemStartStop s) s.OnStopRunning(ref m_State);
        }
    }
}
