// Stand-in for DOTween's ease functions: maps a 0..1 time to the eased 0..1 progress.
using System;

namespace DG.Tweening
{
    internal static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: case Ease.Flash: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -(float)(Math.Cos(Math.PI * t) - 1) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset: case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2 * t + 2, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (float)Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2 * t + 2, 3) / 2f;
                case Ease.InBack: return (s + 1f) * t * t * t - s * t * t;
                case Ease.OutBack: return 1f + (s + 1f) * (float)Math.Pow(t - 1, 3) + s * (float)Math.Pow(t - 1, 2);
                // Eases not listed above, such as Expo, Elastic or Bounce, play linearly in this
                // stub, unlike DOTween, which shapes each one.
                default: return t;
            }
        }
    }
}
