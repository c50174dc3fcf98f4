/*
 * Network struct pairing a stream id with a status flag for its stream object.
 */
namespace Elrenex.Features.Client.DJ
{
    using Fusion;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, Size = 136)]
    public unsafe struct StreamObjectStatusCommand : INetworkStruct
    {   
        [FieldOffset(0)] public NetworkString<_32> streamId;
        /// <summary>
        /// Follows the 132-byte id; size 136 reserves four bytes.
        /// </summary>
        [FieldOffset(132)] public bool streamObjectStatus;
      
       
    }

  
}
