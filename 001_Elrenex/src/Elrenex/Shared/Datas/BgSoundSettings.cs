/*
 * Background music settings as properties implementing ISoundSettings, with the same defaults:
 * volume 1, looping on, pitch variation 1.
 */
using System;
using Elrenex.Core.Settings.Sound;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// An environment's background music.
    /// </summary>
    [Serializable]
    public class BgSoundSettings : ISoundSettings
    {
        public ResourceData Resource { get; set; }
        public float Volume { get; set; } = 1f;
        public bool Loop { get; set; } = true;
        public float PitchVariation { get; set; } = 1f;
    }
}
