using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Runtime helpers for baking AnimationCurve / Gradient into small 2D textures (RGBA32)
    /// so the GPU particle shader can sample them without parsing every frame.
    /// </summary>
    public static class GPUParticleCurveBaker
    {
        /// <summary>Default resolution: 256x1 single-row texture is the safest balance.</summary>
        public const int DefaultResolution = 256;

        /// <summary>Bake an AnimationCurve into a 1D texture (R channel only).</summary>
        public static Texture2D BakeCurve(AnimationCurve curve, int resolution = DefaultResolution)
        {
            if (curve == null) return null;
            // Resolution is forced into 16..2048, so the resolution == 1 branch below never runs;
            // a caller passing 1 still gets 16 texels.
            resolution = Mathf.Clamp(resolution, 16, 2048);

            // The shader reads .r only.
            var tex = new Texture2D(resolution, 1, TextureFormat.RGBA32, mipChain: false, linear: true);
            // Clamp keeps t = 0 and t = 1 from blending with the opposite end, which Repeat would
            // do under bilinear filtering.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "BakedCurve";

            var pixels = new Color[resolution];
            for (int i = 0; i < resolution; i++)
            {
                // Samples span both endpoints: with 256 texels, texel 255 evaluates the curve at
                // exactly t = 1.
                float t = resolution == 1 ? 0f : (float)i / (resolution - 1);
                // RGBA32 stores 8 bits per channel, so values outside 0..1 are clipped here; a
                // size curve peaking at 2 bakes as 1.
                float v = Mathf.Clamp01(curve.Evaluate(t));
                pixels[i] = new Color(v, 0, 0, 1);
            }
            tex.SetPixels(pixels);
            // The texture stays CPU-readable, so its pixel copy is kept in memory alongside the
            // GPU copy.
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }

        /// <summary>Bake a Gradient into a 1D RGBA texture.</summary>
        public static Texture2D BakeGradient(Gradient gradient, int resolution = DefaultResolution)
        {
            if (gradient == null) return null;
            resolution = Mathf.Clamp(resolution, 16, 2048);

            var tex = new Texture2D(resolution, 1, TextureFormat.RGBA32, mipChain: false, linear: true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "BakedGradient";

            var pixels = new Color[resolution];
            for (int i = 0; i < resolution; i++)
            {
                float t = resolution == 1 ? 0f : (float)i / (resolution - 1);
                // Gradient colours are written unclamped, but RGBA32 storage still limits each
                // channel to 0..1.
                pixels[i] = gradient.Evaluate(t);
            }
            tex.SetPixels(pixels);
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }
    }
}
