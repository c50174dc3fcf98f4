namespace Elrenex._App.Shared.InteractionSystem
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class HelperExtensions
    {
        public static bool TryGetComponentInParent<T>(this GameObject go, out T result)
        {
            result = go.GetComponentInParent<T>();
            return result != null;
        }        
        
        public static void SyncBackToTransform(this Rigidbody body)
        {
            body.transform.position = body.position;
            body.transform.rotation = body.rotation;
        }
        /// <summary>
        /// Smoothstep: it is 0 at t=0, 1 at t=1 and 0.5 at t=0.5, with zero slope at both ends.
        /// </summary>
        public static float BezierInOut(float t) => t * t * (3.0f - 2.0f * t);

        /// <summary>
        /// Falls from 1 at t=0 to 0 at t=1; at t=0.5 it is 0.75.
        /// </summary>
        public static float ExpEaseOut(float t) => 1f - t * t;

        // given a known drive mode for a joint, in which one degree of freedom is locked,
        // we shortcut getting what the drive targets are by just setting all drive targets for all locked axis
        public static void SetDriveForAllAxis(this ArticulationBody body, ArticulationDrive drive)
        {
            body.xDrive = drive;
            body.yDrive = drive;
            body.zDrive = drive;
        }

        // call this function to identify which axis is locked due to the above simplifying assumption, so we don't
        // have to know a priori whether or not the drive is a angular or linear drive
        public static ArticulationDrive GetPrimaryDriveSingleAxis(this ArticulationBody body)
        {

            // The first LimitedMotion axis wins, in x, y, z order. If no axis is limited, a
            // default drive is returned.
            if (body.jointType == ArticulationJointType.RevoluteJoint)
            {
                if (body.twistLock == ArticulationDofLock.LimitedMotion)
                {
                    return body.xDrive;
                }
                if (body.swingYLock == ArticulationDofLock.LimitedMotion)
                {
                    return body.yDrive;
                }
                if (body.swingZLock == ArticulationDofLock.LimitedMotion)
                {
                    return body.zDrive;
                }
            }
            else
            {
                if (body.linearLockX == ArticulationDofLock.LimitedMotion)
                {
                    return body.xDrive;
                }
                if (body.linearLockY == ArticulationDofLock.LimitedMotion)
                {
                    return body.yDrive;
                }
                if (body.linearLockZ == ArticulationDofLock.LimitedMotion)
                {
                    return body.zDrive;
                }
            }
            return new ArticulationDrive();
        }

        public static float Remap(float value, Vector2 source, Vector2 target, bool wrap = false, bool clamp = false)
        {
            return Remap(value, source.x, source.y, target.x, target.y, wrap, clamp);
        }

        public static float Remap(float value, float aLow, float aHigh, float bLow, float bHigh, bool wrap = false, bool clamp = false)
        {
            // Example: a value of 5 in the range (0, 10) mapped to (100, 200) gives 150. With
            // wrap, a value of 15 becomes 150 as well. Clamping limits the result to the target
            // range only when bLow is at most bHigh.
            var aN = InverseLerpUnclamped(aLow, aHigh, value);
            if (wrap)
            {
                aN = Mathf.Repeat(aN, 1.0f);
            }
            var aB = Mathf.LerpUnclamped(bLow, bHigh, aN);
            if (clamp)
            {
                aB = Mathf.Clamp(aB, bLow, bHigh);
            }
            return aB;
        }
        
        // clarification: some time synced systems have different rates (e.g. physics = 50hz, rendering > 60hz)
        // if you resample inside this frame rate, because the delta value would be clamped, 
        // you may get noise in the damped values (different values per rendering frame).
        public static float InverseLerpUnclamped(float from, float to, float value) => (value - from) / (to - from);

        /// <summary>
        /// The blend 1 - exp(-smoothing*dt) makes damping independent of frame rate: two steps of
        /// dt equal one step of 2dt. With smoothing 10 and dt 0.02, the blend is about 0.18.
        /// </summary>
        public static Quaternion Damp(Quaternion from, Quaternion to, float smoothing, float timeStep) => Quaternion.Slerp(from, to, 1.0f - Mathf.Exp(-smoothing * timeStep));
        public static Vector3 Damp(Vector3 from, Vector3 to, float smoothing, float timeStep) => Vector3.Lerp(from, to, 1.0f - Mathf.Exp(-smoothing * timeStep));
        public static Vector3 SDamp(Vector3 from, Vector3 to, float smoothing, float timeStep) => Vector3.Slerp(from, to, 1.0f - Mathf.Exp(-smoothing * timeStep));
        public static float Damp(float from, float to, float smoothing, float timeStep) => Mathf.Lerp(from, to, 1.0f - Mathf.Exp(-smoothing * timeStep));
        public static Color Damp(Color from, Color to, float smoothing, float timeStep) => Color.Lerp(from, to, 1.0f - Mathf.Exp(-smoothing * timeStep));

        
        public static void SetIgnoreCollision(Collider collider, List<Collider> list, bool value)
        {
            foreach (Collider otherCollider in list)
            {
                Physics.IgnoreCollision(otherCollider, collider, value);
            }
        }    
        
        public static void SetIgnoreCollision(List<Collider> colliders, List<Collider> otherColliders, bool value)
        {
            foreach (var c in colliders)
            {
                SetIgnoreCollision(c, otherColliders, value);
            }
        }

        public static Vector3 GetAngularVelocity(this Quaternion current, Quaternion target)
        {
            var delta = target * Quaternion.Inverse(current);
             
            delta.Normalize();
            delta.ToAngleAxis(out float angle, out Vector3 axis);
            // Angles above 180 degrees become the equivalent negative rotation, so the shortest
            // path is used; 270 degrees becomes -90.
            if (angle > 180)
            {
                angle -= 360;
            }
            Vector3 velocity = (axis.normalized * angle) * Mathf.Deg2Rad;
            
            // An identity delta can yield a non-finite axis. In that case a zero angular velocity
            // is returned so NaN never reaches the body.
            if (float.IsNaN(velocity.x) || float.IsNaN(velocity.y) || float.IsNaN(velocity.z) ||
                float.IsInfinity(velocity.x) || float.IsInfinity(velocity.y) || float.IsInfinity(velocity.z))
            {
                return Vector3.zero;
            }
            return velocity;
        }
         
        // gets force for current value. The force, times mass, then divided by delta, will cancel out current velocity
        public static Vector3 ModifyForceWithMassCurrentValue(this Vector3 force, Vector3 current, float mass, float deltaTime, float extrapolateCurrent)
        {
            // apply current velocity, which will be multiplied by mass once we use ForceMode.Acceleration
            force -= current * deltaTime * extrapolateCurrent;
            // To extrapolate the target force relative to current, (target - current) * mass, then alter by the mass percent,
            // we can do so by only dividing by delta because we're using ForceMode acceleration
            force /= deltaTime;
            return force;
        }
        
        /// <summary>
        /// Velocity needed to reach the target in one step: a 0.1 m gap with a runner delta of 0.02
        /// gives 5 m/s.
        /// </summary>
        public static Vector3 GetVelocity(Vector3 bodyPosition, Vector3 targetPosition, float runnerDeltaTime)
        {
            var delta = targetPosition - bodyPosition;
            return delta / runnerDeltaTime;
        }
    }
}
