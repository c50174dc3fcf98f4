// Stand-in for UnityEngine.XR's CommonUsages: the feature names the project reads.
namespace UnityEngine.XR
{
    /// <summary>
    /// Holds only these seven usages; Unity's CommonUsages has many more, such as primary2DAxis.
    /// </summary>
    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> userPresence = new InputFeatureUsage<bool>("UserPresence");
        public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
        public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
        public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition");
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
    }
}
