/*
 * Fixed 400-byte Fusion network struct describing a music action by id, type string and resource
 * id, plus a volume, written to JSON through a Fusion data converter.
 */
using Fusion;
using Newtonsoft.Json;
using Elrenex.Shared.JsonConverters;
using System;
using System.Runtime.InteropServices;
using UnityEngine;


namespace Elrenex.Core.Fusion.Player.Info
{
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 400)]
    [JsonConverter(typeof(FusionNetworkedDataConverter<MusicInfor>))]
    public unsafe struct MusicInfor : INetworkStruct
    {
        [FieldOffset(0)] public NetworkString<_32> actionId;
        [FieldOffset(132)] public NetworkString<_32> actionType;
        [FieldOffset(264)] public NetworkString<_32> resourcesId;
        /// <summary>
        /// Volume follows three 132-byte strings and ends at byte 400, the declared size.
        /// </summary>
        [FieldOffset(396)] public float volume;
    }
}
