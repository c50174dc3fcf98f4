// Stand-in for OpenXR's OpenXRSettings: the project's feature set (empty unless a test adds a feature).
using System.Collections.Generic;
using UnityEngine.XR.OpenXR.Features;

namespace UnityEngine.XR.OpenXR
{
    public class OpenXRSettings
    {
        public static OpenXRSettings Instance { get; } = new OpenXRSettings();

        public List<OpenXRFeature> Features { get; } = new List<OpenXRFeature>();

        public T GetFeature<T>() where T : OpenXRFeature => Features.Find(f => f is T) as T;
    }
}
