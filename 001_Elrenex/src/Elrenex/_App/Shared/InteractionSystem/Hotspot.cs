/*
 * Marks one grabbable point on an interactable and passes grab events on to every IInteractable it
 * knows. Awake caches several things: the parent InteractableBase, a highlight component, the
 * sibling IInteractable components plus that parent, and this object's colliders; it then picks a
 * closest-point function. StartInteraction stores the networked InteractingTool and notifies each
 * interactable. StopInteraction undoes this only for the tool that holds the hotspot. Highlight
 * calls go to the HighlightBase when TriggerHighlight is set, and a teleport of the grabbing hand
 * either drops the hotspot or is passed on to the interactables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Fusion;
using Elrenex.Core.Foundation;
using Elrenex.Core.Log;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Interactable object in world.
    /// </summary>
    public class Hotspot : NetworkBehaviour
    {
        public InteractableBase Interactable { get; private set; }

        /// <summary>
        /// True while a tool is stored; StartInteraction sets it and StopInteraction clears it.
        /// </summary>
        public bool IsInteracting => InteractingTool != null;

        /// <summary>
        /// HotspotCollector keeps only the hotspots in range whose priority equals the highest
        /// found, so a hotspot with 1 hides overlapping hotspots with 0.
        /// </summary>
        public int HighlightPriority = 0;

        public bool DropWhenReleasing = true;
        [SerializeField]
        bool TriggerHighlight = true;

        public UnityAction OnTeleportCallback;

        [Networked]
        public HandTool InteractingTool { get; set; }

        public delegate Vector3 ClosestPointDelegate(Vector3 point);
        /// <summary>
        /// Assigned in Awake to the single- or multi-collider variant, so it stays null until Awake
        /// has run.
        /// </summary>
        public ClosestPointDelegate GetClosestPoint;

        public AnimationClip HandHighlightClip;

        private List<Collider> _triggerCollider;
        private List<IInteractable> _interactables;
        [SerializeField, Tooltip("If not set first in parent will be used.")]
        private HighlightBase Highlightable;

        /// <summary>
        /// Used when Awake found two or more colliders; it compares squared distances, which give
        /// the same ordering without square roots.
        /// </summary>
        private Vector3 DoGetClosestPointList(Vector3 point)
        {
            float closestSqrDistance = float.PositiveInfinity;
            Vector3 closestPoint = new();
            foreach (var trigger in _triggerCollider)
            {
                var candidate = trigger.ClosestPoint(point);

                var sqrDistance = (candidate - point).sqrMagnitude;
                if (sqrDistance < closestSqrDistance)
                {
                    closestPoint = candidate;
                    closestSqrDistance = sqrDistance;
                }
            }

            return closestPoint;
        }

        private Vector3 DoGetClosestPointSingle(Vector3 point)
        {
            return _triggerCollider[0].ClosestPoint(point);
        }

        protected virtual void Awake()
        {
            Interactable = GetComponentInParent<InteractableBase>();

            if (!Highlightable)
            {
                Highlightable = GetComponentInParent<HighlightBase>();
            }

            _interactables = new(GetComponents<IInteractable>());
            // Drops itself when a subclass also implements IInteractable, so the loop in
            // StartInteraction does not call back into this hotspot.
            if (this is IInteractable)
            {
                _interactables.Remove(this as IInteractable);
            }
            if (Interactable != null)
            {
                // The parent interactable is notified after the sibling components and receives
                // this hotspot, which InteractableBase uses to pick the tool slot.
                _interactables.Add(Interactable);
            }

            _triggerCollider = new(GetComponents<Collider>());

            // Zero or one collider selects the direct lookup on the first entry; more colliders
            // select the search over the whole list.
            if (_triggerCollider.Count <= 1)
            {
                GetClosestPoint = DoGetClosestPointSingle;
            }
            else
            {
                GetClosestPoint = DoGetClosestPointList;
            }
        }

        public virtual bool IsHighlightable()
        {
            return true;
        }

        public void AddInteractable(IInteractable other)
        {
            _interactables.Add(other);
        }

        public void RemoveInteractable(IInteractable other)
        {
            if (_interactables.Contains(other))
            {
                _interactables.Remove(other);
            }
        }

        public virtual void StartHighlight()
        {
            if (TriggerHighlight)
                Highlightable.StartHighlight();
        }

        public virtual void StopHighlight()
        {
            if (TriggerHighlight)
                Highlightable.StopHighlight();
        }

        public virtual void StartInteraction(HandTool tool)
        {
            InteractingTool = tool;
            foreach (var interactable in _interactables)
            {
                interactable.StartInteraction(tool, this);
            }

            tool.NetworkHand.TriggerHaptics(0.5f, 40.0f, 0.05f);
        }

        public virtual void StopInteraction(HandTool droppingTool)
        {
            // A release from a different tool is ignored, and the field is cleared only after
            // notifying, so interactables still receive the releasing tool.
            if (InteractingTool == droppingTool)
            {
                foreach (var interactable in _interactables)
                {
                    interactable.StopInteraction(InteractingTool, this);
                }
                InteractingTool = null;
            }
        }

        public virtual void OnGrabbingHandTeleported(Vector3 delta)
        {
            // When multiple the interactable would deform if a single hotspot would teleport.
            if (Interactable.InteractingToolsCount > 1)
            {
                LogHelper.Log("Drop hotspot");

                // Drop Hotspot
                InteractingTool.DropHotspot();
            }
            else
            {
                // With a single holder the delta goes to every interactable so the object can
                // follow the hand.
                foreach (var interactable in _interactables)
                {
                    LogHelper.Log("OnGrabbingHandTeleported " + interactable);
                    interactable.OnGrabbingHandTeleported(delta);
                }
            }
        }
    }
}
