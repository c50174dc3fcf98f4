/*
 * Networked hand that turns XR controller input into grabs. Each input stores the hand pose in
 * networked properties, highlights or picks the hotspot offered by the collector, and handles
 * release. Input only sets the active hotspot; FixedUpdateNetwork later compares it with the
 * previous one to stop and start interactions, then tracks the held grabbable. The same tick loop
 * keeps collisions between the hand's colliders and one interactable ignored, optionally until a
 * delay runs out, and Render eases the hand visuals after a drop.
 */
using UnityEngine.Events;

namespace Elrenex._App.Shared.InteractionSystem
{
    using Elrenex.Shared.Network.Player;
    using Elrenex.Shared.Network.Player.Input;
    using Fusion;
    using System.Collections.Generic;
    using UnityEngine;
    using VContainer;

    /// <summary>
    /// This is the base class for all Hand Tools
    /// also controls visualizer model of the hand.
    /// </summary>
    public partial class HandTool : NetworkBehaviour, IBeforeAllTicks, IPublicFacingInterface, IAfterAllTicks
    {     
        public NetworkHandController NetworkHand { get; protected set; }

        HotspotCollector _hotspotCollector => NetworkHand.HotspotCollector;
        public Transform InteractionCenter;

        public NetworkHandIK networkHandIK;
        public Transform HandColliders;
        // animation and input
        [Networked, HideInInspector]
        Quaternion _handInputRotation { get; set; }
        /// <summary>
        /// Keeps the last interpolated rotation, so render reads reuse it when no snapshot pair is
        /// available.
        /// </summary>
        Quaternion _inputRotationInterpolator;
        [SerializeField()]
        private XRHandAnimationType _grabAnimationType;

        // soft snap
        float _softsnapLerp;
        /// <summary>
        /// Local pose of the hand visuals captured at drop. Render pulls the visuals toward it
        /// while _softsnapLerp decays from 1.
        /// </summary>
        Quaternion _droppedVisualLocalRotation;
        [SerializeField()]
        public NetworkIgnoreCollision ToolColliders { get; private set; }

        public float GrabForceMultiplier = 15;
        public float GrabAngularForceMultiplier = 0.04f;

        public override void Spawned()
        {            
        }

        /// <summary>
        /// Falls back to this transform as the interaction center. If a NetworkIgnoreCollision
        /// exists, its collider list is replaced with every collider under the hand's collision
        /// parent, which the collision ignoring below relies on.
        /// </summary>
        protected void Awake()
        {
            NetworkHand = GetComponentInParent<NetworkHandController>();

            if (InteractionCenter == null)
            {
                InteractionCenter = transform;
            }

            ToolColliders = GetComponent<NetworkIgnoreCollision>();
            if (ToolColliders != null)
            {
                ToolColliders.Colliders = new List<Collider>(NetworkHand.CollisionParent.GetComponentsInChildren<Collider>());
            }
        }

        /// <summary>
        /// When two snapshot buffers exist, the networked hand pose is interpolated between them by
        /// alpha and cached. Render callers get the cached pose; other callers get the raw
        /// networked values.
        /// </summary>
        public (Vector3 Item1, Quaternion Item2) GetGrabTuple(bool render = false)
        {
            if (TryGetSnapshotsBuffers(out NetworkBehaviourBuffer before, out NetworkBehaviourBuffer after, out float alpha))
            {                
                var positionBefore = before.ReinterpretState<Vector3>(nameof(_handInputPosition)); 
                var positionAfter = after.ReinterpretState<Vector3>(nameof(_handInputPosition));
                var rotationBefore = before.ReinterpretState<Quaternion>(nameof(_handInputRotation));
                var rotationAfter = after.ReinterpretState<Quaternion>(nameof(_handInputRotation));
                _inputPositionInterpolator = Vector3.Lerp(positionBefore, positionAfter, alpha);
                _inputRotationInterpolator = Quaternion.Slerp(rotationBefore, rotationAfter, alpha);
            }
            if (render)
            {
                return (_inputPositionInterpolator, _inputRotationInterpolator);
            }
            
            return (_handInputPosition, _handInputRotation);
        }
        
        [Networked, HideInInspector, SerializeField()]
        public bool IsIdle { get; set; } = true;

        public void OnInput(XRControllerCommand xrControllerCommand)
        {
            // The hand pose is the IK transform with its rotation offset, plus a position offset
            // rotated into the hand's frame.
            _handInputRotation = networkHandIK.transform.rotation * Quaternion.Euler(networkHandIK.HandRotationOffset);
            _handInputPosition = networkHandIK.transform.position + networkHandIK.transform.rotation * networkHandIK.HandPositionOffset;
          
            // highlighting
            if (_activeHotspot == null)
            {
                _hotspotCollector.UpdateHotspot();
            }
            else
            {
                _hotspotCollector.DisableHighlight();
            }

            // Grab pressed
            if (_activeHotspot == null && xrControllerCommand.GetAction(InputActionXR.GRAB))
            {
                // Reached only when nothing is held, so pressing grab again while holding does
                // nothing.
                IsIdle = false;

                // Only the field changes here; StartInteraction runs in the next
                // FixedUpdateNetwork through CheckHotspotChanged.
                if (_hotspotCollector.CurrentHotspot != null)
                {
                    _activeHotspot = _hotspotCollector.CurrentHotspot;
                }
                else
                {
                    // grab empty scaffold
                    NetworkHand.PlayerVisualize.SetPose(NetworkHand.ControllerType, (int)_grabAnimationType);
                    GrabPressedEmptyHand = true;
                }
            }
                        
            // Grab released
            if (xrControllerCommand.GetAction(InputActionXR.DROP))
            {
                // A hotspot with DropWhenReleasing off stays held on release, and IsIdle is left
                // unchanged.
                if (_activeHotspot != null)
                {
                    if (_activeHotspot.DropWhenReleasing)
                    {
                        DropHotspot();
                        IsIdle = true;
                    }
                }
                else
                {
                    GrabPressedEmptyHand = false;
                    IsIdle = true;
                }
            }
            
            UpdateIdleClip();
        }

        public virtual void DropHotspot()
        {
            // The visual pose is captured only on forward ticks, so resimulated drops do not
            // restart the soft snap.
            if (Runner.IsForward)
            {
                // soft snap back
                Transform visualsObject = NetworkHand.XRObject.TransformObject;
                _droppedVisualLocalPosition = visualsObject.localPosition;
                _droppedVisualLocalRotation = visualsObject.localRotation;
                _softsnapLerp = 1;
            }
            // Clearing the field is enough: the old hotspot's StopInteraction runs when
            // CheckHotspotChanged sees the difference.
            _activeHotspot = null;
        }

        public override void Render()
        {
            if (NetworkHand == null || NetworkHand.XRObject == null)
            {
                return;
            }
            if (_activeHotspot == null)
            {
                _softsnapLerp = Mathf.MoveTowards(_softsnapLerp, 0, Time.deltaTime * 5);             
                Transform visualsObject = NetworkHand.XRObject.TransformObject;
                // _softsnapLerp falls at 5 per second, so the snap lasts 0.2 s. Cubing it makes
                // the weight fade fast; for example, 0.5 gives 0.125.
                var lerp = _softsnapLerp * _softsnapLerp * _softsnapLerp;
                visualsObject.localPosition = Vector3.Lerp(visualsObject.localPosition, _droppedVisualLocalPosition, lerp); 
                visualsObject.localRotation = Quaternion.Slerp(visualsObject.localRotation, _droppedVisualLocalRotation, lerp);
            }
        }

        public void OnTeleport(Vector3 worldPosition)
        {
            if (_activeHotspot != null)
            {   
                // The delta needs the old _handInputPosition, so it is computed before the field
                // is overwritten.
                _activeHotspot.OnGrabbingHandTeleported(worldPosition - _handInputPosition);
            }
            _handInputPosition = worldPosition;            
        }
   
        void UpdateIdleClip()
        {

        }

        [Networked, HideInInspector, SerializeField()] public NetworkBool GrabPressedEmptyHand { get; set; }

        public override void FixedUpdateNetwork()
        {
            // Hotspot changes recorded during input become interaction stops and starts here,
            // before the grabbable is tracked.
            CheckHotspotChanged();
            if (GrabbableHotspot != null)
            {
                GrabbableHotspot.Track();
            }
            
            if (_ignoredInteractable != null)
            {
                // A default TickTimer never reports expired, so with no delayed end pending the
                // ignore is reapplied every tick. Once a delay set by EndIgnoreInteractable runs
                // out, collisions are restored and the state is cleared.
                if (_delayedIgnoreColliderTimer.Expired(Runner))
                {
                    DoIgnoreInteractableCollision(_ignoredInteractable, false);
                    _delayedIgnoreColliderTimer = default;
                    _ignoredInteractable = null;
                }
                else
                {
                    DoIgnoreInteractableCollision(_ignoredInteractable, true);
                }
            }
        }

        /// <summary>
        /// Physics.IgnoreCollision is local rather than networked state. It is cleared after each
        /// batch of ticks and set again by the ticks themselves, or by BeforeAllTicks on
        /// resimulation.
        /// </summary>
        public void AfterAllTicks(bool resimulation, int tickCount)
        {
            if (_ignoredInteractable != null)
            {
                DoIgnoreInteractableCollision(_ignoredInteractable, false);
            }
        }
        
        public void BeforeAllTicks(bool resimulation, int tickCount)
        {
            if (resimulation && _ignoredInteractable != null)
            {
                DoIgnoreInteractableCollision(_ignoredInteractable, true);
            }
        }


        // active hotspot management
        [Networked, HideInInspector, SerializeField()]
        public GrabbableBase GrabbableHotspot { get; set; }

        [Networked]
        Hotspot _previousHotspot
        {
            get; set;
        }

        [Networked]
        Hotspot _activeHotspot
        {
            get; set;
        }

        void CheckHotspotChanged()
        {
            // Each change is handled once, because the previous value is updated right after the
            // callback.
            if (_previousHotspot != _activeHotspot)
            {
                OnActiveHotspotChanged(_previousHotspot, _activeHotspot);
                _previousHotspot = _activeHotspot;
            }
        }

        void OnActiveHotspotChanged(Hotspot oldHotspot, Hotspot newHotspot)
        {
            if (oldHotspot != null)
            {
                oldHotspot.StopInteraction(this);
            }
            if (newHotspot != null)
            {
                // A hotspot held by another tool is taken over: that tool drops it and is stopped
                // before this one starts, leaving a single interacting tool.
                if (newHotspot.InteractingTool != null)
                {
                    newHotspot.InteractingTool.DropHotspot();
                    newHotspot.StopInteraction(newHotspot.InteractingTool);
                }

                newHotspot.StartInteraction(this);
            }
            else
            {
                // With no new hotspot, the hand is marked idle.
                IsIdle = true;
            }
        }

        [Networked]
        InteractableBase _ignoredInteractable { get; set; }
        
        [Networked]
        TickTimer _delayedIgnoreColliderTimer { get; set; }
        
        /// <summary>
        /// Only one interactable is ignored at a time. The previous one gets its collisions back,
        /// and resetting the timer cancels any pending delayed end.
        /// </summary>
        public void BeginIgnoreInteractable(InteractableBase interactable)
        {
            if (_ignoredInteractable != null)
            {
                DoIgnoreInteractableCollision(_ignoredInteractable, false);
            }
            _ignoredInteractable = interactable;
            _delayedIgnoreColliderTimer = TickTimer.None;
            DoIgnoreInteractableCollision(interactable, true);
        }
        
        /// <summary>
        /// Calls for any interactable other than the one currently ignored are skipped. A positive
        /// delay, for example 0.5 s, only starts a timer; FixedUpdateNetwork restores collisions
        /// once it expires.
        /// </summary>
        public void EndIgnoreInteractable(InteractableBase interactable, float delay)
        {
            if (_ignoredInteractable != interactable)
            {
                return;
            }

            if (delay <= 0)
            {
                DoIgnoreInteractableCollision(_ignoredInteractable, false);
                _ignoredInteractable = null;
            }
            else
            {
                _delayedIgnoreColliderTimer = TickTimer.CreateFromSeconds(Runner, delay);
            }
        }
        
        /// <summary>
        /// Sets the flag for every pair of tool collider and interactable collider. A null
        /// interactable does nothing, but ToolColliders must have been found in Awake.
        /// </summary>
        void DoIgnoreInteractableCollision(InteractableBase other, bool value)
        {
            if (other != null)
            {
                HelperExtensions.SetIgnoreCollision(ToolColliders.Colliders, other.Colliders, value);
            }
        }
    }
}
