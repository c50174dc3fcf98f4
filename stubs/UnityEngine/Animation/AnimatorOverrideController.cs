// Stand-in for UnityEngine.AnimatorOverrideController: clip overrides kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public override AnimationClip[] animationClips { get => runtimeAnimatorController?.animationClips ?? new AnimationClip[0]; set { } }
        public int overridesCount => animationClips.Length;
        public AnimationClip this[string name]
        {
            // Without an override set for the name, the getter gives null in this stub, unlike
            // Unity, which gives the original clip of that name.
            get => m_Overrides.TryGetValue(name, out var c) ? c : null;
            set => m_Overrides[name] = value;
        }
        public AnimationClip this[AnimationClip clip]
        {
            get => clip == null ? null : this[clip.name];
            set { if (clip != null) this[clip.name] = value; }
        }
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var c in animationClips) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this[c]));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) this[kv.Key] = kv.Value;
        }
    }
}
