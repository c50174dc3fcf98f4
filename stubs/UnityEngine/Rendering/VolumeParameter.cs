// Stand-in for UnityEngine.Rendering.VolumeParameter<T>: an overridable value of a volume component.
namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public VolumeParameter(T value = default, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }

        public bool overrideState { get; set; }
        public virtual T value { get; set; }

        public void Override(T x) { overrideState = true; value = x; }
    }
}
