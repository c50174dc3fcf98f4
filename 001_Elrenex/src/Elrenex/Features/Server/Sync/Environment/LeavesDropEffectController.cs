/*
 * Leaves-drop effect: the state authority names it "LeavesDrop", and other clients show or hide
 * its particles and camera following on each status change.
 */
using Fusion;

namespace Elrenex.Features.Server.Sync.Environment
{
    public class LeavesDropEffectController : EnvironmentEffectControllerBase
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
                EnvironmentEffectName = "LeavesDrop";
            }

            // Covers a client whose copy spawns with the effect already on, starting the particles
            // without waiting for a status change.
            if (IsOn && !HasStateAuthority)
            {
                SetupFollowCamera();
            }
        }
    }
}
