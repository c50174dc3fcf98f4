// Stand-in for Fusion's NetworkSceneManagerDefault: loads scenes through the engine's SceneManager.
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkSceneManagerDefault : MonoBehaviour, INetworkSceneManager
    {
        /// <summary>
        /// Ignores the runner argument; Fusion's default manager keeps track of the scenes of each
        /// runner.
        /// </summary>
        public NetworkSceneAsyncOp LoadScene(NetworkRunner runner, SceneRef sceneRef, LoadSceneMode mode)
        {
            return NetworkSceneAsyncOp.FromOperation(SceneManager.LoadSceneAsync(sceneRef.AsIndex, mode));
        }

        public NetworkSceneAsyncOp LoadScene(NetworkRunner runner, string sceneName, LoadSceneMode mode)
        {
            return NetworkSceneAsyncOp.FromOperation(SceneManager.LoadSceneAsync(sceneName, mode));
        }

        public NetworkSceneAsyncOp UnloadScene(NetworkRunner runner, SceneRef sceneRef)
        {
            return NetworkSceneAsyncOp.FromOperation(SceneManager.UnloadSceneAsync(sceneRef.AsIndex));
        }
    }
}
