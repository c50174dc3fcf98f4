/*
 * Drives one friend list entry: it hands injected services and popup sprites to the entry's view
 * model, animates the entry on hover, and handles the view model's join request. Awake wires
 * pointer events and caches the resized RectTransform and the button CanvasGroup, and OnEnable
 * configures the view model each time the entry is shown. Hovering grows and raises the social
 * container while fading the buttons in; leaving reverses this and closes the action menu. Joining
 * looks up the friend's world, asks for confirmation, then hides the main menu, shows a loading
 * screen, sends the join request and waits for a one-shot server-changed callback before storing
 * the world and hiding the loading screen.
 */
using DG.Tweening;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Profile;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI.Management;
using RENLELOR.Features.Popups;
using RENLELOR.Handler;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using System;
using Cysharp.Threading.Tasks;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using RENLELOR.Features.Loading;
using Elrenex.Shared.Datas;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// Gets its services through VContainer field injection.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class UIFriendItemController : MonoBehaviour
    {
        // Inject Service
        [Inject] private FriendServiceClient _friendServiceClient;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private PopupManager _popupManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private WindowManager _windowManager;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private WorldServiceClient _worldServiceClient;
        /// <summary>
        /// Template whose view model is read in OnEnable; the code casts it to
        /// UIFriendItemViewModel.
        /// </summary>
        [SerializeField] private Template _templateUIFriendItemViewModel;
        [SerializeField] private Image _uiImgTargetGraphic;
        [SerializeField] private GameObject _containerSocial;
        [SerializeField] private GameObject _containerButton;
        [SerializeField] private GameObject _containerPopupMenu;
        [SerializeField] private Button _btnMoreAction;
        
        // Internal variable for UI
        private UIInteractionHandler _interactionHandler;
        private RectTransform _targetRectTransformResize;
        private CanvasGroup _containerButtonCanvasGroup;
        
        #region UI animation 
        // Constant
        private const float ANIMATION_DURATION = 0.3f;
        private const float NORMAL_Y_POSITION = -70f;
        /// <summary>
        /// Hover targets: over ANIMATION_DURATION the container moves from NORMAL_Y_POSITION to
        /// HOVER_Y_POSITION and grows from NORMAL_HEIGHT to HOVER_HEIGHT, and the reverse happens
        /// on exit.
        /// </summary>
        private const float HOVER_Y_POSITION = -47.55f; 
        private const float NORMAL_HEIGHT = 71f;
        private const float HOVER_HEIGHT = 115f;
        
        // Condition variable
        private bool _isAnimateState;
        #endregion

        #region Sprite Popup
        [Header("Sprite Popup")]
        [SerializeField] private Sprite spritePopupBlock;
        [SerializeField] private Sprite spritePopupUnFriend;
        [SerializeField] private Sprite spritePopupResponse;
        #endregion

        private void Awake()
        {
            _interactionHandler = GetComponent<UIInteractionHandler>();

            // Without the interaction handler the rest of the setup is skipped, so no hover
            // animation runs, the cached references stay null and the more-action button gets no
            // listener.
            if (!_interactionHandler)
            {
                LogHelper.LogError("UI Avatar item interaction Handler not found!");
                return;
            }
            
            _interactionHandler.onPointerEnter += OnReceiverHoverEntered;
            _interactionHandler.onPointerExit += OnReceiverHoverExited;
            
            _targetRectTransformResize = _containerSocial.GetComponent<RectTransform>();
            _containerButtonCanvasGroup = _containerButton.GetComponent<CanvasGroup>();
            if (_containerButtonCanvasGroup == null)
            {
                // A CanvasGroup is added when missing, because the fade and the interactivity
                // toggles need one.
                _containerButtonCanvasGroup = _containerButton.AddComponent<CanvasGroup>();
            }
            
            // The buttons stay active but start fully transparent, so showing them only needs a
            // fade and the CanvasGroup flags, not a SetActive call.
            _containerButtonCanvasGroup.alpha = 0;
            _containerButton.SetActive(true);
            
            _btnMoreAction.onClick.AddListener(OnClickMoreAction);
            
        }

        private void OnEnable()
        {
            // This runs on every enable, so services and sprites are handed to whatever view model
            // the template holds at that moment.
            UIFriendItemViewModel uiFriendItemViewModel = (UIFriendItemViewModel) _templateUIFriendItemViewModel.GetViewModel();
            SetupUIReferenceViewModel(uiFriendItemViewModel);
            _uiImgTargetGraphic.raycastTarget = true;
        }

        private void SetupUIReferenceViewModel(UIFriendItemViewModel viewModel)
        {
            viewModel.FriendServiceClient = _friendServiceClient;
            viewModel.ProfileServiceClient = _profileServiceClient;
            viewModel.PopupManager = _popupManager;
            viewModel.WindowManager = _windowManager;
            viewModel.WorldServiceClient = _worldServiceClient;
            viewModel.SpritePopupBlock = spritePopupBlock;
            viewModel.SpritePopupUnFriend = spritePopupUnFriend;
            viewModel.SpritePopupResponse = spritePopupResponse;
            // Removing before adding keeps exactly one join subscription when the same view model
            // is set up on repeated enables.
            viewModel.OnClickJoin -= ViewModelOnOnClickJoin;
            viewModel.OnClickJoin += ViewModelOnOnClickJoin;

            viewModel.SetWorldName();
        }
        
        private void ViewModelOnOnClickJoin(UIFriendItemViewModel uiFriendItemViewModel)
        {
            OnListenerWorldItemUsed(uiFriendItemViewModel);
        }

        #region Animation Section
        private void OnClickMoreAction()
        {
            _containerPopupMenu.SetActive(true);
            // While the action menu is open the main graphic stops taking raycasts; hover exit
            // restores it and closes the menu.
            _uiImgTargetGraphic.raycastTarget = false;
        }
        private void OnReceiverHoverExited(GameObject obj)
        {
            // Interactivity is switched off only after the shrink finishes, while the fade-out
            // runs alongside it.
            AnimateRectTransform(NORMAL_Y_POSITION, NORMAL_HEIGHT, onComplete: () =>
            {
                SetupUIContainerButton(false);
            });
            _uiImgTargetGraphic.raycastTarget = true;
            _containerPopupMenu.SetActive(false);
            _isAnimateState = false;
        }
        private void OnReceiverHoverEntered(GameObject obj)
        {
            // _isAnimateState is set after AnimateRectTransform reads it; the call order decides
            // the fade direction.
            AnimateRectTransform(HOVER_Y_POSITION, HOVER_HEIGHT, AnimateRectSuccess);
            _isAnimateState = true;
        }
        private void AnimateRectSuccess()
        {
            SetupUIContainerButton();
        }
        private void SetupUIContainerButton(bool isActive = true)
        {
            // Both flags move together, so buttons are clickable only after the grow animation
            // finishes.
            _containerButtonCanvasGroup.blocksRaycasts = isActive;
            _containerButtonCanvasGroup.interactable = isActive;
        }
        private void AnimateRectTransform(float targetYPosition, float targetHeight, Action onComplete = null)
        {
            Sequence sequence = DOTween.Sequence();
            var newPosition = _targetRectTransformResize.anchoredPosition;
            newPosition.y = targetYPosition;
            sequence.Append(_targetRectTransformResize.DOAnchorPosY(newPosition.y, ANIMATION_DURATION).SetEase(Ease.InOutQuad));
            Vector2 newSize = _targetRectTransformResize.sizeDelta;
            newSize.y = targetHeight;
            sequence.Join(_targetRectTransformResize.DOSizeDelta(newSize, ANIMATION_DURATION).SetEase(Ease.InOutQuad));
            // On enter the flag is still false, so the target alpha is 1; on exit it is still
            // true, so the target alpha is 0.
            float targetAlpha = !_isAnimateState ? 1f : 0f;
            sequence.Join(_containerButtonCanvasGroup.DOFade(targetAlpha, ANIMATION_DURATION).SetEase(Ease.InOutQuad));
            // Move, resize and fade run together through Join, so onComplete fires once, after all
            // three finish.
            sequence.OnComplete(() => onComplete?.Invoke());
        }
        #endregion
        
        #region World join request
        private async void OnListenerWorldItemUsed(UIFriendItemViewModel itemViewModel)
        {
            // The friend's world is looked up by FriendPlayingGameID so the confirmation message
            // can show the world name.
            WorldData worldData =
                await _worldServiceClient.GetWorldByID(itemViewModel.FriendPlayingGameID, false);
            PopupConfig popupConfig = new PopupConfig()
            {
                Message = "Are you sure go to the world " + worldData.Metadata.Name,
            };
            var confirmPopup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, config: popupConfig);
            
            // Create a strongly-typed handler
            System.Action<bool> confirmHandler = null;
            // The handler removes itself on its first call, so a single answer is handled once per
            // confirmation popup.
            confirmHandler = (bool isConfirm) => {
                confirmPopup.OnActionConfirm -= confirmHandler;
                OnListenerActionConfirmPopup(isConfirm, worldData);
            };
            
            // Subscribe with the strongly-typed handler
            confirmPopup.OnActionConfirm += confirmHandler;
        }

        private System.Action<bool> _serverChangedHandler;
        private async void OnListenerActionConfirmPopup(bool isConfirm, WorldData worldData)
        {
            if (isConfirm)
            {
                // Loading screen display is not awaited, so the join request is sent while the
                // screen is still opening.
                await _screenManager.Hide<MainMenuScreen>();
                ShowLoadingScreen();
                _joinWorldRequester.SendJoinWorldRequest(worldData);
                
                // Any earlier server-changed handler is removed first, so only the latest world
                // join reacts to the callback.
                if (_serverChangedHandler != null)
                {
                    ClientRunner.OnServerChanged -= _serverChangedHandler;
                }
                
                _serverChangedHandler = (bool isChanged) =>
                {
                    OnListenerServerChanged(isChanged, worldData);
                };
                ClientRunner.OnServerChanged += _serverChangedHandler;
            }
            // The confirmation popup is hidden whether the user confirmed or declined.
            await _popupManager.Hide<ConfirmPopup>();
        }
        
        private async void OnListenerServerChanged(bool isChanged, WorldData worldData)
        {
            if (isChanged)
            {
                // The current world is stored only when the server actually changed; either way,
                // the loading screen is hidden.
                _clientDataStorage.SetCurrentWorld(worldData);
            }

            await _screenManager.Hide<LoadingScreen>();
            // The handler is removed and cleared after its first call, which makes it one-shot,
            // and the null check in OnListenerActionConfirmPopup then finds nothing to remove.
            ClientRunner.OnServerChanged -= _serverChangedHandler;
            _serverChangedHandler = null;    
        }
        
        private async void ShowLoadingScreen()
        {
            var config = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();

            await _screenManager.Show<LoadingScreen>(config: config);
        }
        #endregion
    }
}
