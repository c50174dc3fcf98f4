/*
 * Network struct recording a user's id, display name and connect time in ticks.
 */
namespace Elrenex.Features.Server.Sync
{
    using System.Runtime.InteropServices;
    using global::Fusion;

    [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size = 272)]
    public unsafe struct UserInWorldInfo : global::Fusion.INetworkStruct
    {
        [FieldOffset(0)]
        public NetworkString<_32> UserId;

        [FieldOffset(132)]
        public NetworkString<_32> DisplayName;

        /// <summary>
        /// An eight-byte long after two 132-byte strings fills the declared 272 bytes.
        /// </summary>
        [FieldOffset(264)]
        public long ConnectedTicks;
    }
}
