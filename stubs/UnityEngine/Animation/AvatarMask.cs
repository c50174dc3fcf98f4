// Stand-in for UnityEngine.AvatarMask: body parts and transforms switched on or off, kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AvatarMask : Object
    {
        readonly Dictionary<AvatarMaskBodyPart, bool> m_Parts = new Dictionary<AvatarMaskBodyPart, bool>();
        readonly List<(string path, bool active)> m_Transforms = new List<(string, bool)>();
        public bool GetHumanoidBodyPartActive(AvatarMaskBodyPart index) => !m_Parts.TryGetValue(index, out var v) || v;
        public void SetHumanoidBodyPartActive(AvatarMaskBodyPart index, bool value) => m_Parts[index] = value;
        public int transformCount { get => m_Transforms.Count; set { while (m_Transforms.Count < value) m_Transforms.Add(("", true)); while (m_Transforms.Count > value) m_Transforms.RemoveAt(m_Transforms.Count - 1); } }
        public void AddTransformPath(Transform transform) => AddTransformPath(transform, true);
        /// <summary>
        /// Only the transform's own name is stored, as active, and recursive is ignored, so
        /// children are never added; Unity stores the path from the root and, when recursive, adds
        /// each child.
        /// </summary>
        public void AddTransformPath(Transform transform, bool recursive) { m_Transforms.Add((transform.name, true)); }
        public string GetTransformPath(int index) => m_Transforms[index].path;
        public void SetTransformPath(int index, string path) => m_Transforms[index] = (path, m_Transforms[index].active);
        public bool GetTransformActive(int index) => m_Transforms[index].active;
        public void SetTransformActive(int index, bool value) => m_Transforms[index] = (m_Transforms[index].path, value);
    }
}
