/*
 * Fixed 1044-byte room-settings payload for Fusion networking, with explicit offsets: each
 * 64-character string takes 260 bytes and the 128-character path 516, then the int and the bool.
 */
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync
{
    [System.Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 1044)]
    public struct RoomSettingsData : INetworkStruct
    {
        [field: FieldOffset(0)] public NetworkString<_64> RoomID { get; set; }
        [field: FieldOffset(260)] public NetworkString<_64> RoomName { get; set; }
        [field: FieldOffset(520)] public NetworkString<_128> PathFileProject { get; set; }
        [field: FieldOffset(1036)] public int ResourcesCount { get; set; }
        [field: FieldOffset(1040)] public NetworkBool IsHaveTerrain { get; set; }
    }
}
