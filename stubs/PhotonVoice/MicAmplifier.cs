// Stand-in for Photon Voice's MicAmplifier utility script: the gain applied to the microphone.
namespace Photon.Voice.Unity.UtilityScripts
{
    public class MicAmplifier : UnityEngine.MonoBehaviour
    {
        public float AmplificationFactor { get; set; } = 1f;
        public float BoostValue { get; set; }
    }
}
