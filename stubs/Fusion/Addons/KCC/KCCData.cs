// Stand-in for Fusion KCC addon's KCCData: the character's movement state, plain values.
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public class KCCData
    {
        public Vector3 TargetPosition;
        public Vector3 DesiredPosition;
        public Quaternion TransformRotation = Quaternion.identity;
        public Vector3 InputDirection;
        public Vector3 KinematicVelocity;
        public Vector3 DynamicVelocity;
        public Vector3 ExternalDelta;
        public Vector3 JumpImpulse;
        public Vector3 RealVelocity;
        public Vector3 Gravity;
        public float Height;
        public float Radius;
        public float LookPitch;
        public float LookYaw;
        /// <summary>
        /// Nothing in this stub updates this flag, so it stays true, unlike KCC, which sets it from
        /// ground detection.
        /// </summary>
        public bool IsGrounded = true;
        public bool IsSwimming;
        public bool IsFlying;

        public float RealSpeed => RealVelocity.magnitude;

        public Vector2 GetLookRotation(bool pitch = true, bool yaw = true) => new Vector2(pitch ? LookPitch : 0f, yaw ? LookYaw : 0f);
    }
}
