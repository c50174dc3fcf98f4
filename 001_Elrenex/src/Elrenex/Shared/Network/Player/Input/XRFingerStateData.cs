/*
 * Network struct carrying one 19-entry byte array, HandStateData, sized by BONE_DATA_SIZE inside a
 * 76-byte explicit layout.
 */
using System.Runtime.InteropServices;
using Fusion;

namespace Elrenex.Shared.Network.Player.Input
{
    [NetworkStructWeaved(19)]
    [StructLayout(LayoutKind.Explicit, Size = 4 * 19)]
    [System.Serializable]
    public struct XRFingerStateData : INetworkStruct
    {
        private const int BONE_DATA_SIZE = 19;

        [Networked, Capacity(BONE_DATA_SIZE)] public NetworkArray<byte> HandStateData => default;
    }
}
