/*
 * Fixed-layout Fusion network structs describing a stream, and a video with a thumbnail, by id,
 * URL and name. Strings are packed with no gaps, so resizing one means shifting every later offset
 * and the declared Size.
 */
using Fusion;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using UnityEngine;


namespace Elrenex.Core.Fusion.Sync.Data
{
    [StructLayout(LayoutKind.Explicit, Size = 908)][System.SerializableAttribute]
    public unsafe struct StreamData : INetworkStruct
    {
        [FieldOffset(0)]
        public NetworkString<_32> streamId;

        [FieldOffset(132)]
        public NetworkString<_128> streamUrl;

        /// <summary>
        /// A 128-character string spans 516 bytes, from 132 to 648.
        /// </summary>
        [FieldOffset(648)]
        public NetworkString<_64> streamName;
    }

    [StructLayout(LayoutKind.Explicit, Size = 1296)][System.SerializableAttribute]
    public unsafe struct VideoData : INetworkStruct
    {
        [FieldOffset(0)]
        public NetworkString<_32> videoId;

        [FieldOffset(132)]
        public NetworkString<_128> videoUrl;

        [FieldOffset(648)]
        public NetworkString<_32> videoName ;

        /// <summary>
        /// Ends at 780 plus 516, which is 1296, the declared size.
        /// </summary>
        [FieldOffset(780)]
        public NetworkString<_128> thumb;

        
    }

}
