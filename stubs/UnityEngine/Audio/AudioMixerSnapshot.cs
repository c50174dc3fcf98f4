// Stand-in for UnityEngine.Audio.AudioMixerSnapshot: a named snapshot of a mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { }
    }
}
