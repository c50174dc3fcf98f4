// Stand-in for Fusion XR Shared's Locomotion.Fader: fades a target renderer's colour alpha in and out over the blink durations.
using System.Collections;
using UnityEngine;

namespace Fusion.XR.Shared.Locomotion
{
    public class Fader : MonoBehaviour
    {
        public Renderer target;
        public string colorNameMaterialProperty = "_Color";
        public float blinkDurationIn = 0.1f;
        public float blinkDurationSpentIn = 0.1f;
        public float blinkDurationOut = 0.1f;

        /// <summary>Fades to black (alpha 1).</summary>
        public IEnumerator FadeIn() => Fade(0f, 1f, blinkDurationIn);

        /// <summary>Fades back to clear (alpha 0).</summary>
        public IEnumerator FadeOut() => Fade(1f, 0f, blinkDurationOut);

        public IEnumerator WaitBlinkDuration()
        {
            yield return new WaitForSeconds(blinkDurationSpentIn);
        }

        private IEnumerator Fade(float from, float to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
                elapsed += Time.deltaTime;
                yield return null;
            }
            SetAlpha(to);
        }

        private void SetAlpha(float alpha)
        {
            if (target == null || target.material == null || !target.material.HasProperty(colorNameMaterialProperty)) return;
            var color = target.material.GetColor(colorNameMaterialProperty);
            color.a = alpha;
            target.material.SetColor(colorNameMaterialProperty, color);
        }
    }
}
