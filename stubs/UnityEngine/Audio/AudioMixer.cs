// Stand-in for UnityEngine.Audio.AudioMixer: named groups and exposed float parameters.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.Where(g => g.name.Contains(subPath ?? "")).ToArray();

        /// <summary>
        /// Any name is accepted and true returned; Unity returns false for a parameter the mixer
        /// does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Floats.Remove(name);
    }
}
