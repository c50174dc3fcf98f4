using Fusion;
using UnityEngine;

public partial struct PoseHand
{
    public PoseHand(Vector3 position, Quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}

public partial struct GrabInfo : INetworkStruct
{
    /// <summary>
    /// True only when neither id is set. One id alone still counts as a grab.
    /// </summary>
    public readonly bool IsDefault => GrabberId == NetworkBehaviourId.None && GrabbleId == NetworkBehaviourId.None;
}
