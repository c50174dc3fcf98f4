// Stand-in for Unity Addressables' SceneInstance: the scene a scene load opened.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; set; }
    }
}
