using Elrenex.Shared.Network.Player.Input;
using Elrenex_APP.Shared.Network.Player;
using UnityEngine;

namespace Elrenex.Shared.Network.Player;

public sealed partial class DesktopPlayerInput
{
    /// <summary>Input gathered since the last network input was sent.</summary>
    private XRInput _accumulatedInput;

    /// <summary>The input of this tick and of the one before.</summary>
    private XRInput _currentInput;
    private XRInput _previousInput;

    private PlayerPoseSnapshot _currentPose;

    /// <summary>Where the Q teleport aim currently points.</summary>
    private Vector3 _teleportTarget;
}
