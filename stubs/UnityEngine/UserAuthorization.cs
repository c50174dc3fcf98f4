// Stand-in for UnityEngine.UserAuthorization.
namespace UnityEngine
{
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
