using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement;
using Elrenex.Tests.C;
using Elrenex.Tests.U;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    [Collection("U")]
    public sealed class LocalMovementTests
    {
        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
        }

        // J108: in a joined world, the local player's movement walks its character along the look yaw while gravity
        // pulls it down, a sprint doubles the step, and flying ignores the fall; the visual follows the body.
        [Fact]
        public void WalkSprintFallAndFlyMoveTheCharacter() => InGameFixture.Play(ui =>
        {
            var movement = UiFixture.Shown<LocalPlayerMovement>();
            var visual = UiFixture.Shown<VisualPlayer>();
            var body = movement.transform;
            var dt = Time.deltaTime;
            // Flying holds the fall speed at 5 m/s; the next step falls from there.
            movement.ApplyGravity(isFly: true, isSwim: false, isGrounded: false);

            var start = body.position;
            var walk = new LocomotionInputData { IsDesktop = true, MoveDirection = new Vector2(0f, 1f), PlayerRotation = Quaternion.Euler(0f, 90f, 0f), Yaw = 90f };
            movement.ApplyGravity(isFly: false, isSwim: false, isGrounded: false);
            movement.ApplyLocomotion(walk);
            // 5 m/s along +x; the fall speed after one step is 5 + 3 * 9.81 * dt.
            AssertNear(start + new Vector3(5f * dt, (-5f - 29.43f * dt) * dt, 0f), body.position);
            AssertNear(body.position, visual.transform.position);
            Assert.Equal(90f, visual.transform.rotation.eulerAngles.y, 2);

            start = body.position;
            walk.IsSprinting = true;
            movement.ApplyGravity(isFly: false, isSwim: false, isGrounded: true);
            movement.ApplyLocomotion(walk);
            // Grounded while falling holds the fall at 5 m/s.
            AssertNear(start + new Vector3(10f * dt, -5f * dt, 0f), body.position);

            start = body.position;
            var fly = new LocomotionInputData { IsDesktop = true, IsFly = true, MoveDirection = new Vector2(0f, 1f), Yaw = 0f };
            movement.ApplyGravity(isFly: true, isSwim: false, isGrounded: false);
            movement.ApplyLocomotion(fly);
            AssertNear(start + new Vector3(0f, 0f, 5f * dt), body.position);
        });
    }
}
