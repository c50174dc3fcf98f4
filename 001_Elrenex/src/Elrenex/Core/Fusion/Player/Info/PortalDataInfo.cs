/*
 * Holds a networked portal id, and when the id changes on a peer without state authority, looks it
 * up in the in-game manager's portal dictionary.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Shared.Manager;
using VContainer;

namespace Elrenex.Core.Fusion.Player.Info
{
    [Injectable(Scope.IN_GAME)]
    public class PortalDataInfo : NetworkBehaviour
    {
        [Networked, Capacity(32), OnChangedRender(nameof(OnChangedIdPortal))]
        public NetworkString<_32> idPortal { get; set; }

        [Inject] public InGameDataManager _inGameDataManager;

        public void OnChangedIdPortal()
        {
            // Skips empty ids and the peer holding state authority.
            if (string.IsNullOrEmpty(idPortal.ToString()) || HasStateAuthority)
            {
                return;
            }

            _inGameDataManager.dicPortalData.TryGetValue(idPortal.ToString(),
                out PortalSyncObjectNetwork portalSyncObject);
        }
    }
}
