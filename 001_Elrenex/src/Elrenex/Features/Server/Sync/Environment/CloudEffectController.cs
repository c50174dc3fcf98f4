/*
 * Cloud effect: it registers through the base class, gets the name "Cloud" from the state
 * authority, and does nothing when its status changes.
 */
using Fusion;

namespace Elrenex.Features.Server.Sync.Environment
{
    public class CloudEffectController : EnvironmentEffectControllerBase
    {
        public override void OnEnvironmentEffectStatusChanged()
        {
        }

        public override void Spawned()
        {
            base.Spawned();
            if (HasStateAuthority)
            {
                EnvironmentEffectName = "Cloud";
            }
        }
    }
}
