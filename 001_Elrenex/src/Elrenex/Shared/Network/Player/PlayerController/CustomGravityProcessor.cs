/*
 * KCC gravity stage that, each time it runs, chooses between a zero custom gravity and a default
 * of (0, -40, 0), based on the player controller's flying, swimming and initialization state.
 */
using Fusion.Addons.KCC;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.PlayerController
{
    public partial class CustomGravityProcessor : KCCProcessor, ISetGravity
    {
        [SerializeField] private KCC kcc;
        [SerializeField] private NetworkPlayerController playerController;

        public void Execute(ISetGravity stage, KCC kcc, KCCData data)
        {
            // Flying, swimming or an uninitialized controller zeroes the dynamic velocity and
            // applies the custom gravity, which the constructor sets to zero.
            if (playerController.IsFly || playerController.IsSwim || !playerController.IsInitialized)
            {
                kcc.SetDynamicVelocity(Vector3.zero);
                data.Gravity = _customGravity;
            }
            else
            {
                data.Gravity = defaultGravity;
            }

            kcc.SuppressProcessors<ISetGravity>(false);
        }
        
        public CustomGravityProcessor()
        {
            defaultGravity = new Vector3(0f, -40f, 0f);
            _customGravity = Vector3.zero;
        }
    }
}
