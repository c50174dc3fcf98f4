// Stand-in for UnityEngine.SceneManagement.CreateSceneParameters.
namespace UnityEngine.SceneManagement
{
    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }
}
