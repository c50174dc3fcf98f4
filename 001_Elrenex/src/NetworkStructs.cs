/*
 * Two small value types: a hand position and rotation pair, and a grabber and grabbable id pair
 * that Fusion can network as an INetworkStruct.
 */
using Fusion;
using UnityEngine;

public partial struct PoseHand
{
    public Vector3 Position;
    public Quaternion Rotation;

    public PoseHand(Vector3 position, Quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}

public partial struct GrabInfo : INetworkStruct
{
    public NetworkBehaviourId GrabberId;
    public NetworkBehaviourId GrabbleId;

    /// <summary>
    /// True only when both ids are None. One set id is enough to make it false.
    /// </summary>
    public readonly bool IsDefault => GrabberId == NetworkBehaviourId.None && GrabbleId == NetworkBehaviourId.None;
}
