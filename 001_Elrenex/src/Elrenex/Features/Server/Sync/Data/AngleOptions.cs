using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The range one axis of a "Rotate" component turns through.</summary>
    public struct AngleOptions : INetworkStruct
    {
        public float minAngle;
        public float maxAngle;
    }
}
