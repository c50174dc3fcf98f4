/*
 * Collects the local XR head and controller input for a Photon Fusion runner. LocalInputBase keeps
 * one instance alive across scene loads and destroys later copies. XRInput, the concrete class,
 * enables its input action assets while it is enabled. Once Setup registers it on the runner's
 * NetworkEvents, it fills a network input struct from the head transform and both LocalControllers
 * on each input poll.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Elrenex.Features.Client.XR.Input
{
    public abstract class LocalInputBase : MonoBehaviour
    {
        public static LocalInputBase Instance;

        public abstract void Setup(NetworkRunner runner);
        
        /// <summary>
        /// Subclasses that override Awake must call this method for the single-instance rule to
        /// hold.
        /// </summary>
        protected virtual void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public partial class XRInput : LocalInputBase
    {
        [SerializeField, Tooltip("Input action assets to affect when inputs are enabled or disabled.")]
        private List<InputActionAsset> ActionAssets;

        [SerializeField] public LocalController LeftController;
        [SerializeField] public LocalController RightController;
        [SerializeField] public Transform LocalHeadTransform;

        [SerializeField] private Camera Camera;

        public Elrenex.Shared.Network.Player.Input.XRInput CurrentHeadsetInput;

        public override void Setup(NetworkRunner runner)
        {
            runner.GetComponent<NetworkEvents>().OnInput.AddListener(OnInput);
        }

        private void OnEnable()
        {
            EnableInput();
        }

        private void OnDisable()
        {
            DisableInput();
        }


        public void EnableInput()
        {
            if (ActionAssets == null)
            {
                return;
            }

            foreach (var action in ActionAssets)
            {
                if (action != null)
                {
                    action.Enable();
                }
            }
        }

        public void DisableInput()
        {
            // A duplicate destroyed in LocalInputBase.Awake also receives OnDisable. This guard
            // keeps it from disabling action assets that the kept instance may share.
            if (LocalInputBase.Instance != this)
                return;

            if (ActionAssets == null)
            {
                return;
            }

            foreach (var action in ActionAssets)
            {
                if (action != null)
                {
                    action.Disable();
                }
            }
        }

        public void OnInput(NetworkRunner runner, NetworkInput inputContainer)
        {
            // Starts from a zeroed struct so nothing from the previous poll carries over.
            CurrentHeadsetInput = default;

            CurrentHeadsetInput.HeadPosition = LocalHeadTransform.localPosition;
            CurrentHeadsetInput.HeadRotation = LocalHeadTransform.localRotation;

            LeftController.OnInput(runner);
            // Each controller's data is read before it is reset, so actions gathered since the
            // last poll are sent and then cleared.
            CurrentHeadsetInput.Left = LeftController.GetData();
            LeftController.ResetData();

            RightController.OnInput(runner);
            CurrentHeadsetInput.Right = RightController.GetData();
            RightController.ResetData();

            inputContainer.Set(CurrentHeadsetInput);
        }
    }
}
