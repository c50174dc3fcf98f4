using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using TMPro;
using UnityEngine;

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

        public override void Spawned()
        {
            RenderNamePlayer();
        }

        public void RenderNamePlayer()
        {
            _textName.SetText(Name.ToString());
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RpcSetupPlayerInfo(NetPlayerProfileSyncData newPlayerProfileSyncData)
        {
            PlayerProfileSyncData = newPlayerProfileSyncData;
            Name = newPlayerProfileSyncData.name.ToString();
        }


        public NetPlayerProfileSyncData GetPlayerInfo()
        {
            return PlayerProfileSyncData;
        }
    }
}
