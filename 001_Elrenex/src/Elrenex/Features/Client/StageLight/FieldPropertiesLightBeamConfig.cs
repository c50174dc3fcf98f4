using System;
using UnityEngine;

namespace Elrenex.Features.Client.StageLight
{
    /// <summary>Cone values for every beam of one shape: angle, length, start radius, edge softness and scale.</summary>
    [Serializable]
    public class FieldPropertiesLightBeamConfig
    {
        public ShapeBeamType shapeBeamType;
        public float spotAngle;
        public float fallOffEnd;
        public float coneRadiusStart;
        public float fresnelPow;
        public Vector3 localScale = Vector3.one;
    }
}
