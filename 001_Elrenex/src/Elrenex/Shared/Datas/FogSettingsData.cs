/*
 * Serializable fog settings; the fog mode is kept as an int and the color as text.
 */
using System;

namespace Elrenex.Shared.Datas
{
    [Serializable]
    public class FogSettingsData
    {
        public bool IsUseFog { get; set; }
        public int FogMode { get; set; }
        public string FogColor { get; set; }
        public float FogDensity { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }
    }
}
