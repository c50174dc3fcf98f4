using Fusion;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Elrenex.Features.Server.Sync
{
	/// <summary>
	/// Two 132-byte strings are followed by a 4-byte NetworkBool at 264, giving a size of 268.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Explicit, Size = 268)]
	public  struct MusicInfoDataDownload : INetworkStruct
	{
		[FieldOffset(0)] public NetworkString<_32> id;
		[FieldOffset(132)] public NetworkString<_32> resourceName;
		[FieldOffset(264)] public NetworkBool isIndividual;
	}

	/// <summary>
	/// Unrelated to the network struct of the same name in Elrenex.Core.Fusion.Player.Info.
	/// </summary>
	[Serializable]
    public struct MusicInfor
    {
		public string resourceKey; 
		public AudioClip audioClip; 
		public bool isIndividual;
		public bool isLoop;
    }
}
