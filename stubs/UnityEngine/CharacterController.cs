// Stand-in for UnityEngine.CharacterController: a capsule moved by Move; grounded when a move down is stopped at or below the ground height.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        /// <summary>The floor of the stand-in world: a move never takes the capsule's foot below it.</summary>
        public static float GroundHeight { get; set; } = float.NegativeInfinity;

        public CollisionFlags Move(Vector3 motion)
        {
            var start = transform.position;
            var target = start + motion;
            var footOffset = center.y - height * 0.5f;
            collisionFlags = CollisionFlags.None;
            if (target.y + footOffset <= GroundHeight)
            {
                target.y = GroundHeight - footOffset;
                collisionFlags = CollisionFlags.Below;
            }
            transform.position = target;
            isGrounded = (collisionFlags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0f ? (target - start) / Time.deltaTime : Vector3.zero;
            return collisionFlags;
        }

        public bool SimpleMove(Vector3 speed)
        {
            Move(speed * Time.deltaTime + Physics.gravity * Time.deltaTime);
            return isGrounded;
        }
    }
}
