/*
 * Rigidbody grabbable whose target rotation, while a second grabbable part is also held, turns its
 * forward axis from that part's grab position toward the main hand's grab position. Otherwise it
 * rotates as the base class does.
 */
using Fusion;
using UnityEngine;
using Fusion.Addons.Physics;

namespace Elrenex._App.Shared.InteractionSystem
{
    public class GrabbableRigidbodyDualWield : GrabbableRigidbody
    {
        [SerializeField]
        GrabbableBase SecondaryGrabbable;
        
        public override Quaternion GetTargetRotation(bool render = false)
        {
            if (SecondaryGrabbable != null && SecondaryGrabbable.Hotspot.IsInteracting)
            {           
                var (com1, com2) = SecondaryGrabbable.GetGrabAndTargetPositions(false);
                var (headPosition, headRotation) = CurrentHandTool.GetGrabTuple(render);

                Debug.DrawLine(headPosition, com1, Color.green,0.1f);
                return Quaternion.LookRotation(headPosition - com1);
            }

            return base.GetTargetRotation(false);
        }
    }
}
