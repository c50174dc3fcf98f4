/*
 * Reads one XR controller's input actions and pose into an InputDataController that XRInput sends
 * over the network. Update runs every frame: it accumulates one-shot actions as bit flags, copies
 * the analog grab and activate values, and drives this transform from the tracked position and
 * rotation. When the network polls for input, XRInput calls OnInput, which adds the pose and
 * held-button states, and then calls GetData and ResetData, so actions raised between two polls
 * are carried in the next one. Haptics and headset detection are handled on demand alongside this.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.OpenXR.Input;
using UnityEngine.InputSystem;
using Elrenex.Core.Log;

namespace Elrenex.Features.Client.XR.Input
{
    public partial class LocalController : MonoBehaviour
    {
        [SerializeField] private bool LogHelperOutput;
        public InputActionProperty Position;
        public InputActionProperty Rotation;

        
        [Header("Actions")]
        public InputActionProperty Grab;
        public InputActionProperty Use;
        public InputActionProperty TeleportActivate;
        
        [Header("States")]
        public InputActionProperty TeleportMode;

        [Header("Grabbed Object")]
        public InputActionProperty GrabbedObjectAction;
        public InputActionProperty GrabValue;
        public InputActionProperty ActivateValue;

        [Space]
        public InputActionProperty Haptics;

        [SerializeField] private float PositionDamp = 10;
        [SerializeField] private float RotationDamp = 10;

        private InputDataController _data;
        private Vector3 _avatarHandWorldPositionOverride;

        /// <summary>
        /// Weight (amplitude times frequency) of the haptic pulse treated as still playing; Update
        /// clears it once _hapticsResetTime passes.
        /// </summary>
        private float _lastHapticsAmplitude = 0f;
        private float _hapticsResetTime = 0f;

        private bool controllerAnalysed;
        private bool _isOculusTouchController;
        /// <summary>
        /// Time of the last scan that found no controllers; a new scan is allowed 0.5 s after it.
        /// </summary>
        private float lastAnalysisTry = -1;

        public bool IsOculusTouchController
        {
            get
            {
                // The result is cached once any tracked controller is present. With none, the scan
                // is retried at most every 0.5 s and false is returned meanwhile.
                if (!controllerAnalysed && Time.time - lastAnalysisTry > .5f)
                {
                    _isOculusTouchController = false;
                    var devicesFilter = InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller;
                    var devices = new List<UnityEngine.XR.InputDevice>();
                    InputDevices.GetDevicesWithCharacteristics(devicesFilter, devices);
                    foreach (var inputDevice in devices)
                    {
                        // One Oculus or Meta device among the listed controllers is enough to set
                        // the flag.
                        if (inputDevice.manufacturer.Contains("Oculus") || inputDevice.manufacturer.Contains("Meta"))
                        {
                            _isOculusTouchController = true;
                        }
                    }

                    if (devices.Count > 0)
                    {
                        controllerAnalysed = true;
                    }
                    else
                    {
                        lastAnalysisTry = Time.time;
                    }
                }

                return _isOculusTouchController;
            }
        }

        public InputDataController GetData()
        {
            return _data;
        }

        public void TriggerHaptics(float amplitude, float frequency, float duration)
        {
            // A request weaker than the pulse still playing is dropped. For example, 0.5 at 100 Hz
            // weighs 50, so 0.2 at 100 Hz (20) is ignored until that pulse's duration ends, while
            // 0.8 at 100 Hz replaces it. The weight uses the unclamped amplitude; the pulse uses
            // the clamped one.
            if (_lastHapticsAmplitude > amplitude * frequency)
                return;

            _hapticsResetTime = Time.realtimeSinceStartup + duration;
            _lastHapticsAmplitude = amplitude * frequency;
            var list = Haptics.action.controls;
            // The impulse goes to every device bound to the Haptics action.
            foreach (var control in list) 
                OpenXRInput.SendHapticImpulse(Haptics.action, Mathf.Clamp01(amplitude), frequency, duration, control.device);
        }

        public void ResetData()
        {
            _data.ResetState(); // Actions are one `shot`, so reseting them ensures no action is lost, when writting data in an FUN over multiple Render.
        }

        private bool IsTrackingPose()
        {
            return true;
        }

        public void Update()
        {
            
            if (_lastHapticsAmplitude > 0 && Time.realtimeSinceStartup >= _hapticsResetTime)
                _lastHapticsAmplitude = 0;
                
            // A press and its release are separate flags, so both can be recorded between two
            // polls.
            ReadAction(Grab.action.WasPerformedThisFrame(), InputAction.GRAB);
            ReadAction(Use.action.WasPerformedThisFrame(), InputAction.USE);
            ReadAction(Grab.action.WasReleasedThisFrame(), InputAction.DROP);
            ReadAction(TeleportActivate.action.triggered, InputAction.TELEPORT);
            ReadAction(GrabbedObjectAction.action.triggered, InputAction.GRABBED_OBJECT_ACTION); 
            
            _data.GrabValue = GrabValue.action.ReadValue<float>();
            _data.ActivateValue = ActivateValue.action.ReadValue<float>();
            
            var pos = Position.action.ReadValue<Vector3>();
            // Position and rotation are applied as local values every frame.
            transform.localPosition = pos;

            transform.localRotation = Rotation.action.ReadValue<Quaternion>();
            
        }

        public void SetAvatarHandPositionOverride(Vector3 avatarHandOverride)
        {
            _avatarHandWorldPositionOverride = avatarHandOverride;
        }

        public void OnInput(NetworkRunner runner)
        {
            // The world position is sent together with the local rotation.
            var pos = transform.position;
            var rot = transform.localRotation.normalized;

            _data.Position = pos;
            _data.LocalRotation = rot;
            
            ReadState(Grab.action.IsPressed(), InputState.GRAB_HOLD);
            ReadState(IsOculusTouchController, InputState.OCCULUS_CONTROLS);
            // TeleportMode is the only action checked for being missing.
            if (TeleportMode.action != null)
                ReadState(TeleportMode.action.IsPressed(), InputState.TELEPORT_MODE);
            ReadState(GrabbedObjectAction.action.IsPressed(), InputState.GRABBED_OBJECT_HOLD);
        }

        private void ReadState(bool value, InputState state)
        {
            // ORing with 0 leaves the flags unchanged, so a false value never clears a state bit
            // that is already set.
            _data.States |= value ? state : 0;
        }

        private void ReadAction(bool value, InputAction action)
        {
            // OR sets the bit, so repeated triggers of the same action before a reset are kept
            // as one.
            _data.Actions |= value ? action : 0;
        }
    }
}
