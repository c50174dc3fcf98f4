/*
 * When spawned on the network, starts the shared layout loader, passing whether this peer holds
 * state authority and the session name.
 */
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Core.Foundation;
using Elrenex.Shared.Utils;

namespace Elrenex.Features.Server.Sync
{
    public class LayoutLoaderSync : NetworkBehaviour
    {
        private LayoutModelLoader _layoutModelLoader => SingletonMonoBehaviour<LayoutModelLoader>.Instance;
        
        public override void Spawned()
        {
            _layoutModelLoader.LoadLayoutUrlSync(HasStateAuthority, Runner.SessionInfo.Name);
        }
     
        
    }
}
