/*
 * Turns this object toward a target once every updateInterval seconds, and falls back to the scene
 * object named "XR Origin" when no target is assigned.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class LookAtTarget : MonoBehaviour
    {
        public GameObject Target;
        public float updateInterval = 1f;

        private void Start()
        {
            // Without an assigned or found target the coroutine never starts.
            if (Target == null)
            {
                Target = GameObject.Find("XR Origin");

                if (Target == null)
                {
                    Core.Log.LogHelper.LogError("Target not found! Please assign a valid target.");
                    return;
                }
            }

            StartCoroutine(LookAtTargetPeriodically());

        }

        IEnumerator LookAtTargetPeriodically()
        {
            // The loop ends once Target becomes null or is destroyed, which stops further updates.
            while (Target != null)
            {
                // Look at the target
                LookAtTargetObject();

                // Wait for the specified interval
                yield return new WaitForSeconds(updateInterval);
            }
        }

        /// <summary>
        /// Rotates with world up and then adds a 180° yaw, so the object's local -Z axis faces the
        /// target instead of its forward axis.
        /// </summary>
        private void LookAtTargetObject()
        {
            if (Target == null)
            {
                return;
            }
            // Calculate the direction to the target
            Quaternion lookRotation = Quaternion.LookRotation(Target.transform.position - transform.position, Vector3.up);

            // Apply the rotation to the GameObject
            transform.rotation = lookRotation * Quaternion.Euler(0f, 180f, 0f);

        }

    }
}
