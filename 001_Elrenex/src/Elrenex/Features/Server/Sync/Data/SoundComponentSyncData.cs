/*
 * Network struct holding the on, play and public flags, a volume, and a NetworkArray of
 * SoundObjectData resources.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Sound" layout component.</summary>
    public struct SoundComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public bool isPlay;
        public bool isPublic;
        public float volume;
        public NetworkArray<SoundObjectData> resources;
    }
}
