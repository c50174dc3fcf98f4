/*
 * Declares the colour-filter values that Fusion replicates for this component. Each property has
 * its own OnChangedRender handler, so a change to one value calls only that handler on render.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class CameraFilterComponentNetworkSync
    {
        [Networked, OnChangedRender(nameof(OnThresholdChanged))] public float Threshold { get; set; }
        [Networked, OnChangedRender(nameof(OnIntensityChanged))] public float Intensity { get; set; }
        [Networked, OnChangedRender(nameof(OnPostExposureChanged))] public float PostExposure { get; set; }
        [Networked, OnChangedRender(nameof(OnContrastChanged))] public float Contrast { get; set; }
        /// <summary>
        /// Replicated as a full Unity Color, alpha included.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnFilterColorChanged))] public Color FilterColor { get; set; }
        [Networked, OnChangedRender(nameof(OnHueShiftChanged))] public float HueShift { get; set; }
        [Networked, OnChangedRender(nameof(OnSaturationChanged))] public float Saturation { get; set; }
    }
}
