/*
 * Outlines this object's CullingTarget with a red wire box in the Scene view whenever that
 * component is disabled. The box is built from the Bounds value the target reports.
 */
using UnityEngine;
using NGS.AdvancedCullingSystem.Static;

namespace NGS.AdvancedCullingSystem.Tutorial
{

    public class DisabledTargetGizmo : MonoBehaviour
    {

        CullingTarget _target;
        private void Awake()
        {
            _target = GetComponent<CullingTarget>();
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
            // Enabled targets are skipped, so only disabled ones get the box.
            if (_target.enabled)
            {
                return;
            }
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(_target.Bounds.center, _target.Bounds.size);
        }

    }

}
