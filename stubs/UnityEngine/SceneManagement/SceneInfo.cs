// Stand-in engine internals: what the scene manager keeps about one loaded scene.
namespace UnityEngine.SceneManagement
{
    internal sealed class SceneInfo
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex;
        public bool loaded;
    }
}
