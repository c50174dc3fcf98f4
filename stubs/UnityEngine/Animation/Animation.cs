// Stand-in for UnityEngine.Animation (legacy): the clip and play state as values.
using System.Collections;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable
    {
        bool m_Playing;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => m_Playing;
        public bool Play() { m_Playing = clip != null; return m_Playing; }
        public bool Play(string animation) { m_Playing = GetClip(animation) != null; return m_Playing; }
        /// <summary>
        /// Play only sets a flag here; no clip is sampled and isPlaying never turns false when a
        /// clip ends, unlike Unity.
        /// </summary>
        public void Stop() => m_Playing = false;
        /// <summary>
        /// The name is ignored: this stops everything, and IsPlaying(name) reports any play, while
        /// Unity answers for that clip only.
        /// </summary>
        public void Stop(string name) => m_Playing = false;
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public bool IsPlaying(string name) => m_Playing;
        readonly System.Collections.Generic.Dictionary<string, AnimationClip> m_Clips = new System.Collections.Generic.Dictionary<string, AnimationClip>();
        public void AddClip(AnimationClip clip, string newName) { if (clip != null) m_Clips[newName] = clip; }
        public AnimationClip GetClip(string name) => m_Clips.TryGetValue(name, out var c) ? c : clip != null && clip.name == name ? clip : null;
        public int GetClipCount() => m_Clips.Count;
        public void Sample() { }
        readonly System.Collections.Generic.Dictionary<string, AnimationState> m_States = new System.Collections.Generic.Dictionary<string, AnimationState>();
        /// <summary>The state of a clip this Animation holds; null for a name it does not hold.</summary>
        public AnimationState this[string name]
        {
            get
            {
                var c = GetClip(name);
                if (c == null) return null;
                if (!m_States.TryGetValue(name, out var state)) m_States[name] = state = new AnimationState { name = name, clip = c };
                return state;
            }
        }
        public IEnumerator GetEnumerator() { foreach (var name in m_Clips.Keys) yield return this[name]; }
    }
}
