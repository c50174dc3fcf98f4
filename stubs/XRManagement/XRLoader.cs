// Stand-in for XR Management's XRLoader: hands out the subsystems it was given.
using System.Collections.Generic;

namespace UnityEngine.XR.Management
{
    public class XRLoader
    {
        public List<object> Subsystems { get; } = new List<object>();

        public T GetLoadedSubsystem<T>() where T : class => Subsystems.Find(s => s is T) as T;
    }
}
