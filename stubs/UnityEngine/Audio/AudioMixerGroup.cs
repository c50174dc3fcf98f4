// Stand-in for UnityEngine.Audio.AudioMixerGroup: a named group of an audio mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
