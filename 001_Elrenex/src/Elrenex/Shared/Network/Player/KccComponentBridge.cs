/*
 * Holds serialized references to one player's info storage, portal data, emoji animation maker,
 * mirror viewer and visual loader. Getters hand them out so other code can reach them through a
 * single component.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.Fusion.Player.Animation.Emoji;
using Elrenex.Core.Fusion.Player.Info;
using Elrenex.Core.Fusion.Player.Loader;
using Elrenex.Features.Client.XR;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public class KccComponentBridge : NetworkBehaviour
    {
        [SerializeField] private PlayerInfoStorage _playerInfoStorage;
        [SerializeField] private PortalDataInfo _portalDataInfo;
        [SerializeField] private PlayerAnimationEmojiMaker _playerAnimationEmojiMaker;
        [SerializeField] private PlayerMirrorViewer _playerMirrorViewer;
        [SerializeField] private PlayerVisualLoader _playerVisualLoader;


        public PlayerAnimationEmojiMaker GetAnimationEmojiMaker()
        {
            return _playerAnimationEmojiMaker;
        }

        public PortalDataInfo GetPortalInfoData()
        {
            return _portalDataInfo;
        }
        public PlayerInfoStorage GetPlayerInfoStorage()
        {
            return _playerInfoStorage;
        }

        public PlayerMirrorViewer GetPlayerMirrorViewer()
        {
            return _playerMirrorViewer;
        }
        public PlayerVisualLoader GetPPlayerVisualLoader()
        {
            return _playerVisualLoader;
        }
        /// <summary>
        /// Shortcut to the profile data kept by the storage component, so callers need no second
        /// lookup.
        /// </summary>
        public NetPlayerProfileSyncData GetPlayerInfo()
        {
            return _playerInfoStorage.GetPlayerInfo();
        }
    }
}
