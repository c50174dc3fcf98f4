// Stand-in for Dreamteck Splines' SplineComputer: holds the control points; the path between them is straight.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineComputer : MonoBehaviour
    {
        public enum Space
        {
            World,
            Local
        }

        private SplinePoint[] _points = new SplinePoint[0];
        private Space _space;

        public int sampleRate = 10;

        public void SetPoints(SplinePoint[] points, Space space = Space.World)
        {
            _points = points ?? new SplinePoint[0];
            _space = space;
        }

        /// <summary>The points in world space.</summary>
        public Vector3[] GetWorldPoints()
        {
            var result = new Vector3[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                result[i] = _space == Space.Local ? transform.TransformPoint(_points[i].position) : _points[i].position;
            }
            return result;
        }
    }
}
