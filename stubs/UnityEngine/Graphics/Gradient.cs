// Stand-in for UnityEngine.Gradient: colour and alpha keys evaluated by linear blending.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// The key arrays are shared, not copied, so editing one changes the gradient, unlike
        /// Unity, whose getters and SetKeys copy.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            float a = 1f;
            if (colorKeys.Length > 0)
            {
                c = colorKeys[0].color;
                for (int i = 0; i < colorKeys.Length; i++)
                {
                    if (time <= colorKeys[i].time)
                    {
                        if (i == 0) { c = colorKeys[0].color; break; }
                        var p = colorKeys[i - 1]; var n = colorKeys[i];
                        c = mode == GradientMode.Fixed ? n.color : Color.Lerp(p.color, n.color, Mathf.InverseLerp(p.time, n.time, time));
                        break;
                    }
                    c = colorKeys[i].color;
                }
            }
            if (alphaKeys.Length > 0)
            {
                a = alphaKeys[0].alpha;
                for (int i = 0; i < alphaKeys.Length; i++)
                {
                    if (time <= alphaKeys[i].time)
                    {
                        if (i == 0) { a = alphaKeys[0].alpha; break; }
                        var p = alphaKeys[i - 1]; var n = alphaKeys[i];
                        a = Mathf.Lerp(p.alpha, n.alpha, Mathf.InverseLerp(p.time, n.time, time));
                        break;
                    }
                    a = alphaKeys[i].alpha;
                }
            }
            c.a = a;
            return c;
        }
    }
}
