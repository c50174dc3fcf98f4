/*
 * A networked grabbable object that counts the tools holding it through its child hotspots and
 * relays grab and teleport events to its other IInteractable components. Awake caches the child
 * hotspots, the rigidbody and articulation references, the non-trigger colliders and the summed
 * mass of all bodies. A Hotspot calls StartInteraction or StopInteraction. These write the tool
 * into the networked slot for that hotspot's index, adjust InteractingToolsCount, switch the
 * physics collider's layer, and ask the tool to ignore or resume collisions. OnCollisionStay keeps
 * a short contact window that IsInContact reports.
 */
using Fusion;
using Fusion.Addons.Physics;
using Elrenex.Core.Log;
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Network Base for interactable.
    /// </summary>
    public class InteractableBase : NetworkBehaviour, IInteractable
    {
        #region Tools
        /// <summary>
        /// True while at least one tool holds any of the hotspots.
        /// </summary>
        public bool IsInteracting => InteractingToolsCount > 0;

        /// <summary>
        /// Referenced NetworkRigidbody3D (can be null).
        /// </summary>
        public NetworkRigidbody3D NetworkRigidbody { get; protected set; }

        /// <summary>
        /// Referenced RigidBody (can be null).
        /// </summary>
        public Rigidbody Rigidbody { get; protected set; }

        /// <summary>
        /// Referenced articulation root (can be null).
        /// </summary>
        public NetworkArticulationBodyRoot ArticulationRoot { get; protected set; }

        /// <summary>
        /// Colliders.
        /// </summary>
        public List<Collider> Colliders { get; private set; }

        /// <summary>
        /// Mass of all ArticulationBodies and Rigidbodies.
        /// </summary>
        public float TotalBodyMass { get; private set; }


        /// <summary>
        /// Networked tools.
        /// </summary>
        /// FixedCapacity 16 is currently hardcoded.
        [Networked, Capacity(16)]
        private NetworkArray<NetworkBehaviourId> _interactingTools => default;

        /// <summary>
        /// Incremented by StartInteraction and decremented by StopInteraction;
        /// Hotspot.OnGrabbingHandTeleported reads it to decide between dropping and moving.
        /// </summary>
        [Networked]
        public int InteractingToolsCount { get; set; }

        [SerializeField]
        private bool DoIgnoreCollisionOnGrabbed = true;
        #endregion

        /// <summary>
        /// Internal hotspots.
        /// </summary>
        private List<Hotspot> _hotspots;

        private List<IInteractable> _interactables;

        public Collider physicsCollider;

        public override void Spawned()
        {
            // Sim from start.
            Runner.SetIsSimulated(Object, true);
        }

        protected virtual void Awake()
        {
            // The order returned by GetComponentsInChildren fixes each hotspot's slot in the
            // 16-entry networked tool array.
            _hotspots = new(GetComponentsInChildren<Hotspot>());

            NetworkRigidbody = GetComponent<NetworkRigidbody3D>();
            Rigidbody = GetComponent<Rigidbody>();
            ArticulationRoot = GetComponentInChildren<NetworkArticulationBodyRoot>();

            _interactables = new(GetComponents<IInteractable>());
            // Removes itself so the relay loops below do not recurse into this component.
            _interactables.Remove(this);

            Colliders = new(GetComponentsInChildren<Collider>());
            // Triggers are removed so Colliders holds only solid colliders.
            Colliders.RemoveAll(item => item.isTrigger);

            TotalBodyMass = 0.0f;
            // Sums articulation and rigid bodies on this object and its children; for example, one
            // 2 kg rigidbody plus two 0.5 kg links give 3.
            foreach (var body in GetComponentsInChildren<ArticulationBody>())
            {
                TotalBodyMass += body.mass;
            }
            foreach (var body in GetComponentsInChildren<Rigidbody>())
            {
                TotalBodyMass += body.mass;
            }
        }

        public virtual void StartInteraction(HandTool tool, Hotspot hotspot)
        {
            // The hotspot's position in _hotspots picks the slot, so each hotspot records one tool
            // at a time.
            int index = _hotspots.IndexOf(hotspot);
            _interactingTools.Set(index, NetworkWrap(Object.Runner, tool));

            InteractingToolsCount++;
            foreach (var interactable in _interactables)
            {
                interactable.StartInteraction(tool, hotspot);
            }

            // Set layer to prevent collision with held object.
            physicsCollider.gameObject.layer = LayerMask.NameToLayer("Grabble");

            // While held, the grabbing tool is asked to ignore collisions with this object.
            if (DoIgnoreCollisionOnGrabbed)
            {
                tool.BeginIgnoreInteractable(this);
            }
        }

        public virtual void StopInteraction(HandTool tool, Hotspot hotspot)
        {
            int index = _hotspots.IndexOf(hotspot);
            // Clears the slot that StartInteraction filled for this hotspot.
            _interactingTools.Set(index, NetworkBehaviourId.None);

            InteractingToolsCount--;
            foreach (IInteractable interactable in _interactables)
            {
                interactable.StopInteraction(tool, hotspot);
            }

            // Set layer to default to allow collision with all objects.
            physicsCollider.gameObject.layer = LayerMask.NameToLayer("Default");

            // Collision ignoring is ended only when it was enabled and a tool was passed in.
            if (DoIgnoreCollisionOnGrabbed && tool != null)
            {
                float delay = 0.0f;
                if (NetworkRigidbody != null && Rigidbody != null)
                {
                    delay = Mathf.Min(tool.NetworkHand.XRObject.Body.velocity.sqrMagnitude * 0.01f - 0.01f, 0.1f);
                }

                delay = 0.0f;
                tool.EndIgnoreInteractable(this, delay);
            }
        }

        /// <summary>
        /// Real time until which the object counts as touching something.
        /// </summary>
        float _LastContactTime;
        private void OnCollisionStay(Collision collision)
        {
            // Each stay callback pushes the window to 0.1 s past now, and Max keeps a later value.
            // For example, a contact at 5.00 sets 5.10, so IsInContact stays true until real time
            // passes 5.10.
            _LastContactTime = Mathf.Max(_LastContactTime, Time.realtimeSinceStartup + 0.1f);
        }

        public bool IsInContact()
        {
            return _LastContactTime > Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Relays only to the other IInteractable components on this object, never back to itself.
        /// </summary>
        public void OnGrabbingHandTeleported(Vector3 delta)
        {
            foreach (IInteractable interactable in _interactables)
            {
                interactable.OnGrabbingHandTeleported(delta);
            }
        }
    }
}
