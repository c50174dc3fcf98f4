using Elrenex.Shared.Network.Player;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J90 networked player: a world event's locomotion state reaches the VR input the player sends.</summary>
    public class NetworkPlayerTests
    {
        [Fact]
        public void J90_locomotion_state_set_through_IPlayerInput_is_in_the_accumulated_input()
        {
            EngineLoop.Reset();
            IPlayerInput input = new GameObject("Player").AddComponent<VRPlayerInput>();

            input.SetLocomotionState(isFly: true, isSwim: false);
            Assert.True(input.AccumulatedInput.IsFlying);
            Assert.False(input.AccumulatedInput.IsSwimming);

            input.SetLocomotionState(isFly: false, isSwim: true);
            Assert.False(input.AccumulatedInput.IsFlying);
            Assert.True(input.AccumulatedInput.IsSwimming);
        }
    }
}
