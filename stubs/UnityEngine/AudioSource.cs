// Stand-in for UnityEngine.AudioSource: plays a clip silently; the play state and position are tracked,
// and the position advances with Time.deltaTime while playing. A one-shot clip keeps the source playing while it runs.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float m_Time;
        bool m_Playing;
        float m_StartedAt;
        float m_OneShotEnd = float.MinValue;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => m_Playing && clip != null && (loop || CurrentTime() < clip.length || clip.length <= 0f) || Time.time < m_OneShotEnd;

        public float time
        {
            get => CurrentTime();
            set { m_Time = value; m_StartedAt = Time.time; }
        }

        float CurrentTime()
        {
            var t = m_Playing ? m_Time + (Time.time - m_StartedAt) * pitch : m_Time;
            if (clip != null && clip.length > 0f) t = loop ? t % clip.length : Mathf.Min(t, clip.length);
            return t;
        }

        public void Play() { m_Time = 0f; m_StartedAt = Time.time; m_Playing = true; }
        /// <summary>
        /// The delay is ignored, unlike Unity, which waits that many samples at 44100 Hz before
        /// playing.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Pause() { m_Time = CurrentTime(); m_Playing = false; }
        public void UnPause() { if (!m_Playing) { m_StartedAt = Time.time; m_Playing = true; } }
        public void Stop() { m_Playing = false; m_Time = 0f; m_OneShotEnd = float.MinValue; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) m_OneShotEnd = Mathf.Max(m_OneShotEnd, Time.time + clip.length / pitch);
        }

        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set { if (clip != null) time = (float)value / clip.frequency; } }
        public bool spatialize { get; set; }
        public float panStereo { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        /// <summary>
        /// Starts at once, unlike Unity, which waits the given number of seconds before playing.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        /// <summary>
        /// Does nothing, unlike Unity, which creates a temporary GameObject with an AudioSource
        /// that plays the clip at that point.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
        // Nothing is heard here, so the spectrum is silent.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => System.Array.Clear(samples, 0, samples.Length);
    }
}
