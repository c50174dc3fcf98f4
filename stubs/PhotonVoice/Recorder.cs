// Stand-in for Photon Voice's Recorder: the voice source settings; no audio is sent from this machine.
namespace Photon.Voice.Unity
{
    public class Recorder : UnityEngine.MonoBehaviour
    {
        public enum InputSourceType { Microphone, AudioClip, Factory }

        public InputSourceType SourceType { get; set; } = InputSourceType.Microphone;
        public UnityEngine.AudioClip AudioClip { get; set; }
        public bool RecordingEnabled { get; set; }
        public bool TransmitEnabled { get; set; } = true;
    }
}
