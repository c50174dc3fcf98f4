// Stand-in for UnityEngine.SceneManagement.Scene: a handle to a loaded (empty, not written) scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        internal SceneInfo Info => SceneManager.Find(m_Handle);
        public int handle => m_Handle;
        public string name { get => Info?.name; set { if (Info != null) Info.name = value; } }
        public string path => Info?.path ?? "";
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info?.loaded ?? false;
        /// <summary>
        /// Always false here; in the Unity Editor it reports unsaved changes.
        /// </summary>
        public bool isDirty => false;
        public bool isSubScene { get; set; }
        public bool IsValid() => Info != null;
        public int rootCount => Roots().Count();

        IEnumerable<GameObject> Roots()
        {
            int h = m_Handle;
            return GameObject.s_All.Where(g => !g.m_Destroyed && g.transform.m_Parent == null && g.m_SceneHandle == h);
        }

        public GameObject[] GetRootGameObjects() => Roots().ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Roots()); }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }
}
