/*
 * Polls the Input System devices directly each time Tick runs and replaces Current with a new
 * snapshot, so consumers read one frame's input as a whole. Held keys give continuous values. The
 * toggles, jump and teleport fire come from this-frame edge flags and are true only in the frame
 * of the press or release. ApplyControlSettings changes sensitivity, inversion and teleport at
 * runtime.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input
{
    /// <summary>
    /// Keyboard and mouse for the local player, with the keys of the network DesktopPlayerInput:
    /// WASD/arrows move, Shift sprints, F flies, G swims, Space jumps, C crouches, V switches the
    /// camera, Q held aims a teleport and fires it on release, the right mouse button aims.
    /// </summary>
    public class DesktopLocomotionInput : MonoBehaviour, ILocomotionInput
    {
        [SerializeField] private Key _keyForward = Key.W;
        [SerializeField] private Key _keyBack = Key.S;
        [SerializeField] private Key _keyLeft = Key.A;
        [SerializeField] private Key _keyRight = Key.D;
        [SerializeField] private Key _keyFlyToggle = Key.F;
        [SerializeField] private Key _keySwimToggle = Key.G;
        [SerializeField] private Key _keyJump = Key.Space;
        [SerializeField] private Key _keyCrouch = Key.C;
        [SerializeField] private Key _keyToggleCameraMode = Key.V;
        [SerializeField] private Key _keyTeleport = Key.Q;
        /// <summary>
        /// Multiplies the raw per-frame mouse delta. Example: a delta of (20, -10) at 0.1 gives (2,
        /// -1), or (2, 1) when inverted.
        /// </summary>
        [SerializeField] private float _mouseSensitivity = 0.1f;
        [SerializeField] private bool _invertMouseLook;
        [SerializeField] private bool _enableTeleport = true;

        public LocomotionInputSnapshot Current { get; private set; }

        public void ApplyControlSettings(float mouseSensitivity, bool invertMouseLook, bool enableTeleport)
        {
            _mouseSensitivity = mouseSensitivity;
            _invertMouseLook = invertMouseLook;
            _enableTeleport = enableTeleport;
        }

        public void Tick()
        {
            var kb = Keyboard.current;
            var mouse = Mouse.current;
            var snapshot = new LocomotionInputSnapshot();

            // Without a keyboard, movement, sprint and all key actions stay at their defaults.
            if (kb != null)
            {
                var move = Vector2.zero;
                // Opposite keys cancel and diagonals are not normalized: W+D gives (1, 1), whose
                // length is about 1.41.
                if (kb[_keyRight].isPressed || kb[Key.RightArrow].isPressed) move.x += 1f;
                if (kb[_keyLeft].isPressed || kb[Key.LeftArrow].isPressed) move.x -= 1f;
                if (kb[_keyForward].isPressed || kb[Key.UpArrow].isPressed) move.y += 1f;
                if (kb[_keyBack].isPressed || kb[Key.DownArrow].isPressed) move.y -= 1f;
                snapshot.MoveDirection = move;
                // Sprint uses left Shift only, not a configurable key, and it needs some movement.
                snapshot.IsSprinting = kb.leftShiftKey.isPressed && move != Vector2.zero;
                snapshot.FlyToggled = kb[_keyFlyToggle].wasPressedThisFrame;
                snapshot.SwimToggled = kb[_keySwimToggle].wasPressedThisFrame;
                snapshot.IsJumpTriggered = kb[_keyJump].wasPressedThisFrame;
                snapshot.IsCrouchToggle = kb[_keyCrouch].wasPressedThisFrame;
                snapshot.CameraModeToggled = kb[_keyToggleCameraMode].wasPressedThisFrame;
                // Aiming lasts while the key is down, and firing happens in the release frame.
                // With teleport disabled both stay false, so a release after disabling fires
                // nothing.
                snapshot.IsTeleportAiming = _enableTeleport && kb[_keyTeleport].isPressed;
                snapshot.IsTeleportFired = _enableTeleport && kb[_keyTeleport].wasReleasedThisFrame;
            }

            if (mouse != null)
            {
                var look = mouse.delta.ReadValue() * _mouseSensitivity;
                snapshot.LookDelta = _invertMouseLook ? new Vector2(look.x, -look.y) : look;
                // Only the vertical scroll is used.
                snapshot.ZoomScroll = mouse.scroll.ReadValue().y;
                snapshot.IsAiming = mouse.rightButton.isPressed;
            }

            Current = snapshot;
        }
    }
}
