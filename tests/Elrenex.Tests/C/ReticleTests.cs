using System.Collections.Generic;
using Elrenex.Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class ReticleTests
    {
        // J68: the reticle starts in mouse mode (cursor free, ray off); toggling to reticle mode locks the cursor
        // and turns the ray on, a hovered object is selected by the select action, and in mouse mode the same
        // select does nothing.
        [Fact]
        public void ReticleModeLocksCursorAndSelectsHoveredTarget()
        {
            var go = new GameObject("reticle");
            go.SetActive(false);
            var ray = new GameObject("ray").AddComponent<XRRayInteractor>();
            var select = InputActionReference.Create(new InputAction("select"));
            var reticle = go.AddComponent<ReticleManager>();
            SceneBuilder.Set(reticle, "rayInteractor", ray);
            SceneBuilder.Set(reticle, "selectAction", select);
            var target = new GameObject("door").AddComponent<XRBaseInteractable>();
            var selected = new List<GameObject>();
            reticle.OnTargetSelected += selected.Add;
            try
            {
                go.SetActive(true);
                EngineLoop.Tick();
                Assert.Equal(ReticleManager.ControlMode.MouseCursor, reticle.currentMode);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Assert.False(ray.enabled);

                reticle.ToggleControlMode();
                Assert.Equal(ReticleManager.ControlMode.Reticle, reticle.currentMode);
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                Assert.True(ray.enabled);

                ray.hoverEntered.Invoke(new HoverEnterEventArgs { interactableObject = target });
                select.action.Trigger();
                Assert.Equal(new[] { target.gameObject }, selected);

                reticle.ToggleControlMode();
                select.action.Trigger();
                Assert.Single(selected);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(ray.gameObject);
                Object.DestroyImmediate(target.gameObject);
            }
        }
    }
}
