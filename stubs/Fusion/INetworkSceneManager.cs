// Stand-in for Fusion's INetworkSceneManager: loads and unloads scenes for a runner.
using UnityEngine.SceneManagement;

namespace Fusion
{
    public interface INetworkSceneManager
    {
        NetworkSceneAsyncOp LoadScene(NetworkRunner runner, SceneRef sceneRef, LoadSceneMode mode);

        NetworkSceneAsyncOp LoadScene(NetworkRunner runner, string sceneName, LoadSceneMode mode);

        NetworkSceneAsyncOp UnloadScene(NetworkRunner runner, SceneRef sceneRef);
    }
}
