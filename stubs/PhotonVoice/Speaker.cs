// Stand-in for Photon Voice's Speaker: the component that plays a remote voice.
namespace Photon.Voice.Unity
{
    public class Speaker : UnityEngine.MonoBehaviour
    {
        public bool IsPlaying { get; protected set; }
    }
}
