// Stand-in for UnityEngine.PlayerLoop.PostLateUpdate: a phase of the player loop and the engine systems it runs.
namespace UnityEngine.PlayerLoop
{
    public struct PostLateUpdate
    {
        public struct PlayerSendFrameComplete { }
        public struct FinishFrameRendering { }
    }
}
