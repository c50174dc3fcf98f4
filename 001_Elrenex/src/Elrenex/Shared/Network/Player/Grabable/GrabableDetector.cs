/*
 * Highlights a grabbable object while a collider on the "Grabble" layer stays inside this object's
 * trigger, and removes the highlight when it leaves. OnTriggerStay runs every physics step, so the
 * highlight is switched on again each step.
 */
using Elrenex.Features.Server.Sync;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Grabable
{
    public class GrabableDetector : MonoBehaviour
    {
        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.layer != LayerMask.NameToLayer("Grabble"))
            {
                return;
            }
            // The controller is looked up on the collider's parent, so a Grabble-layer collider
            // with no parent throws a NullReferenceException here.
            if (other.transform.parent.TryGetComponent(out ParentSyncGrabbableObjectController parentController))
            {
                parentController.ActiveHighLightGameObject(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer != LayerMask.NameToLayer("Grabble"))
            {
                return;
            }

            if (other.transform.parent.TryGetComponent(out ParentSyncGrabbableObjectController parentController))
            {
                parentController.ActiveHighLightGameObject(false);
            }
        }
    }
}
