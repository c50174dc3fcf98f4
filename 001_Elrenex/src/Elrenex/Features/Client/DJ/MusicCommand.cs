/*
 * Network struct carrying a music id, a volume and a status string.
 */
namespace Elrenex.Features.Client.DJ
{
    using Fusion;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, Size = 268)]
    public unsafe struct MusicCommand : INetworkStruct
    {

        [FieldOffset(0)] public NetworkString<_32> musicId;
        /// <summary>
        /// Volume takes four bytes, so status starts at 136 and ends at 268.
        /// </summary>
        [FieldOffset(132)] public float volume;
        [FieldOffset(136)] public NetworkString<_32> musicStatus;
       
    }
}
