/*
 * Draws a live preview of the offscreen accumulation render texture and a one-line status readout.
 * All values come from the static BeamAccumulationDebugRuntime state on each GUI pass. Nothing is
 * drawn unless the render mode is PreviewOverlay and a preview texture exists.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Unity Play 中实时显示离屏 RT 内容（320×180）。座位不足直视时用本预览确认离屏管线是否成立。
    /// </summary>
    public sealed class BeamAccumulationDebugOverlay : MonoBehaviour
    {
        private const float Width = 320f;
        private const float Height = 180f;

        private static bool s_LabelStyleReady;
        private static GUIStyle s_LabelStyle;

        private void OnGUI()
        {
            if (BeamAccumulationDebugRuntime.renderMode != BeamExperimentalRenderMode.PreviewOverlay)
            {
                return;
            }

            RenderTexture rt = BeamAccumulationDebugRuntime.previewTexture;
            if (rt == null)
            {
                return;
            }

            // The style copies GUI.skin.label, which can only be used inside OnGUI, so it is built
            // lazily on the first qualifying call. The static fields then share it across every
            // instance.
            if (!s_LabelStyleReady)
            {
                s_LabelStyleReady = true;
                s_LabelStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 18,
                    normal = { textColor = Color.white }
                };
            }

            // ScaleToFit keeps the texture's aspect ratio within the 320×180 box, which sits just
            // below the label row at y 292.
            GUI.DrawTexture(new Rect(20f, 320f, Width, Height), rt, ScaleMode.ScaleToFit, false);

            GUI.Label(
                new Rect(20f, 292f, 560f, 24f),
                string.Format(
                    "[VLBE/Phase2] AccumDebug beams={0} uploaded={1} rt={2}x{3} composite={4}",
                    BeamAccumulationDebugRuntime.beamCount,
                    BeamAccumulationDebugRuntime.visibleUploadedBeamCount,
                    BeamAccumulationDebugRuntime.previewWidth,
                    BeamAccumulationDebugRuntime.previewHeight,
                    BeamAccumulationDebugRuntime.GetEffectiveCompositePathLabel()),
                s_LabelStyle);
        }
    }
}
