/*
 * Replicates a light's type, intensity, color, range, falloff and spot angle. Each property has
 * its own render-time change handler, so a change to one setting runs only that handler.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class LightComponentNetworkSync
    {
        /// <summary>
        /// NetworkString&lt;_16&gt; caps the light type text at 16 characters.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnLightTypeChanged))] public NetworkString<_16> LightType { get; set; }
        [Networked, OnChangedRender(nameof(OnIntensityChanged))] public float Intensity { get; set; }
        [Networked, OnChangedRender(nameof(OnColorChanged))] public Color Color { get; set; }
        [Networked, OnChangedRender(nameof(OnRangeChanged))] public float Range { get; set; }
        [Networked, OnChangedRender(nameof(OnFalloffChanged))] public float Falloff { get; set; }
        [Networked, OnChangedRender(nameof(OnSpotAngleChanged))] public float SpotAngle { get; set; }
    }
}
