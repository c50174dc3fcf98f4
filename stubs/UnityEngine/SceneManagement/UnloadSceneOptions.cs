// Stand-in for UnityEngine.SceneManagement.UnloadSceneOptions.
namespace UnityEngine.SceneManagement
{
    [System.Flags]
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }
}
