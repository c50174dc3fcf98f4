/*
 * Keeps a player's display name and profile data in networked state. In Spawned the
 * input-authority client sends its stored nickname and first avatar version URL to the state
 * authority, which writes both properties. A change to either property re-renders the name label
 * on every peer. Spawned also renders once, so a late joiner shows the value already replicated.
 */
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Shared.DataStorage;
using TMPro;
using UnityEngine;
using VContainer;

namespace Elrenex.Core.Fusion.Player.Info
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PlayerInfoStorage : NetworkBehaviour
    {
        [Networked, Capacity(512), OnChangedRender(nameof(RenderNamePlayer))]
        public NetworkString<_512> Name { get; set; }

        [Networked, OnChangedRender(nameof(RenderNamePlayer))]
        private NetPlayerProfileSyncData PlayerProfileSyncData { get; set; }

        [SerializeField] private TextMeshPro _textName;

        [Inject] private ClientDataStorage _clientDataStorage;

        public override void Spawned()
        {
            // The owner sends its own profile, so every peer shows its name.
            if (HasInputAuthority && _clientDataStorage.PlayerProfile != null)
            {
                // Sent only when a profile exists; otherwise Name keeps its default and the label
                // shows that.
                RpcSetupPlayerInfo(new NetPlayerProfileSyncData
                {
                    name = _clientDataStorage.PlayerProfile.NickName,
                    avatar_model = _clientDataStorage.CurrentAvatar?.versions?[0].prefabUrl ?? string.Empty,
                    online = true
                });
            }
            RenderNamePlayer();
        }

        public void RenderNamePlayer()
        {
            // Reads only Name, so a profile-only change redraws the same text.
            _textName.SetText(Name.ToString());
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RpcSetupPlayerInfo(NetPlayerProfileSyncData newPlayerProfileSyncData)
        {
            // Runs on the state authority only; the writes then replicate and fire
            // RenderNamePlayer on each peer.
            PlayerProfileSyncData = newPlayerProfileSyncData;
            Name = newPlayerProfileSyncData.name.ToString();
        }


        public NetPlayerProfileSyncData GetPlayerInfo()
        {
            return PlayerProfileSyncData;
        }
    }
}
