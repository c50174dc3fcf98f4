// Stand-in for UnityEngine's SubsystemManager: the running XR subsystems (none unless a test adds them).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class SubsystemManager
    {
        public static readonly List<object> Instances = new List<object>();

        public static void GetInstances<T>(List<T> subsystems)
        {
            subsystems.Clear();
            foreach (var s in Instances)
                if (s is T t) subsystems.Add(t);
        }
    }
}
