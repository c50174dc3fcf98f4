// Stand-in for Dreamteck Splines' SplineFollower: moves its object along the spline's points at followSpeed; at the end it loops or stops, and says so.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineFollower : MonoBehaviour
    {
        public enum Wrap
        {
            Default,
            Loop,
            PingPong
        }

        public SplineComputer spline;
        public bool follow = true;
        public float followSpeed = 1f;
        public Wrap wrapMode = Wrap.Default;
        public event Action<double> onEndReached;

        private int _target = 1;

        private void Update()
        {
            if (!follow || spline == null) return;
            var points = spline.GetWorldPoints();
            if (points.Length == 0) return;
            if (_target >= points.Length) _target = points.Length - 1;

            float step = followSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, points[_target], step);
            if (Vector3.Distance(transform.position, points[_target]) > 0.0001f) return;

            if (_target < points.Length - 1)
            {
                _target++;
                return;
            }

            // PingPong stops the follower like Default does in this stub, unlike Dreamteck
            // Splines, which sends it back along the spline.
            if (wrapMode == Wrap.Loop)
            {
                _target = 0;
            }
            else
            {
                follow = false;
                _target = 1;
            }
            onEndReached?.Invoke(1d);
        }
    }
}
