using Elrenex.Shared.Network.Player;
using RootMotion.FinalIK;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class DesktopGrabTests
    {
        // J74: on desktop the object under the camera's ray is hovered, grabbed (kinematic, following the hand after
        // each IK pass) and thrown on release with the arc velocity; with nothing hovered, grab does nothing.
        [Fact]
        public void ObjectIsHeldAndThrown()
        {
            PlayerPlatformDetector.ForcedPlatform = PlayerPlatformDetector.Platform.Desktop;
            var camera = new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var hardware = new GameObject("hardware").AddComponent<HardwareComponentReferences>();
            var vrik = new GameObject("body").AddComponent<VRIK>();
            vrik.references.rightHand = new GameObject("right hand").transform;
            vrik.references.rightHand.position = new Vector3(0.2f, 1.2f, 0.4f);
            hardware.Vrik = vrik;

            var box = new GameObject("box");
            box.transform.position = new Vector3(0f, 0f, 2f);
            box.AddComponent<BoxCollider>();
            var body = box.AddComponent<Rigidbody>();
            var attach = box.AddComponent<DesktopGrabAttach>();
            var manager = new GameObject("grab").AddComponent<DesktopGrabManager>();
            try
            {
                manager.TryGrabOrRelease();
                Assert.False(manager.IsHolding);

                EngineLoop.Tick();
                Assert.Same(attach, manager.HoveredObject);

                manager.TryGrabOrRelease();
                Assert.True(attach.IsGrabbed);
                Assert.True(body.isKinematic);
                vrik.GetIKSolver().Update();
                Assert.Equal(vrik.references.rightHand.position, box.transform.position);

                manager.TryGrabOrRelease();
                Assert.False(manager.IsHolding);
                Assert.False(body.isKinematic);
                var arc = 30f * Mathf.Deg2Rad;
                Assert.True(Vector3.Distance(new Vector3(0f, Mathf.Sin(arc), Mathf.Cos(arc)) * 5f, body.velocity) < 0.001f);
            }
            finally
            {
                PlayerPlatformDetector.ForcedPlatform = null;
                foreach (var go in new[] { camera.gameObject, hardware.gameObject, vrik.gameObject, box, manager.gameObject, vrik.references.rightHand.gameObject })
                    Object.DestroyImmediate(go);
            }
        }
    }
}
