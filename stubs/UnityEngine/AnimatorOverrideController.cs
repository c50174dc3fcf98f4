// Stand-in for UnityEngine.AnimatorOverrideController: a controller whose clips are replaced by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get => _overrides.TryGetValue(name, out var clip) ? clip : null;
            set => _overrides[name] = value;
        }

        public AnimationClip this[AnimationClip clip]
        {
            get => this[clip.name];
            set => this[clip.name] = value;
        }
    }
}
