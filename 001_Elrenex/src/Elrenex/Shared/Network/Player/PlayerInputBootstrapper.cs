using Fusion;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// Bootstrapper cho PlayerPrefab — thay thế VRPlayerInput làm component chính.
    ///
    /// Vai trò:
    /// 1. Detect platform (VR / Desktop) lúc Spawned()
    /// 2. Quyết định kích hoạt VRPlayerInput hay DesktopPlayerInput
    /// 3. Đồng bộ platform qua [Networked] để các client khác cũng biết đúng renderer
    /// 4. Cung cấp IPlayerInput instance hiện tại để các component khác query
    ///
    /// Script Execution Order: chạy TRƯỚC các component khác (-10) để đảm bảo input
    /// đã được kích hoạt trước khi game logic cần đọc nó.
    ///
    /// Setup trong Prefab:
    ///   PlayerPrefab (NetworkObject)
    ///   ├── [PlayerInputBootstrapper] ← Script này
    ///   ├── VRPlayerInput          ← VR input (enable/disable bởi bootstrapper)
    ///   └── DesktopPlayerInput     ← Desktop input (enable/disable bởi bootstrapper)
    /// </summary>
    [DefaultExecutionOrder(-10)] // Chạy trước hầu hết các component khác
    public sealed class PlayerInputBootstrapper : NetworkBehaviour
    {
        // ─── Public ──────────────────────────────────────────────────────

        /// <summary>
        /// IPlayerInput đang hoạt động hiện tại.
        /// Luôn null trước khi Spawned() hoàn tất.
        /// </summary>
        public IPlayerInput Input { get; private set; }

        /// <summary>Platform đang được sử dụng.</summary>
        public PlayerPlatformDetector.Platform CurrentPlatform { get; private set; }

        // ─── Inspector Fields ────────────────────────────────────────────

        [Header("Input Implementations")]
        [Tooltip("Component VRPlayerInput trên cùng GameObject")]
        [SerializeField] private VRPlayerInput _vrPlayerInput;

        [Tooltip("Component DesktopPlayerInput trên cùng GameObject")]
        [SerializeField] private DesktopPlayerInput _desktopPlayerInput;

        // ─── Networked State ─────────────────────────────────────────────

        // 0 = None, 1 = VR, 2 = Desktop
        // Cho phép Remote clients biết platform của Input Authority để cũng apply đúng renderer
        [Networked, OnChangedRender(nameof(OnPlatformChanged))]
        int NetworkedPlatform { get; set; }

        private const int PLATFORM_NONE    = 0;
        private const int PLATFORM_VR      = 1;
        private const int PLATFORM_DESKTOP = 2;

        // ─── Fusion Lifecycle ────────────────────────────────────────────

        public override void Spawned()
        {
            // Only the local player can read its own headset state, so detection happens here and
            // is then sent to everyone.
            if (HasInputAuthority)
            {
                // Đây là local player — detect platform rồi sync lên network
                var detected = ResolvePlatform();
                int platformId = detected == PlayerPlatformDetector.Platform.VR
                    ? PLATFORM_VR
                    : PLATFORM_DESKTOP;

                LogHelper.Log($"[PlayerInputBootstrapper] InputAuthority – detected platform: {detected}");

                // Kích hoạt input ngay (không cần chờ network)
                ApplyPlatform(platformId);

                // Ghi lên StateAuthority để các client khác (remote) biết renderer/input phù hợp
                if (HasStateAuthority)
                {
                    NetworkedPlatform = platformId;
                }
                else
                {
                    // A client without state authority cannot write a networked property, so it
                    // asks the state authority through the RPC.
                    RPC_SetPlatform(platformId);
                }
            }
            else
            {
                // Remote player — chờ StateAuthority replicate platform xuống
                if (NetworkedPlatform != PLATFORM_NONE)
                {
                    ApplyPlatform(NetworkedPlatform);
                }
                else if (HasStateAuthority)
                {
                    // StateAuthority không có InputAuthority (ví dụ: shared mode SV)
                    // Đợi client nào liên quan gửi platform, tạm thời bật cả hai
                    LogHelper.Log("[PlayerInputBootstrapper] Server – chờ client báo platform, enable cả hai tạm thời.");
                    // Only enables the components and does not call Activate; Input points at the
                    // VR one until the client reports.
                    EnableAllInputs();
                    Input = _vrPlayerInput; // Fallback mặc định
                }
                else
                {
                    // Proxy client chưa nhận được platform — tắt cả hai, chờ
                    DisableAllInputs();
                }
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            Input = null;
        }

        // ─── RPC ────────────────────────────────────────────────────────

        /// <summary>
        /// InputAuthority → StateAuthority: thông báo platform đã detect xong.
        /// StateAuthority sau đó replicate xuống tất cả proxy.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        void RPC_SetPlatform(int platformId)
        {
            LogHelper.Log($"[PlayerInputBootstrapper] Server nhận RPC_SetPlatform: {platformId}");
            NetworkedPlatform = platformId;
        }

        // ─── State Callbacks ─────────────────────────────────────────────

        /// <summary>
        /// Chạy trên MỌI instance (local, remote proxy, state authority) khi NetworkedPlatform thay đổi.
        /// </summary>
        void OnPlatformChanged()
        {
            LogHelper.Log($"[PlayerInputBootstrapper] OnPlatformChanged → {NetworkedPlatform}");
            ApplyPlatform(NetworkedPlatform);
        }

        // ─── Platform Logic ──────────────────────────────────────────────

        /// <summary>
        /// Kích hoạt đúng input implementation theo platform ID.
        /// </summary>
        void ApplyPlatform(int platformId)
        {
            // PLATFORM_NONE and other values leave Input and the enabled components as they were.
            switch (platformId)
            {
                case PLATFORM_VR:
                    CurrentPlatform = PlayerPlatformDetector.Platform.VR;
                    // Deactivates the other input before activating this one, so both are never
                    // active together.
                    _desktopPlayerInput?.Deactivate();
                    _vrPlayerInput?.Activate();
                    Input = _vrPlayerInput;
                    LogHelper.Log("[PlayerInputBootstrapper] Activated VRPlayerInput.");
                    break;

                case PLATFORM_DESKTOP:
                    CurrentPlatform = PlayerPlatformDetector.Platform.Desktop;
                    _vrPlayerInput?.Deactivate();
                    _desktopPlayerInput?.Activate();
                    Input = _desktopPlayerInput;
                    LogHelper.Log("[PlayerInputBootstrapper] Activated DesktopPlayerInput.");
                    break;

                default:
                    LogHelper.LogWarning($"[PlayerInputBootstrapper] Unknown platformId: {platformId}");
                    break;
            }
        }

        PlayerPlatformDetector.Platform ResolvePlatform()
        {
            return PlayerPlatformDetector.Detect();
        }

        void DisableAllInputs()
        {
            _vrPlayerInput?.Deactivate();
            _desktopPlayerInput?.Deactivate();
        }

        void EnableAllInputs()
        {
            if (_vrPlayerInput != null) _vrPlayerInput.enabled = true;
            if (_desktopPlayerInput != null) _desktopPlayerInput.enabled = true;
        }
    }
}
