using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement;
using Elrenex.Host;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class LocalMovementTests
    {
        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
        }

        // J108: walking moves the character along its look yaw while gravity pulls it down, a
        // sprint doubles the step, and flying ignores the fall; the visual follows the body.
        [Fact]
        public void WalkSprintFallAndFlyMoveTheCharacter()
        {
            EngineLoop.Reset();
            EngineLoop.Tick(0.1f);
            var body = new GameObject("body");
            var controller = body.AddComponent<CharacterController>();
            var visual = new GameObject("visual").AddComponent<VisualPlayer>();
            var movement = body.AddComponent<LocalPlayerMovement>();
            SceneBuilder.Set(movement, "characterRigidbody", controller);
            SceneBuilder.Set(movement, "visual", visual);

            var walk = new LocomotionInputData { IsDesktop = true, MoveDirection = new Vector2(0f, 1f), PlayerRotation = Quaternion.Euler(0f, 90f, 0f), Yaw = 90f };
            movement.ApplyGravity(isFly: false, isSwim: false, isGrounded: false);
            movement.ApplyLocomotion(walk);
            // 5 m/s for 0.1 s along +x; the fall speed after one step is 3 * -9.81 * 0.1.
            AssertNear(new Vector3(0.5f, -0.2943f, 0f), body.transform.position);
            AssertNear(body.transform.position, visual.transform.position);
            Assert.Equal(90f, visual.transform.rotation.eulerAngles.y, 2);

            var start = body.transform.position;
            walk.IsSprinting = true;
            movement.ApplyGravity(isFly: false, isSwim: false, isGrounded: true);
            movement.ApplyLocomotion(walk);
            // Grounded while falling holds the fall at 5 m/s.
            AssertNear(start + new Vector3(1f, -0.5f, 0f), body.transform.position);

            start = body.transform.position;
            var fly = new LocomotionInputData { IsDesktop = true, IsFly = true, MoveDirection = new Vector2(0f, 1f), Yaw = 0f };
            movement.ApplyGravity(isFly: true, isSwim: false, isGrounded: false);
            movement.ApplyLocomotion(fly);
            AssertNear(start + new Vector3(0f, 0f, 0.5f), body.transform.position);
        }
    }
}
