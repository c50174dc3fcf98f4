/*
 * Network struct naming a group by type and id with a status flag.
 */
namespace Elrenex.Features.Client.DJ
{
    using Fusion;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, Size = 268)]
    public unsafe struct GroupCommand : INetworkStruct
    {
        [FieldOffset(0)] public NetworkString<_32> groupType;
        [FieldOffset(132)] public NetworkString<_32> groupId;
        /// <summary>
        /// Follows two 132-byte strings; size 268 leaves four bytes.
        /// </summary>
        [FieldOffset(264)] public NetworkBool groupStatus;
    }
}
