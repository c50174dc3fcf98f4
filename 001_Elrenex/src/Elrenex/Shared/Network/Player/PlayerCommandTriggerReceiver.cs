using System.Threading.Tasks;
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Core.Networking;
using UnityEngine;
using UnityEngine.XR;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Behaviours;
using Elrenex.Core.GameState;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// Routes locomotion commands (walk, swim, fly) to whichever player input component is active
    /// on this player object; only the input-authority instance ever applies a state.
    /// </summary>
    public class PlayerCommandTriggerReceiver : NetworkBehaviour
    {
        private static PlayerCommandTriggerReceiver Player;
        /// <summary>
        /// Static and never recreated, so once the first player spawns, every later await completes
        /// at once and commands go to whatever instance sits in Player at that moment.
        /// </summary>
        private static TaskCompletionSource<bool> _isSpawnedTask = new TaskCompletionSource<bool>();

        /// <summary>
        /// Reference tới locomotion provider — ưu tiên Desktop provider trước,
        /// fallback về VR provider để tương thích hai platform.
        /// </summary>
        private IPlayerInput _playerInput;
        private void OnEnable()
        {
            // A bit odd but it has to be done in OnEnable
            // not to interfere with Awake() of other components that might rely on members of this class being
            // initialized.
            this.InternalOnEnable();

            ProcessingManagerForComponent.OnAllComponentSetupDone += SetCurrentLocomotion;
        }

        private void OnDisable()
        {
            this.InternalOnDisable();
            ProcessingManagerForComponent.OnAllComponentSetupDone -= SetCurrentLocomotion;
        }

        private void SetCurrentLocomotion()
        {
            if (!HasInputAuthority) return;
            var env = FindObjectOfType<Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentManager>(true);
            if (env != null) {
                HandlePlayerState(env.CurrentLocomotion);
            }
            else {
                Debug.LogError("[PlayerCommandTriggerReceiver] Failed to find EnvironmentManager");
            }
        }
        
        public override void Spawned()
        {
            // Tự động tìm controller locomotion phù hợp, hỗ trợ cả hai platform:
            //   1. Desktop: PlayerInputBootstrapper → NetworkedPlatform → DesktopPlayerInput
            //   2. VR / Desktop fallback: VRPlayerInput attached directly
            var bootstrapper = GetComponent<PlayerInputBootstrapper>();
            if (bootstrapper != null)
            {
                _playerInput = bootstrapper.Input;
            }

            // Fallback: nếu Desktop không tìm thấy → dùng VRPlayerInput trực tiếp
            if (_playerInput == null)
            {
                _playerInput = GetComponent<VRPlayerInput>();
            }

            if (_playerInput == null)
            {
                Debug.LogError("[PlayerCommandTriggerReceiver] Không tìm thấy IPlayerInput. Locomotion commands sẽ không hoạt động.", gameObject);
            }

            if (HasInputAuthority || (HasStateAuthority && Player == null))
            {
                Player = this;
            }

            // Called here as well as on the setup-done event, because either one can come first
            // and the current environment state should apply in both cases.
            SetCurrentLocomotion();
            
            if (Player != null) _isSpawnedTask.TrySetResult(true);
        }

        /// <summary>
        /// Async void so callers can fire and forget before any player exists; the command is
        /// queued until a Spawned() call has set Player.
        /// </summary>
        public static async void OnLocalPlayerHandleCommand(string command, string message)
        {
            await _isSpawnedTask.Task; 
            // Player is the instance with input authority, or the first one with state authority
            // while no input-authority instance has spawned.
            Player.OnHandleCommand(command, message);
        }

        private void OnHandleCommand(string command, string message)
        {
            // State authority relays the command to the owning client, and InvokeLocal on the RPC
            // also runs it here when the host owns this player.
            if (HasStateAuthority)
            {
                RPC_SendCommandToClient(command, message);
            }
            else if (HasInputAuthority)
            {
                OnMessageReceived(command, message);
            }
        }
        
        /// <summary>
        /// The command is cut to 16 characters and the message to 64 by the network string
        /// capacities, so longer locomotion names would never match a case below.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority, InvokeLocal = true)]
        void RPC_SendCommandToClient(NetworkString<_16> command, NetworkString<_64> message)
        {
            OnMessageReceived(command.ToString(), message.ToString());
        }
        
        private void OnMessageReceived(string command, string message)
        {
            LogHelper.LogWarning($"[LocalPlayer] OnCommandReceived [command = {command}] \n msg : {message}");
            
            // Only the message picks the state; the command text is logged and otherwise ignored.
            HandlePlayerState(message);
        }
        
        /// <summary>
        /// Áp locomotion state — Initially only the InputAuthority player can receive direct messages,
        /// others are sent directly from the input player
        /// Using DesktopPlayerInput for Desktop playerss, VRPlayerInput for VR players.
        /// </summary>
        private void HandlePlayerState(string message)
        {
            if (!HasInputAuthority) return;

            Debug.LogWarning($"[LocalPlayer] SetLocomotion state to {message}", gameObject);
            
            if (string.IsNullOrEmpty(message)) 
            {
                Debug.LogWarning($"[LocalPlayer] SetLocomotion state is empty! Back to normal");
                // An empty or null state falls back to normal walking instead of being rejected.
                message = "normal";
            }
            
            if (_playerInput == null)
            {
                Debug.LogError("[PlayerCommandTriggerReceiver] _playerInput is null, cannot set locomotion state.", gameObject);
                return;
            }
            
            switch (message)
            {
                case "swim":
                    _playerInput.SetLocomotionState(isFly: false, isSwim: true);
                    break;
                case "fly":
                    _playerInput.SetLocomotionState(isFly: true, isSwim: false);
                    break;
                case "normal":
                    _playerInput.SetLocomotionState(isFly: false, isSwim: false);
                    break;
                default:
                    LogHelper.LogWarning($"[LocalPlayer] Can't handle player status {message}", gameObject);
                    break;
            }
        }
    }
}
