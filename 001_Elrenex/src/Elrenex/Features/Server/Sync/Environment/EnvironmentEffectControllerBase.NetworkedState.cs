using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Environment
{
    public abstract partial class EnvironmentEffectControllerBase
    {
        /// <summary>Whether the effect shows; every peer applies a change through OnEnvironmentEffectStatusChanged.</summary>
        [Networked, OnChangedRender(nameof(OnEnvironmentEffectStatusChanged))] public NetworkBool IsOn { get; set; }

        /// <summary>The effect's name ("Cloud", "Rain", ...), which DJ environment messages name.</summary>
        [Networked] public NetworkString<_32> EnvironmentEffectName { get; set; }

        /// <summary>Where the effect stood before it started following the camera.</summary>
        private Vector3 _priviousPosotion;
    }
}
