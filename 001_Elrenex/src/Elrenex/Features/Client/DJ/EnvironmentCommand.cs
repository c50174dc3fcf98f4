/*
 * Network struct carrying an environment change as three 32-character strings: id, skybox and
 * effect.
 */
namespace Elrenex.Features.Client.DJ
{
    using Fusion;
    using System.Runtime.InteropServices;
    using UnityEngine;

    [StructLayout(LayoutKind.Explicit, Size = 396)]
    public unsafe struct EnvironmentCommand : INetworkStruct
    {
        [FieldOffset(0)] public NetworkString<_32> environmentId;
        [FieldOffset(132)] public NetworkString<_32> environmentSkybox;
        /// <summary>
        /// Third 132-byte string ends at 396, the declared size.
        /// </summary>
        [FieldOffset(264)] public NetworkString<_32> environmentEffect;
      
    }
}
