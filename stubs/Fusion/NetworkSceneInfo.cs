// Stand-in for Fusion's NetworkSceneInfo: the scenes a session starts with.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public struct NetworkSceneInfo
    {
        private List<(SceneRef Scene, LoadSceneMode Mode)> _scenes;

        public int SceneCount => _scenes?.Count ?? 0;

        public IReadOnlyList<(SceneRef Scene, LoadSceneMode Mode)> Scenes => _scenes ?? new List<(SceneRef, LoadSceneMode)>();

        public int AddSceneRef(SceneRef sceneRef, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            _scenes ??= new List<(SceneRef, LoadSceneMode)>();
            _scenes.Add((sceneRef, loadSceneMode));
            return _scenes.Count - 1;
        }
    }
}
