// Stand-in for UnityEngine.XR's InputFeatureUsage<T>: a named device feature.
namespace UnityEngine.XR
{
    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName) { name = usageName; }
        public string name { get; }
    }
}
