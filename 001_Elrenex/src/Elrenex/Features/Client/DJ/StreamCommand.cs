/*
 * Network struct of three 32-character strings: source type, resource id and stream id.
 */
using Fusion;
using System.Runtime.InteropServices;

namespace Elrenex.Features.Client.DJ
{

    [StructLayout(LayoutKind.Explicit, Size = 396)]
    public struct StreamCommand : INetworkStruct
    {

        [FieldOffset(0)] public NetworkString<_32> typeSource;
        [FieldOffset(132)] public NetworkString<_32> resourceId;
        /// <summary>
        /// Third 132-byte string ends at 396, the declared size.
        /// </summary>
        [FieldOffset(264)] public NetworkString<_32> streamId;
       
        
    }
}
