/*
 * Serializable weather-sound settings; by default the volume is full, looping is on and the pitch
 * variation is 1.
 */
using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A weather sound.
    /// </summary>
    [Serializable]
    public class AudioSettings
    {
        public ResourceData Resource;
        public float Volume = 1f;
        public bool IsLooping = true;
        public float PitchVariation = 1f;
    }
}
