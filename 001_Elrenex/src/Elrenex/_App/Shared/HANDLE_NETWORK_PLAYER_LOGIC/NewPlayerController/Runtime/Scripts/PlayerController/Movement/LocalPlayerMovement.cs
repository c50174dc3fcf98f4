/*
 * Moves the player's CharacterController for one of four modes (swim, fly, ladder climb or ground)
 * from a LocomotionInputData. It then snaps the visual to the controller's position and sets the
 * visual's rotation. ApplyGravity, ApplyJumpImpulse and ApplyUnclimbJump only change the stored
 * vertical speed _velocity and the lateral push _externalVelocity. Neither takes effect until
 * ApplyLocomotion runs ground mode, which is the only mode that reads them. ApplyCollider sizes
 * the capsule separately from the visual's calibrated height.
 */
using UnityEngine;
using Fusion.Addons.KCC;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement
{
    public partial class LocalPlayerMovement : MonoBehaviour
    {
        /// <summary>
        /// Although named like a rigidbody, this is a CharacterController; every mode moves through
        /// its Move call, and ApplyCollider resizes it.
        /// </summary>
        [SerializeField] private CharacterController characterRigidbody;
        [SerializeField] private VisualPlayer visual;

        [Header("Movement Speeds")]
        [SerializeField] private float moveSpeed = 5f;           // Normal horizontal speed
        [SerializeField] private float flySpeed = 5f;            // Flight speed
        [SerializeField] private float swimSpeed = 5f;           // Swimming speed
        [SerializeField] private float climbSpeed = 3f;          // Vertical climb speed on ladders
        [SerializeField] private float slideSpeed = 2f;          // Lateral slide speed on ladders
        [SerializeField] private float gravityMultily = 3f;          // Gravity multiplier

        [Header("Modifiers")]
        [SerializeField] private float sprintMultiplier = 2f;    // Sprint multiplier
        [SerializeField] private float crouchHeightMultiplier = 0.55f; // Height reduction when crouching
        [SerializeField] private float externalVelocityDamping = 6f;   // How fast CC pushes die off

        /// <summary>
        /// Vertical speed in units per second, consumed only by PlayGround; jumps set it positive
        /// and ApplyGravity pulls it down.
        /// </summary>
        private float _velocity = 0;
        private const float GravityConst = -9.81f;

        public void ApplyGravity(bool isFly, bool isSwim, bool isGrounded, bool isClimb =false)
        {
            // When grounded and moving down, or in fly, swim or climb mode, the speed is pinned to
            // -5 instead of growing. A positive jump speed is not reset on the frame the jump
            // starts, because that reset needs _velocity below zero.
            if ((isGrounded && _velocity < 0) || isFly || isSwim || isClimb)
            {
                _velocity = -5f;
            }
            else 
            {
                // With the default multiplier of 3, speed drops by 29.43 per second. At a 0.02 s
                // frame that is about -0.59 per call.
                _velocity += gravityMultily * GravityConst * Time.deltaTime;
            }
        }

        public void ApplyLocomotion(LocomotionInputData input)
        {
            var isSwim = input.IsSwim;
            var isFly = input.IsFly;
            var isClimb = input.IsClimb;
            // Swim takes precedence over fly, fly over climb, and climb over ground; swimming
            // while flying still moves with swim speed.
            if (isSwim) 
            {
                if(isFly) // Swim Fly
                {
                    PlaySwim(input);
                }
                else // Swim
                {
                    PlaySwim(input);
                }
            }
            else
            {
                if (isFly)
                {
                    PlayFly(input);
                }
                else if (isClimb)
                {
                    PlayClimb(input);
                }
                else
                {
                    PlayGround(input);
                }
            }

            // Runs after the move so the visual follows the controller's new position in the same
            // frame.
            SyncVisual(input);  
        }

        public void ApplyCollider(bool isDesktop, bool isCrouching, bool isFly, bool isSwim) 
        {
            // Crouch shrinks the capsule only on desktop and only outside fly and swim. For
            // example, a height of 1.8 becomes 0.99 with the default 0.55.
            var colliderHeight = visual.HeightCalibrator.capsuleHeight;
            if (isDesktop && isCrouching && !isFly && !isSwim)
            {
                colliderHeight *= crouchHeightMultiplier;
            }
            characterRigidbody.height = colliderHeight;
            var v3 = Vector3.zero;
            v3.y = characterRigidbody.height/2;
            // Centering at half the height keeps the capsule's bottom at the transform's origin.
            // For example, a height of 0.99 gives a center y of 0.495.
            characterRigidbody.center = v3;
        }

        public void ApplyJumpImpulse(float impulse) => _velocity = impulse;

        public void ApplyUnclimbJump(Vector3 surfaceNormal, float upImpulse, float pushImpulse)
        {
            // Leaving a ladder sets the upward speed directly. The push away from the surface then
            // decays in PlayGround, so it only acts once ground mode runs.
            _velocity = upImpulse; // Apply upward jump

            // Apply lateral push away from ladder
            _externalVelocity = surfaceNormal.normalized * pushImpulse;
        }

        /// <summary>
        /// Climbing applies no gravity. The two input axes are scaled separately and not
        /// normalized, so diagonal input gives a climb of 3 and a slide of 2 at the same time. With
        /// a surface normal of (0,0,1), the side vector is (-1,0,0).
        /// </summary>
        private void PlayClimb(LocomotionInputData input)
        {
            // Sliding left/right along the ladder
            Vector3 side = Vector3.Cross(input.ClimbSurfaceNormal, Vector3.up).normalized;

            // Inputs: MoveDirection.y → vertical climb, MoveDirection.x → slide
            Vector3 displacement =
                Vector3.up * input.MoveDirection.y * climbSpeed +
                side * input.MoveDirection.x * slideSpeed;

            characterRigidbody.Move(displacement * Time.deltaTime);
        }

        /// <summary>
        /// On desktop, the camera's pitch tilts the forward input, so looking up while pressing
        /// forward also moves the player upward. Normalizing gives swimSpeed regardless of input
        /// strength, and zero input stays zero.
        /// </summary>
        private void PlaySwim(LocomotionInputData input)
        {
            Vector3 worldDirection;
            if (input.IsDesktop)
            {
                var rot = input.IsThirdPerson
                    ? Quaternion.Euler(input.TpPitch, input.TpYaw, 0f)
                    : Quaternion.Euler(input.Pitch, input.Yaw, 0f);
                worldDirection = rot * new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y);
            }
            else
            {
                // Without XR action profiles there is no head rotation to read, so the player does
                // not move this frame.
                if (input.ActionProfiles == null)
                {
                    return;
                }

                // Forward relative to Player's body without it's head's rotation
                worldDirection = (visual.transform.rotation * input.ActionProfiles.XRIHeadRotation.action.ReadValue<Quaternion>()) * 
                             new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y);
            }

            var displacement = worldDirection.normalized * (swimSpeed * Time.deltaTime);
            characterRigidbody.Move(displacement);
        }

        /// <summary>
        /// Uses the same direction rules as PlaySwim, but scales by flySpeed; it has no gravity and
        /// no external push.
        /// </summary>
        private void PlayFly(LocomotionInputData input)
        {
            Vector3 worldDirection;
            if (input.IsDesktop)
            {
                var rot = input.IsThirdPerson
                    ? Quaternion.Euler(input.TpPitch, input.TpYaw, 0f)
                    : Quaternion.Euler(input.Pitch, input.Yaw, 0f);
                worldDirection = rot * new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y);
            }
            else
            {
                if (input.ActionProfiles == null)
                {
                    return;
                }

                // Forward relative to Player's body without it's head's rotation
                worldDirection = (visual.transform.rotation * input.ActionProfiles.XRIHeadRotation.action.ReadValue<Quaternion>()) * 
                             new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y);
            }

            var displacement = worldDirection.normalized * (flySpeed * Time.deltaTime);
            characterRigidbody.Move(displacement);
        }

        /// <summary>
        /// Only this mode combines walking, gravity and the decaying external push into one Move
        /// call.
        /// </summary>
        private void PlayGround(LocomotionInputData input)
        {
            Vector3 worldDirection;
            if (input.IsDesktop)
            {
                if (input.IsThirdPerson)
                {
                    worldDirection = (Quaternion.Euler(0f, input.TpYaw, 0f) * new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y));
                }
                else
                {
                    worldDirection = (input.PlayerRotation * new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y));
                }
            }
            else 
            {
                // Forward relative to Player's body without it's head's rotation
                worldDirection =  (visual.transform.rotation * new Vector3(input.MoveDirection.x, 0, input.MoveDirection.y));
            }

            // Base speed
            var spd = moveSpeed;

            // Adjust for sprint/crouch
            if (input.IsDesktop)
            {
                // With the defaults, a speed of 5 becomes 10 when sprinting, 2.75 when crouching,
                // and 5.5 when doing both. Mobile and XR ignore both flags.
                if (input.IsSprinting) spd *= sprintMultiplier;
                if (input.IsCrouching) spd *= crouchHeightMultiplier;
            }

            var displacement = worldDirection.normalized * (spd * Time.deltaTime);
            // This converts the current vertical speed into this frame's displacement; for
            // example, -5 over 0.02 s is 0.1 units down.
            var gravityDisplacement = new Vector3(0,_velocity * Time.deltaTime,0);

            // Blend external velocity (pushes from moving platforms)
            Vector3 externalDisplacement = _externalVelocity * Time.deltaTime;

            // Decay external velocity over time
            _externalVelocity = Vector3.Lerp(_externalVelocity, Vector3.zero, externalVelocityDamping * Time.deltaTime);

            // All three parts go through one Move so the controller resolves collisions for their
            // combined motion.
            characterRigidbody.Move(displacement + gravityDisplacement + externalDisplacement);
        }

        private void SyncVisual(LocomotionInputData input)
        {
            // Desktop climb and third-person use the separate body yaw, and first-person uses the
            // camera yaw. XR adds the OnlyY parts of the player and head rotations, with the head
            // treated as identity when profiles are missing.
            visual.transform.position = characterRigidbody.transform.position;
            if(input.IsDesktop && input.IsClimb)       visual.transform.rotation = Quaternion.Euler(0, input.CharacterBodyYaw, 0f);
            else if (input.IsDesktop && input.IsThirdPerson) visual.transform.rotation = Quaternion.Euler(0, input.CharacterBodyYaw, 0f); // character body mirrors chased-camera yaw
            else if (input.IsDesktop)                        visual.transform.rotation = Quaternion.Euler(0, input.Yaw, 0f);           // first-person
            else
            {
                var headYaw = input.ActionProfiles != null
                    ? input.ActionProfiles.XRIHeadRotation.action.ReadValue<Quaternion>()
                    : Quaternion.identity;
                visual.transform.rotation = Quaternion.Euler(input.PlayerRotation.eulerAngles.OnlyY() + headYaw.eulerAngles.OnlyY());
            }
        }
    }
}
