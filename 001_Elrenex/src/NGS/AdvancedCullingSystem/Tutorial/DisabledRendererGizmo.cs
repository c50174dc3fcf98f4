/*
 * Draws a red wire box in the Scene view around this object's Renderer while that renderer is
 * switched off. This makes renderers hidden by culling visible during play.
 */
using UnityEngine;

namespace NGS.AdvancedCullingSystem.Tutorial
{

    public class DisabledRendererGizmo : MonoBehaviour
    {

        Renderer _target;

        private void Awake()
        {
            _target = GetComponent<Renderer>();
            // Awake runs only in play mode, so the field stays null while editing and OnDrawGizmos
            // draws nothing then.
            if (_target == null)
            {
                enabled = false;
            }
        }

        private void OnDrawGizmos()
        {
            if (_target == null)
            {
                return;
            }
            if (_target.enabled)
            {
                return;
            }
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(_target.bounds.center, _target.bounds.size);
        }

    }

}
