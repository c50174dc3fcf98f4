/*
 * Collects the local player's VR input and passes it to Fusion's simulation. Only the instance
 * with input authority subscribes OnInput and enables the actions. Each frame, BeforeUpdate clears
 * the accumulated input once it has been sent and then calls ProcessInputData; OnInput copies that
 * input into the network input. Each tick, BeforeTick keeps the last value as _previousInput and
 * loads the player's input for that tick into the networked _currentInput.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.Log;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using Elrenex.Shared.Network.Player.HandInteraction;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Scripting;
using InputAction = UnityEngine.InputSystem.InputAction;

namespace Elrenex.Shared.Network.Player.Input
{
    /// <summary>
    /// hold all of player input and player level action
    /// </summary>
    [DefaultExecutionOrder(-10)]
    public class NetPlayerInputHandleForVR : NetworkBehaviour, IBeforeUpdate, IBeforeTick
    {
        #region  VR Input

        public Grabber _leftGrabber;

        public Grabber _rightGrabber;
        
        private bool _resetAccumulatedInput; // Flag for clearing accumulated input after it is copied to a new input struct.

        /// <summary>
        /// Must be assigned, because Spawned calls InvokeOnSpawn on it.
        /// </summary>
        [SerializeField] private KCC _kcc;

        /// <summary>
        /// Needs a "Movement" map with Move and Rotation and a "Locomotion" map with Jump, Fly,
        /// Swim, Dash and Sprint; if a map is missing, the chained FindAction call throws.
        /// </summary>
        [SerializeField] private InputActionAsset _playerVRInputAction;

        [Header("Init in runtime")] 
        [SerializeField] private XrPoseDeviceManager _xrPoseDeviceManager;

        [SerializeField] private XRInput _xrInput;

        // Individual actions for each type of input
        private InputAction _moveInput;

        private InputAction _rotationInput;
        private InputAction _flyInput;
        private InputAction _jumpInput;

        private InputAction _swimInput;
        private InputAction _dashInput;
        private InputAction _sprintInput;

        #region Network Input

        public InputData CurrentInput => _currentInput;

        /// <summary>
        /// Because ReplicateTo is overridden, this state only reaches the client that holds input
        /// authority.
        /// </summary>
        [Networked, HideInInspector, Preserve]
        public InputData _currentInput { get; set; }

        public InputData PreviousInput => _previousInput;

        /// <summary>
        /// Holds the previous tick's value, so code can compare it with CurrentInput.
        /// </summary>
        private InputData _previousInput;

        /// <summary>
        /// Storage of accumulated data until next fixed update. Data is copied to a new input struct and published to simulation input buffer when <see cref="OnInput"/> is executed.
        /// </summary>
        public InputData AccumulatedInput => _accumulatedInput;

        /// <summary>
        /// Builds up between network input polls and is reset in BeforeUpdate after OnInput has
        /// sent it.
        /// </summary>
        private InputData _accumulatedInput;

        #endregion

        #region Unity Events

                public override void Spawned()
        {
           // Clears all input state so a spawn starts from default input.
           _currentInput = default; 
           _previousInput = default; 
            _accumulatedInput = default;
            _resetAccumulatedInput = false;

            
            // Only the local player's instance polls input; proxies receive no OnInput callbacks.
            if (HasInputAuthority)
            {
                // Register input polling if this player is local player.
                Runner.GetComponent<NetworkEvents>().OnInput.AddListener(OnInput);
            }
            SetupInputAction();
            _kcc.InvokeOnSpawn(InitializeKcc);
        }
        
        private void InitializeKcc(KCC kcc)
        {
        }

        private void SetupInputAction()
        {
            if (HasInputAuthority == false) return;
            
            // Enables every map in the asset and logs a warning before the individual actions are
            // looked up.
            BlockControllerJoyStick(false);
            
            // Finds the first active XrPoseDeviceManager in the scene, which may be null;
            // Despawned checks for that.
            _xrPoseDeviceManager = FindObjectOfType<XrPoseDeviceManager>();

            _moveInput = _playerVRInputAction.FindActionMap("Movement").FindAction("Move");
            _rotationInput = _playerVRInputAction.FindActionMap("Movement").FindAction("Rotation");

            _jumpInput = _playerVRInputAction.FindActionMap("Locomotion").FindAction("Jump");
            _flyInput = _playerVRInputAction.FindActionMap("Locomotion").FindAction("Fly");
            _swimInput = _playerVRInputAction.FindActionMap("Locomotion").FindAction("Swim");
            _dashInput = _playerVRInputAction.FindActionMap("Locomotion").FindAction("Dash");
            _sprintInput = _playerVRInputAction.FindActionMap("Locomotion").FindAction("Sprint");
            
            // Enable the action
            _moveInput.Enable();
            _rotationInput.Enable();
            _jumpInput.Enable();
            _flyInput.Enable();
            _swimInput.Enable();
            _dashInput.Enable();
            _sprintInput.Enable();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Only instances with input authority search for the manager, so on other instances it
            // is null unless it was set in the inspector.
            if (_xrPoseDeviceManager != null)
            {
                _xrPoseDeviceManager.BackToClientEnvironment();
            }
            // Without a runner there is no NetworkEvents to unsubscribe from, so only the
            // pose-manager step runs.
            if (runner == null) return;
            
            NetworkEvents networkEvents = runner.GetComponent<NetworkEvents>();
            if (networkEvents != null)
            {
                networkEvents.OnInput.RemoveListener(OnInput);
            }
        }

        protected override bool ReplicateTo(PlayerRef player) => player == Object.InputAuthority;

        void IBeforeUpdate.BeforeUpdate()
        {
            if (HasInputAuthority == false) return;

            // Clear the accumulated input after it has been copied to
            // a new input struct and processed (either by local input polling or through Runner.SetPlayerAlwaysInterested()).
            if (_resetAccumulatedInput) {
                _resetAccumulatedInput = false;
                _accumulatedInput = default;
            }
            ProcessInputData();
        }
        

        void IBeforeTick.BeforeTick()
        {
            // FixedUpdateNetwork() must be used instead of BeforeTick() if extrapolation is enabled and we want this method to execute even if rendering is skipped.
            if (this.Object == null) return;

            // The previous value is saved before this tick's input is loaded, so PreviousInput
            // always lags CurrentInput by one tick.
            _previousInput = _currentInput;
            var currentInput = _currentInput;
            _currentInput = currentInput;

            // With no input authority, _currentInput keeps its last value.
            if (Object.InputAuthority != PlayerRef.None) {
                // Load custom input data in each Tick.
                if (Runner.TryGetInputForPlayer<InputData>(Object.InputAuthority, out var customInput)) {
                    // If no input exists for this tick, the previous tick's input stays current.
                    _currentInput = customInput; 
                }
            }
        }

        /// <summary>
        /// Gather the input from the playerVR and send it to the server.
        /// </summary>
        private void OnInput(NetworkRunner runner, NetworkInput networkInput)
        {
            // The struct is copied into the network input, and clearing is left to the next
            // BeforeUpdate instead of happening here.
            networkInput.Set(_accumulatedInput);
            _resetAccumulatedInput = true;
        }

        private void ProcessInputData()
        {
        }


        /// <summary>
        /// Enables or disables the whole action asset, not just the joystick, and logs the new
        /// state each time.
        /// </summary>
        public void BlockControllerJoyStick(bool isBlock)
        {
            if (isBlock)
            {
                _playerVRInputAction.Disable();
            }
            else
            {
                _playerVRInputAction.Enable();
            }

            LogHelper.LogWarning("Player controller input " + isBlock);
        }


        #endregion

        #endregion

        /// <summary>
        /// Joystick multiplier.
        /// </summary>
        [Tooltip("Joystick multiplier.")]
        [SerializeField]
        private Vector2 _lookSensitivity = Vector2.one;
    }
}
