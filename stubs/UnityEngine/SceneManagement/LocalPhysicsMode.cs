// Stand-in for UnityEngine.SceneManagement.LocalPhysicsMode.
namespace UnityEngine.SceneManagement
{
    [System.Flags]
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }
}
