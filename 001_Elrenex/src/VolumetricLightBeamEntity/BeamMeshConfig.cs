using System;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// What a generated beam mesh looks like: the ring and segment counts, the start cap, the
    /// length and the start and end radii. Two configs with equal values share one mesh.
    /// </summary>
    public struct BeamMeshConfig : IEquatable<BeamMeshConfig>
    {
        public int sides;
        public int segments;
        public bool cap;
        public float maxDistance;
        public float radiusStart;
        public float radiusEnd;
        internal BeamMeshProfile profile;

        public bool Equals(BeamMeshConfig other) =>
            sides == other.sides && segments == other.segments && cap == other.cap &&
            maxDistance.Equals(other.maxDistance) && radiusStart.Equals(other.radiusStart) &&
            radiusEnd.Equals(other.radiusEnd) && profile == other.profile;

        public override bool Equals(object obj) => obj is BeamMeshConfig other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(sides, segments, cap, maxDistance, radiusStart, radiusEnd, (int)profile);
    }
}
