/*
 * Microphone kinds for the voice demo: Unity, Photon or FMOD.
 */
namespace Photon.Voice.Unity.Demos.DemoVoiceUI
{
    public enum MicType
    {
        Unity,
        Photon,
        FMOD
    }
}
