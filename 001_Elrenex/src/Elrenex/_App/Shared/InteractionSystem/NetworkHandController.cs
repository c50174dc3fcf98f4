/*
 * A networked hand that routes each tick's controller input to registered behaviours and then to
 * its HandTool. OnEnable and OnDisable keep every enabled hand in the static s_hands list.
 * FixedUpdateNetwork picks the left or right command by ControllerType and merges in the networked
 * previous actions. It passes the result to each registered IControllerInputReceiver and last to
 * the HandTool. Haptics go through an optional local controller, LateUpdate refreshes the XR
 * render from XRIKTransform, and teleports are forwarded to the HandTool.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Input;
using Elrenex.Features.Client.XR.Input;
using XRInput = Elrenex.Shared.Network.Player.Input.XRInput;
using static Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices.XRObjectIdentifier;
using Elrenex.Core.Log;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Network Hand representation.
    /// </summary>
    public class NetworkHandController : NetworkBehaviour
    {
        /// <summary>
        /// Shared by all instances and holding only currently enabled hands.
        /// </summary>
        public static List<NetworkHandController> s_hands = new (2);

        public ControllerType ControllerType;

        public PlayerVisualize PlayerVisualize;

        /// <summary>
        /// The representation of the rig in the world.
        /// </summary>
        public KCC Player { get; private set; }

        public XRObject XRObject { get; private set; }
        public HandTool HandTool { get; private set; }

        public HotspotCollector HotspotCollector { get; private set; }
        public Transform CollisionParent;

        /// <summary>
        /// Behaviours are stored as ids so the list can be networked; it holds at most 35 entries.
        /// </summary>
        [Networked, Capacity(35)]
        private NetworkLinkedList<NetworkBehaviourId> _inputBehaviours => default;

        /// <summary>
        /// Networked so that each tick, including resimulated ones, starts from the stored previous
        /// actions.
        /// </summary>
        [Networked]
        private InputActionXR _previousInputActions { get; set; }

        LocalController _localController;

        [SerializeField]
        Transform XRIKTransform;



        /// <summary>
        /// Looks up the KCC among parents, the HandTool among children, and the collector and
        /// XRObject on this object.
        /// </summary>
        private void Awake()
        {
            Player = GetComponentInParent<KCC>();

            HandTool = GetComponentInChildren<HandTool>();
            HotspotCollector = GetComponent<HotspotCollector>();
            XRObject = GetComponent<XRObject>();
        }

        public override void Spawned()
        {
        }

        private void OnEnable()
        {
            s_hands.Add(this);
        }

        private void OnDisable()
        {
            s_hands.Remove(this);
        }

        private void PreprocessInput(ref XRControllerCommand input)
        {
            // PreprocessActions receives the previous tick's actions and returns the value stored
            // for the next tick.
            _previousInputActions = input.PreprocessActions(_previousInputActions);
        }


        private XRControllerCommand controllerInput;
        public override void FixedUpdateNetwork()
        {
            // When no input is available for this tick, nothing is dispatched.
            if (GetInput(out XRInput input))
            {
                // local cached input
                controllerInput = ControllerType == ControllerType.LeftHand ? input.leftControllerCommand : input.rightControllerCommand;
                PreprocessInput(ref controllerInput);

                for (int i = 0; i < _inputBehaviours.Count; i++)
                {
                    // Cleared entries hold None and are skipped.
                    if (_inputBehaviours[i] == NetworkBehaviourId.None)
                        continue;

                    // Ids that no longer resolve, or behaviours that are not input receivers, are
                    // skipped without error.
                    if (Runner.TryFindBehaviour(_inputBehaviours[i], out NetworkBehaviour behaviour))
                    {
                        if (behaviour is IControllerInputReceiver ObjectInputBehaviour)
                        {
                            // Passes the hand's input authority so receivers know which player the
                            // input came from.
                            ObjectInputBehaviour.OnInput(controllerInput, this.Object.InputAuthority);
                        }
                    }
                }
                // The HandTool receives the input after all registered receivers.
                HandTool.OnInput(controllerInput);
            }
        }

        public void LateUpdate()
        {
            XRObject.UpdateRender(XRIKTransform);
        }

        public void AddInputBehaviour(NetworkBehaviour behaviour)
        {
            _inputBehaviours.Add(NetworkWrap(Runner, behaviour));
        }

        public void RemoveInputBehaviour(NetworkBehaviour behaviour)
        {
            NetworkBehaviourId behaviourId = NetworkWrap(Runner, behaviour);
            // Removes the entry by its id, matching the id that AddInputBehaviour stored.
            _inputBehaviours.Remove(behaviourId);
        }

        public void SetLocalController(LocalController controller)
        {
            _localController = controller;
        }

        public LocalController GetLocalController()
        {
            return _localController;
        }

        public void TriggerHaptics(
            float amplitude,
            float frequency,
            float duration)
        {
            // Does nothing until SetLocalController has supplied a controller.
            if (_localController != null)
            {
                _localController.TriggerHaptics(amplitude, frequency, duration);
            }
        }

        public void OnTeleport(Vector3 worldPosition)
        {
            HandTool.OnTeleport(worldPosition);
        }
    }
}
