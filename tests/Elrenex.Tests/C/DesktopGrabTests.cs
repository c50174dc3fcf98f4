using Elrenex.Tests.U;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class DesktopGrabTests
    {
        // J74: in a joined world on desktop, the grabbable object under the main camera's ray is hovered, grabbed
        // (kinematic) and thrown on release with the arc velocity; with nothing hovered, grab does nothing.
        [Fact]
        public void ObjectIsHeldAndThrown() => InGameFixture.Play(ui =>
        {
            var manager = DesktopGrabManager.Instance;
            Assert.NotNull(manager);
            manager.TryGrabOrRelease();
            Assert.False(manager.IsHolding);

            // A grabbable object of the world, in front of the camera.
            var camera = Camera.main.transform;
            var box = new GameObject("box");
            box.transform.position = camera.position + camera.forward * 2f;
            box.AddComponent<BoxCollider>();
            var body = box.AddComponent<Rigidbody>();
            var attach = box.AddComponent<DesktopGrabAttach>();
            ui.Frames(1);
            Assert.Same(attach, manager.HoveredObject);

            manager.TryGrabOrRelease();
            Assert.True(attach.IsGrabbed);
            Assert.True(body.isKinematic);
            ui.Frames(1);

            manager.TryGrabOrRelease();
            Assert.False(manager.IsHolding);
            Assert.False(body.isKinematic);
            var arc = 30f * Mathf.Deg2Rad;
            Assert.True(Vector3.Distance((camera.forward * Mathf.Cos(arc) + Vector3.up * Mathf.Sin(arc)) * 5f, body.velocity) < 0.001f);
        });
    }
}
