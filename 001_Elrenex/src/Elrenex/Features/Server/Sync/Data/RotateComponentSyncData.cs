/*
 * Network struct for rotation settings: an on flag, a speed, loop and random flags, and one
 * AngleOptions for each axis.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Settings of a "Rotate" layout component.</summary>
    public struct RotateComponentSyncData : INetworkStruct
    {
        public bool isOn;
        public float speed;
        public bool isLoop;
        public bool isRandom;
        public AngleOptions xOptions;
        public AngleOptions yOptions;
        public AngleOptions zOptions;
    }
}
