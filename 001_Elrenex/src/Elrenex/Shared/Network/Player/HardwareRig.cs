/*
 * Ties a local VR rig's two ray interactors, its teleportation and its input actions together.
 * Awake subscribes to the teleport provider and to both rays' UI hover events, and OnDestroy
 * removes those same subscriptions, so the two lists must stay in step. While a ray hovers a
 * UI-layer object, that hand's locomotion action is off; a hover exit or reticle exit turns it
 * back on. Each frame a trigger press raycasts from that hand, and a hit on a networked player
 * opens the main menu's social panel and, half a second later, that player's profile.
 */
using System;
using System.Collections;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Profiles;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.UI;
using VContainer;

namespace Elrenex.Shared.Network.Player
{
    [Injectable(Scope.CLIENT_ROOT)]
	public class HardwareRig : MonoBehaviour
    {
        /// <summary>
        /// Filled by VContainer rather than in this class; ShowMainMenuScreen uses it to find, show
        /// and place the main menu.
        /// </summary>
        [Inject] 
        private ScreenManager _screenManager;
        
        public HardwareHand leftHand;
		public HardwareHand rightHand;

		public Fusion.NetworkRunner runner;

        /// <summary>
        /// Created here so listeners can attach before any teleport; Teleport invokes it with the
        /// new position and then the old one.
        /// </summary>
        public TeleportEvent onTeleport = new TeleportEvent();

        [SerializeField] TeleportationProviderAdvanced teleportationProvider;
        [SerializeField] XRRayInteractor xrRayInteractorLeft;
        [SerializeField] XRRayInteractor xrRayInteractorRight;
        [SerializeField] ReticleController reticleControllerLeft;
        [SerializeField] ReticleController reticleControllerRight;
        [SerializeField] Fusion.XR.Shared.Locomotion.Fader fader;
        /// <summary>
        /// Whole action asset toggled by UpdateHoverState: it is disabled while _uiHoverCount is
        /// above zero and enabled again at zero.
        /// </summary>
        [SerializeField] InputActionAsset elrenexInputActions;
        [SerializeField] InputActionProperty snapTurnActionRight;
        [SerializeField] InputActionProperty moveActionLeft;
        [SerializeField] InputActionProperty triggerActionLeft;
        [SerializeField] InputActionProperty triggerActionRight;

        private ProfilePanelController _profileController;
        /// <summary>
        /// Number of rays hovering UI, kept between 0 and 2 by OnUiHoverSelected and
        /// OnUiHoverExited; UpdateHoverState reads it.
        /// </summary>
        private int _uiHoverCount;
        /// <summary>
        /// Handle of the pending DelayOpenProfile run, kept so a later click can stop it before it
        /// sets an id.
        /// </summary>
        private Coroutine _delayOpenProfileCoroutine;
        
        public void Awake()
        {
            teleportationProvider.OnTeleport += OnTeleport;
            xrRayInteractorLeft.uiHoverEntered.AddListener(OnUiHoverSelectedLeft);
            xrRayInteractorLeft.uiHoverExited.AddListener(OnUiHoverExitedLeft);
            xrRayInteractorRight.uiHoverEntered.AddListener(OnUiHoverSelectedRight);
            xrRayInteractorRight.uiHoverExited.AddListener(OnUiHoverExitedRight);
            
            // Reticle exits re-enable the hand's action with no layer check, unlike the hover exit
            // handlers further down.
            reticleControllerLeft.OnXRRayExit += () =>
            {
                moveActionLeft.action.Enable();
            };
            
            reticleControllerRight.OnXRRayExit += () =>
            {
                snapTurnActionRight.action.Enable();
            };
        }

        /// <summary>
        /// Both triggers are polled each frame; if both fire in the same frame, the left click is
        /// handled first and then the right.
        /// </summary>
        void Update()
        {
            if (triggerActionLeft.action.WasPressedThisFrame())
            {
                TryHandleClick(xrRayInteractorLeft);
            }

            if (triggerActionRight.action.WasPressedThisFrame())
            {
                TryHandleClick(xrRayInteractorRight);
            }
        }
        
        private void OnDestroy()
        {
            teleportationProvider.OnTeleport -= OnTeleport;
            xrRayInteractorLeft.uiHoverEntered.RemoveListener(OnUiHoverSelectedLeft);
            xrRayInteractorLeft.uiHoverExited.RemoveListener(OnUiHoverExitedLeft);
            xrRayInteractorRight.uiHoverEntered.RemoveListener(OnUiHoverSelectedRight);
            xrRayInteractorRight.uiHoverExited.RemoveListener(OnUiHoverExitedRight);
        }

        /// <summary>
        /// Only objects on the layer named "UI" count, so hovering anything else leaves left-hand
        /// movement enabled.
        /// </summary>
        private void OnUiHoverSelectedLeft(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            moveActionLeft.action.Disable();
        }

        private void OnUiHoverSelectedRight(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            snapTurnActionRight.action.Disable();
        }

        /// <summary>
        /// Mirrors the enter handler with the same layer check, so an enter and exit on the same UI
        /// object leave the action enabled again.
        /// </summary>
        private void OnUiHoverExitedLeft(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            moveActionLeft.action.Enable();
        }

        private void OnUiHoverExitedRight(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            snapTurnActionRight.action.Enable();
        }

        /// <summary>
        /// The cap of 2 matches the two rays. For example, left enter gives 1, right enter gives 2,
        /// and a third enter stays at 2; two exits then bring it to 0 and input is enabled again.
        /// </summary>
        private void OnUiHoverSelected(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            if (_uiHoverCount < 2)
            {
                _uiHoverCount++;
            }

            UpdateHoverState();
        }

        /// <summary>
        /// Floored at 0, so an exit with no matching enter leaves 0; a later single enter then
        /// gives 1 and disables input as expected.
        /// </summary>
        private void OnUiHoverExited(UIHoverEventArgs uiHoverEventArgs)
        {
            if (uiHoverEventArgs.uiObject.layer != LayerMask.NameToLayer("UI"))
            {
                return;
            }

            if (_uiHoverCount > 0)
            {
                _uiHoverCount--;
            }
            
            UpdateHoverState();
        }

        /// <summary>
        /// When the primary reticle loses the ray, the count is cleared only if the other reticle
        /// is null or inactive in the hierarchy. While the other reticle is active, its hover may
        /// still be in progress, so the count is left alone.
        /// </summary>
        private void AddReticleExitListener(ReticleController primary, ReticleController other)
        {
            if (primary == null)
            {
                return;
            }

            primary.OnXRRayExit += () =>
            {
                if (other != null && other.gameObject.activeInHierarchy)
                {
                    return;
                }

                ResetHoverState();
            };
        }

        /// <summary>
        /// Forces the count to zero, so UpdateHoverState re-enables the asset and both locomotion
        /// actions.
        /// </summary>
        private void ResetHoverState()
        {
            _uiHoverCount = 0;
            UpdateHoverState();
        }

        /// <summary>
        /// Reset before Enable returns each action to its waiting state, so input held while it was
        /// disabled does not carry over once it is enabled again.
        /// </summary>
        private void UpdateHoverState()
        {
            if (_uiHoverCount > 0)
            {
                if (elrenexInputActions.enabled)
                {
                    elrenexInputActions.Disable();
                }

                return;
            }

            elrenexInputActions.Enable();
            
            snapTurnActionRight.action.Reset();
            snapTurnActionRight.action.Enable();
            
            moveActionLeft.action.Reset();
            moveActionLeft.action.Enable();
        }

        /// <summary>
        /// Runs as a coroutine on this component; a teleport raised while an earlier one is still
        /// fading starts a second, parallel run.
        /// </summary>
        protected virtual void OnTeleport(Vector3 position, Vector3 previousPosition)
        {
            StartCoroutine(FadedTeleport(position, previousPosition));
        }

        /// <summary>
        /// With no fader, onTeleport is raised in the same frame with no waits. With a fader, the
        /// view fades in, onTeleport is raised, the fader holds for its blink duration and then
        /// fades out.
        /// </summary>
        public virtual IEnumerator FadedTeleport(Vector3 position, Vector3 previousPosition)
        {
            if (fader)
            {
                yield return fader.FadeIn();
            }

            Teleport(position, previousPosition);

            if (fader)
            {
                yield return fader.WaitBlinkDuration();
            }
            
            if (fader)
            {
                yield return fader.FadeOut();
            }
        }

        private void Teleport(Vector3 position, Vector3 previousPosition)
        {
            onTeleport?.Invoke(position, previousPosition);
        }

        /// <summary>
        /// Only a physics hit with a live collider reaches OpenProfileUser; the UI raycast result
        /// and the indices are not used.
        /// </summary>
        private void TryHandleClick(XRRayInteractor xrRayInteractor)
        {
            if (!xrRayInteractor.TryGetCurrentRaycast(out var raycastHit, out var raycastHitIndex, out var raycastResult, out var raycastResultIndex, out var isUIHitClosest))
            {
                return;
            }
            
            if (!raycastHit.HasValue || !raycastHit.Value.collider?.gameObject)
            {
                return;
            }

            OpenProfileUser(raycastHit.Value.collider.gameObject);
        }
        
        /// <summary>
        /// GetComponentInParent searches the hit object and its ancestors, so hitting any child
        /// collider of a player resolves to that player.
        /// </summary>
        private void OpenProfileUser(GameObject hitObject)
        {
            NetworkPlayerController networkPlayerController = hitObject.GetComponentInParent<NetworkPlayerController>();
            if (networkPlayerController == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(networkPlayerController.UserId.ToString()))
            {
                return;
            }

            ShowMainMenuScreen(networkPlayerController.UserId.ToString());
        }

        /// <summary>
        /// Reuses an existing MainMenuScreen. Otherwise it shows one on the Social tab, scaled to
        /// 0.0008 on each axis. The method is async void, so the click in Update does not wait for
        /// it.
        /// </summary>
        private async void ShowMainMenuScreen(string id)
        {
            try
            {
                var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen == null)
                {
                    mainMenuScreen = await _screenManager
                        .Show<MainMenuScreen>(false, new TORREBEX.UI.ScreenConfig()
                            .GetBuilder()
                            .WithData(MainMenuScreen.MainMenuGlobalTab.Social)
                            .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                            .Build());
                }
                
                if (mainMenuScreen != null && mainMenuScreen.LeftWindow != null)
                {
                    var result = await mainMenuScreen.LeftWindow.OnShowSocialPanel(false);
                    if (result != null)
                    {
                        _profileController = result.GetComponent<ProfilePanelController>();
                        // This stops only an earlier profile delay, so a fading teleport still
                        // running carries on.
                        if (_delayOpenProfileCoroutine != null)
                        {
                            StopCoroutine(_delayOpenProfileCoroutine);
                        }
                        // The id is not set now. DelayOpenProfile sets it on the stored controller
                        // half a second later, and a later click replaces both the controller and
                        // the pending run.
                        _delayOpenProfileCoroutine = StartCoroutine(DelayOpenProfile(0.5f, id));
                    }

                    // Runs whether or not the social panel returned an object, so the menu is
                    // still placed facing the camera.
                    _screenManager.DisplayUIFacingCamera(mainMenuScreen.gameObject,1f);
                }
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// _profileController is read only after the wait, so the id goes to whichever controller
        /// the latest ShowMainMenuScreen stored.
        /// </summary>
        IEnumerator DelayOpenProfile(float seconds, string id)
        {
            yield return new WaitForSeconds(seconds);
            _profileController.SetInitialProfileUserId(id);
        }

        /// <summary>
        /// Serializable so Unity can serialize onTeleport and show it in the inspector; the
        /// arguments are the new position and then the previous one.
        /// </summary>
        [Serializable]
        public class TeleportEvent : UnityEvent<Vector3, Vector3>
        {
        }
    }
}
