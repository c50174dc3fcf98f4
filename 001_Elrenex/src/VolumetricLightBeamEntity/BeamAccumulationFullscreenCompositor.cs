/*
 * Holds a runtime composite material and a named command buffer for the component's lifetime. It
 * keeps an endCameraRendering subscription open between Awake and OnDestroy. The material is
 * created only when the composite shader is found by name, so it can stay null.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// 默认把离屏效果交给 URP [VLBEAccumulatedBeamsFeature]。
    /// 本组件只保留 pending 材质资源的 Awake/OnDestroy 语义，并向 RenderPipelineManager 注册一个空的 endCameraRendering 回调。
    /// </summary>
    public sealed class BeamAccumulationFullscreenCompositor : MonoBehaviour
    {
        private static readonly int IdMainTex = Shader.PropertyToID("_MainTex");
        private static readonly int IdCompositeStrength = Shader.PropertyToID("_CompositeStrength");
        private static readonly int IdReplaceMode = Shader.PropertyToID("_ReplaceMode");

        private Material m_CompositeMaterial;
        private CommandBuffer m_CommandBuffer;

        private void Awake()
        {
            Shader compositeShader = Shader.Find("Elrenex/VolumetricLightBeamEntity/AccumulationComposite");
            if (compositeShader != null)
            {
                m_CompositeMaterial = new Material(compositeShader)
                {
                    name = "VLBE_AccumulationComposite_Runtime"
                };
            }

            m_CommandBuffer = new CommandBuffer
            {
                name = "VLBE Accumulation Composite"
            };

            RenderPipelineManager.endCameraRendering += OnEndCameraRendering;
        }

        private void OnDestroy()
        {
            // Unsubscribing comes before the resources are released so the pipeline stops calling
            // this handler once teardown begins. Without it, the static event would still
            // reference the destroyed component.
            RenderPipelineManager.endCameraRendering -= OnEndCameraRendering;

            if (m_CommandBuffer != null)
            {
                m_CommandBuffer.Release();
                m_CommandBuffer = null;
            }

            if (m_CompositeMaterial != null)
            {
                // A material created with new Material is not freed along with the component, so
                // it is destroyed explicitly. The null check covers the case where the shader was
                // never found.
                Destroy(m_CompositeMaterial);
                m_CompositeMaterial = null;
            }
        }

        private int m_WarnFrame = -1;

        private void OnEndCameraRendering(ScriptableRenderContext context, Camera camera)
        {
        }

        private void OnGUI()
        {
        }
    }
}
