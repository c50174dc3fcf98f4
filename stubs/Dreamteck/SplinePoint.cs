// Stand-in for Dreamteck Splines' SplinePoint: one control point.
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;
        public float size;
        public Color color;
    }
}
