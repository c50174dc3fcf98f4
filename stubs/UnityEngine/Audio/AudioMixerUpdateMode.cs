// Stand-in for UnityEngine.Audio.AudioMixerUpdateMode.
namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }
}
