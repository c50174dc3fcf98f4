/*
 * Snow effect: named "Snow" by the state authority, with non-authority clients following the
 * camera while it is on.
 */
using Fusion;

namespace Elrenex.Features.Server.Sync.Environment
{
    public class SnowEffectController : EnvironmentEffectControllerBase
    {
        public override void OnEnvironmentEffectStatusChanged()
        {
            SetupFollowCamera();
        }

        public override void Spawned()
        {
            base.Spawned();
            if (HasStateAuthority)
            {
                EnvironmentEffectName = "Snow";
            }

            // Starts snow at once on a client whose copy spawns with the effect already on, rather
            // than waiting for a status change.
            if (IsOn && !HasStateAuthority)
            {
                SetupFollowCamera();
            }
        }
    }
}
