using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Four gradient colours along the beam, from start to end.
    /// </summary>
    [System.Serializable]
    public struct BeamGradient4Keys
    {
        public Color color0;
        public Color color1;
        public Color color2;
        public Color color3;
    }
}
