using Elrenex.Shared.Network.Player.Input;
using Fusion;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// A network behaviour registered on a hand that receives that hand's controller input each tick.
    /// </summary>
    public interface IControllerInputReceiver
    {
        void OnInput(XRControllerCommand input, PlayerRef inputAuthority);
    }
}
