// Stand-in for UnityEngine.Animator: keeps parameters, layer weights and the played state so callers and tests can read them; no pose is evaluated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly HashSet<int> _triggers = new HashSet<int>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();
        private readonly Dictionary<HumanBodyBones, Transform> _bones = new Dictionary<HumanBodyBones, Transform>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isHuman => avatar == null || avatar.isHuman;
        public string[] LayerNames { get; set; } = { "Base Layer" };

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => _ints.TryGetValue(id, out var v) ? v : 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _triggers.Remove(id);
        public bool IsTriggerSet(string name) => _triggers.Contains(StringToHash(name));

        public int layerCount => LayerNames.Length;
        public int GetLayerIndex(string layerName) => System.Array.IndexOf(LayerNames, layerName);
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => PlayState(stateName, StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => PlayState(null, stateNameHash, layer, normalizedTime);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer);

        private void PlayState(string name, int hash, int layer, float normalizedTime)
        {
            _states[layer < 0 ? 0 : layer] = new AnimatorStateInfo
            {
                m_Name = name, fullPathHash = hash, shortNameHash = hash, normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, speed = speed
            };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _states.TryGetValue(layerIndex, out var s) ? s : default;

        public void SetBoneTransform(HumanBodyBones bone, Transform boneTransform) => _bones[bone] = boneTransform;

        /// <summary>A bone set by SetBoneTransform, else the child whose name ends with the bone's name.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (_bones.TryGetValue(humanBoneId, out var t)) return t;
            foreach (var child in GetComponentsInChildren<Transform>(true))
                if (child.name.EndsWith(humanBoneId.ToString())) return child;
            return null;
        }

        public void Rebind() { }
        public void Update(float deltaTime) { }
    }
}
