using System.Collections.Generic;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.UI;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class ReticleTests
    {
        // J68: the client's reticle in mouse mode (cursor free, ray off) moves to its hover position beside the cursor
        // over a hovered object and back to the centre when it is left; toggling to reticle mode locks the cursor and
        // turns the ray on, a hovered object is selected by the select action, and in mouse mode the same select does nothing.
        [Fact]
        public void ReticleModeLocksCursorAndSelectsHoveredTarget() => UiFixture.Play(ui =>
        {
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
            var reticle = UiFixture.Shown<ReticleManager>();
            var ray = UiFixture.Field<XRRayInteractor>(reticle, "rayInteractor");
            var select = UiFixture.Field<InputActionReference>(reticle, "selectAction");
            var image = UiFixture.Field<Image>(reticle, "reticleImage").rectTransform;
            var hover = new UIHoverEventArgs { uiObject = UiFixture.Shown<UILoginPanelController>().gameObject };
            var selected = new List<GameObject>();
            reticle.OnTargetSelected += selected.Add;

            reticle.SetControlMode(ReticleManager.ControlMode.MouseCursor, true);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(ray.enabled);
            ray.uiHoverEntered.Invoke(hover);
            Assert.Equal(UiFixture.Field<Vector2>(reticle, "hoverPosition"), image.anchoredPosition);
            ray.uiHoverExited.Invoke(hover);
            Assert.Equal(Vector2.zero, image.anchoredPosition);

            reticle.ToggleControlMode();
            Assert.Equal(ReticleManager.ControlMode.Reticle, reticle.currentMode);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(ray.enabled);

            ray.uiHoverEntered.Invoke(hover);
            select.action.Trigger();
            Assert.Equal(new[] { hover.uiObject }, selected);

            reticle.ToggleControlMode();
            select.action.Trigger();
            Assert.Single(selected);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        });
    }
}
