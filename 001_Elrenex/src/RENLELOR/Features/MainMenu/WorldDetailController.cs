/*
 * Drives a main-menu detail view for one world. SetData shows the passed WorldData at once, then
 * fetches a fresh copy from the world service and redraws with it. While enabled, it handles
 * thumbnail loading, button clicks, tab toggles, world stats updates and the view model's
 * music-player event; OnDisable removes all of these and cancels any pending fetch. The Use button
 * asks for confirmation, then hides the main menu, shows a loading screen and sends a join
 * request. The preview and info containers cross-fade and slide with DOTween, and a switching flag
 * blocks overlapping animations.
 */
using System.Threading;
using DG.Tweening;
using Elrenex._App.Core.UI.Loader;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Interaction;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Datas;
using Elrenex.Shared.DataStorage;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.NetworkMusicPlayer;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.WorldPlayListPanel;
using RENLELOR.Features.Popups;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using TMPro;
using System;
using LottiePlugin.UI;
using Elrenex.Features.Server.Sync;

namespace RENLELOR.Features.MainMenu
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class WorldDetailController : MonoBehaviour
    {
        [SerializeField] private Toggle _uiTogglePreview;
        [SerializeField] private Toggle _uiToggleInfor;

        [SerializeField] private GameObject _uiContainerPreview;
        [SerializeField] private GameObject _uiContainerInfor;

        [SerializeField] private WorldDetailViewModel _worldDetailViewModel;
        [SerializeField] private NetworkImageLoader _networkThumbLoader;
        [SerializeField] private GameObject _loading;
        [SerializeField] private AnimatedImage _animateLoading;

        [SerializeField] private Button _btnUse;
        [SerializeField] private Button _btnInvite;
        [SerializeField] private Button _btnFavoriteWorld;
        [SerializeField] private Button _btnMusicPlayer;
        private CanvasGroup          _canvasGroupContainerPreview;
        private CanvasGroup          _canvasGroupContainerInfor;
        /// <summary>
        /// Set from the start of SwitchContainer until the incoming tab's slide completes; both
        /// toggle handlers and SwitchContainer itself do nothing while it is true.
        /// </summary>
        private bool                 _isSwitching = false;
        /// <summary>
        /// Records which tab should be visible. It is flipped before the animation starts, and the
        /// fade-out callback reads it to decide whether to deactivate the outgoing tab.
        /// </summary>
        private bool                 _isContainerPreview;
        private RectTransform        _containerPreviewRect;
        private RectTransform        _containerInforRect;

        /// <summary>
        /// Captured once in Start from the layout. SwitchContainer animates relative to these, so a
        /// tab always slides back to its designed place even after an interrupted tween.
        /// </summary>
        private Vector2 _containerPreviewPos;
        private Vector2 _containerInforPos;

        /// <summary>
        /// Null until SetData is called with a non-null value; replaced by the fetched copy once
        /// SetData's request returns.
        /// </summary>
        private WorldData _worldData;

        [Inject] private PopupManager                      _popupManager;
        [Inject] private WindowManager                     _windowManager;
        [Inject] private ScreenManager                     _screenManager;
        [Inject] private JoinWorldRequester                _joinWorldRequester;
        [Inject] private InteractionServiceClient          _interactionServiceClient;
        [Inject] private PanelManager                      _panelManager;
        [Inject] private WorldServiceClient                _worldServiceClient;
        [Inject] private ClientRunner                      _clientRunner;
        [Inject] private ClientDataStorage                 _clientDataStorage;
        /// <summary>
        /// Looked up lazily by IsHostWorld and cached after the first successful find.
        /// </summary>
        private UsersRoomManager                           _usersRoomManager;
        /// <summary>
        /// Kept together with the handler below so OnDisable can unsubscribe if this view goes away
        /// before the user answers.
        /// </summary>
        private ConfirmPopup                               _activeConfirmPopup;
        private System.Action<bool>                        _currentConfirmHandler;
        /// <summary>
        /// Belongs to the latest SetData call; cancelled when SetData runs again or the component
        /// is disabled.
        /// </summary>
        private CancellationTokenSource                    _detailsCts;
        /// <summary>
        /// Blocks a second invite popup while the first Show call is still awaiting.
        /// </summary>
        private bool                                       _isShowingInvitePopup;

        /// <summary>
        /// Each subscription here has a matching removal in OnDisable. Adding one here without its
        /// removal would stack a duplicate handler on every re-enable.
        /// </summary>
        private void OnEnable()
        {
            _networkThumbLoader.OnImageLoading += OnNetWorkThumbLoading;
            _networkThumbLoader.OnImageLoaded += OnNetWorkThumbLoaded;
            _btnUse.onClick.AddListener(OnClickUseWorld);
            _btnInvite.onClick.AddListener(OnClickInviteWorld);
            _btnFavoriteWorld.onClick.AddListener(OnClickFavoriteWorld);
            _uiTogglePreview.onValueChanged.AddListener(OnTogglePreviewChanged);
            _uiToggleInfor.onValueChanged.AddListener(OnToggleInforChanged);
            _interactionServiceClient.OnWorldStatsUpdated += OnListenerWorldStatsUpdated;
            
            if (_worldDetailViewModel != null)
            {
                _worldDetailViewModel.OnEventShowMusicPlayerPanel += OnEventShowMusicPlayerPanel;
            }
        }

        /// <summary>
        /// Stats events can arrive for any world, so only those whose id matches the shown world
        /// are applied. The like flag and totals are written into the current WorldData in place,
        /// and Init is re-run to redraw.
        /// </summary>
        private void OnListenerWorldStatsUpdated(WorldStats stats)
        {
            if (_worldData != null && _worldData.WorldId == stats.Id)
            {
                _worldData.IsLikes = stats.IsLiked;
                _worldData.Likes = stats.TotalLikes;
                _worldData.Joins = stats.TotalJoined;
                _worldDetailViewModel.Init(_worldData);
            }
        }

        /// <summary>
        /// No view change happens here; the displayed like state changes only when
        /// OnListenerWorldStatsUpdated receives matching stats.
        /// </summary>
        private async void OnClickFavoriteWorld()
        {
            if (_worldData == null)
            {
                return;
            }

            await _interactionServiceClient.ToggleLikeOptimisticAsync("world", _worldData.WorldId);

        }

        private void OnClickInviteWorld()
        {
            ShowInviteFriendPopup();
        }


        /// <summary>
        /// If _worldData is null, building the body throws into the catch, which only logs. The
        /// finally clears the flag whether the popup opened or failed.
        /// </summary>
        private async void ShowInviteFriendPopup()
        {
            if (_isShowingInvitePopup)
            {
                return;
            }

            try
            {
                var data = new WorldInviteBody()
                {
                    WorldId = _worldData.WorldId,
                    WorldName = _worldData.Metadata.Name
                };

                var config = new PopupConfig()
                {
                    Title   = "World",
                    Content = data
                };

                // Set just before the await, so the guard above covers the whole time the popup is
                // being shown.
                _isShowingInvitePopup = true;
                var window     = _windowManager.GetWindow<CenterWindow>();
                var popup      = await _popupManager.Show<InviteFriendPopup>(window.transform, false, config);
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to show invite friend popup: " + ex.Message);
            }
            finally
            {
                _isShowingInvitePopup = false;
            }
            
        }

        /// <summary>
        /// Hides the spinner once the thumbnail loader reports its image is loaded.
        /// </summary>
        private void OnNetWorkThumbLoaded()
        {
            _loading.SetActive(false);
        }

        /// <summary>
        /// Shows and plays the spinner while the thumbnail loader fetches an image.
        /// </summary>
        private void OnNetWorkThumbLoading()
        {
            _loading.SetActive(true);
            _animateLoading.Play();
        }

        /// <summary>
        /// Start runs after the first OnEnable, so tab positions are captured before any toggle can
        /// trigger an animation.
        /// </summary>
        private void Start()
        {
            SetupConfigForAnimateSwitchContainer();
        }

        /// <summary>
        /// Set by SetData, invoked at most once by OnDisable and then cleared.
        /// </summary>
        private System.Action<WorldDetailController> _onClosed;

        private void OnDisable()
        {
            // The caller's close callback runs once, when this detail window goes away.
            var onClosed = _onClosed;
            // Cleared before the call, so a later disable without a new SetData does not fire the
            // callback again.
            _onClosed = null;
            onClosed?.Invoke(this);
            _networkThumbLoader.OnImageLoading -= OnNetWorkThumbLoading;
            _networkThumbLoader.OnImageLoaded -= OnNetWorkThumbLoaded;
            _interactionServiceClient.OnWorldStatsUpdated -= OnListenerWorldStatsUpdated;
            _btnFavoriteWorld.onClick.RemoveListener(OnClickFavoriteWorld);
            _btnUse.onClick.RemoveListener(OnClickUseWorld);
            _btnInvite.onClick.RemoveListener(OnClickInviteWorld);
            _uiTogglePreview.onValueChanged.RemoveListener(OnTogglePreviewChanged);
            _uiToggleInfor.onValueChanged.RemoveListener(OnToggleInforChanged);
            
            if (_worldDetailViewModel != null)
            {
                _worldDetailViewModel.OnEventShowMusicPlayerPanel -= OnEventShowMusicPlayerPanel;
            }

            // A confirm popup still open when this view goes away keeps no handler pointing back
            // to this controller.
            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }

            // Cancelling makes a pending GetWorldByID in SetData either throw
            // OperationCanceledException or hit the token check, so the view is not updated after
            // disable.
            if (_detailsCts != null)
            {
                _detailsCts.Cancel();
                _detailsCts.Dispose();
                _detailsCts = null;
            }
        }

        private void OnDestroy()
        {
            DOTween.Kill(this);
        }

        /// <summary>
        /// Shows a confirm popup naming the world and then subscribes a one-shot handler, which
        /// removes itself on the first answer and forwards it to HandlePopupConfirm. This method
        /// assumes _worldData has been set.
        /// </summary>
        public async void OnClickUseWorld()
        {
            var config = new PopupConfig
            {
                Message = $"Are you sure go to the world {_worldData.Metadata.Name}",
            };
            var window = _windowManager.GetWindow<CenterWindow>();

            _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(window.transform, false, config: config);

            // The handler is stored in _currentConfirmHandler before subscribing, so the lambda
            // and OnDisable both remove the same delegate instance.
            var handler = new System.Action<bool>((isConfirm) =>
            {
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }
                HandlePopupConfirm(isConfirm);
            });
            
            _currentConfirmHandler = handler;
            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        private void HandlePopupConfirm(bool isConfirm)
        {
        
            OnListenerActionConfirmPopup(isConfirm,_worldData);
            
        }

        /// <summary>
        /// On confirm, the main menu is hidden and awaited, the loading screen is started without
        /// awaiting, and the join request uses the world captured when the user answered. The
        /// confirm popup is hidden whether the answer was yes or no.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm,WorldData worldData)
        {
            if (isConfirm)
            {
                await _screenManager.Hide<MainMenuScreen>();
                ShowLoadingScreen();
                _joinWorldRequester.SendJoinWorldRequest(worldData);
            }
            await _popupManager.Hide<ConfirmPopup>();
        }

        /// <summary>
        /// Builds the loading screen config with a greeting string and a scale of 0.0008 on each
        /// axis.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            var screenConfig = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();
            await _screenManager.Show<LoadingScreen>(config: screenConfig);
        }

        /// <summary>
        /// A null argument leaves the current view and close callback unchanged. Each call cancels
        /// and disposes the previous token source before creating a new one, so only the latest
        /// call's fetch can update the view.
        /// </summary>
        public async void SetData(WorldData worldData, System.Action<WorldDetailController> onClosed = null)
        {
            if (worldData == null) return;
            _onClosed = onClosed;

            _worldData = worldData;
            _worldDetailViewModel.Init(worldData);

            if (_detailsCts != null)
            {
                _detailsCts.Cancel();
                _detailsCts.Dispose();
            }
            _detailsCts = new CancellationTokenSource();
            var ct = _detailsCts.Token;

            try
            {
                var freshWorld = await _worldServiceClient.GetWorldByID(worldData.WorldId, false, ct);

                // The `this == null` check uses Unity's overloaded equality, which is true once
                // the component was destroyed while the request was pending.
                if (ct.IsCancellationRequested || freshWorld == null || this == null) return;

                // The like data is copied from worldData rather than the server copy. Stats events
                // modify that same object in place until now, because _worldData still refers to
                // it, so updates received during the fetch are kept.
                freshWorld.IsLikes = worldData.IsLikes;
                freshWorld.Likes = worldData.Likes;
                freshWorld.Joins = worldData.Joins;

                _worldData = freshWorld;
                _worldDetailViewModel.Init(freshWorld);
                
                // The button state changes only after a successful fetch. On cancel or error, the
                // Use and music buttons keep whatever visibility they had.
                UpdateStateButton();
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (Exception ex)
            {
                Debug.LogError($"[WorldDetailController] Failed to fetch world details: {ex.Message}");
            }
        }

        /// <summary>
        /// Shows the music player button instead of Use when the shown world is the one the client
        /// is in, as recorded in ClientDataStorage.CurrentWorldId.
        /// </summary>
        private void UpdateStateButton()
        {
            if (_worldData.WorldId.Equals(_clientDataStorage.CurrentWorldId))
            {
                _btnUse.gameObject.SetActive(false);
                _btnMusicPlayer.gameObject.SetActive(true);
            }
            else
            {
                _btnUse.gameObject.SetActive(true);
                _btnMusicPlayer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Makes sure each container has a CanvasGroup for fading, adding one when absent, and
        /// records each container's designed position. The view starts on the preview tab: preview
        /// opaque, info transparent and inactive.
        /// </summary>
        private void SetupConfigForAnimateSwitchContainer()
        {
            _canvasGroupContainerPreview = _uiContainerPreview.GetComponent<CanvasGroup>();
            if (_canvasGroupContainerPreview == null)
                _canvasGroupContainerPreview = _uiContainerPreview.AddComponent<CanvasGroup>();
            _canvasGroupContainerInfor = _uiContainerInfor.GetComponent<CanvasGroup>();
            if (_canvasGroupContainerInfor == null)
                _canvasGroupContainerInfor = _uiContainerInfor.AddComponent<CanvasGroup>();

            _containerPreviewRect = _uiContainerPreview.GetComponent<RectTransform>();
            _containerInforRect = _uiContainerInfor.GetComponent<RectTransform>();

            _containerPreviewPos = _containerPreviewRect.anchoredPosition;
            _containerInforPos = _containerInforRect.anchoredPosition;

            _isContainerPreview = true;
            _canvasGroupContainerPreview.alpha = 1f;
            _canvasGroupContainerInfor.alpha = 0f;
            _uiContainerInfor.SetActive(false);
        }

        /// <summary>
        /// The label is white when selected and light blue (114, 165, 242) otherwise. A switch
        /// starts only when the toggle turns on, the info tab is showing and no animation is
        /// running.
        /// </summary>
        private void OnTogglePreviewChanged(bool isStatus)
        {
            _uiTogglePreview.GetComponentInChildren<TextMeshProUGUI>().color =
                isStatus ? Color.white : new Color32(114, 165, 242, 255);
            
            if (isStatus && !_isContainerPreview && !_isSwitching)
            {
                _isContainerPreview = true;
                SwitchContainer(
                    _uiContainerInfor, _uiContainerPreview,
                    _canvasGroupContainerInfor, _canvasGroupContainerPreview,
                    _containerInforRect, _containerPreviewRect,
                    _containerInforPos, _containerPreviewPos,
                    -20f);
            }
        }

        /// <summary>
        /// Mirrors OnTogglePreviewChanged: it switches from preview to info only when info is
        /// turned on, preview is showing and no switch is in progress.
        /// </summary>
        private void OnToggleInforChanged(bool isStatus)
        {
            _uiToggleInfor.GetComponentInChildren<TextMeshProUGUI>().color =
                isStatus ? Color.white : new Color32(114, 165, 242, 255);
            
            if (isStatus && _isContainerPreview && !_isSwitching)
            {
                _isContainerPreview = false;
                SwitchContainer(
                    _uiContainerPreview, _uiContainerInfor,
                    _canvasGroupContainerPreview, _canvasGroupContainerInfor,
                    _containerPreviewRect, _containerInforRect,
                    _containerPreviewPos, _containerInforPos,
                    -20f);
            }
        }
        /// <summary>
        /// Both tabs animate for 0.2 s with InOutQuad. With moveOffset -20, the old tab fades out
        /// while sliding to 20 units left of its start. The new tab is placed 20 units right of its
        /// start, at newStartPos.x + 20, and slides back while fading in. Both toggles stay locked
        /// until the new tab's slide completes.
        /// </summary>
        private void SwitchContainer(
            GameObject oldTab, GameObject newTab,
            CanvasGroup oldCanvas, CanvasGroup newCanvas,
            RectTransform oldRect, RectTransform newRect,
            Vector2 oldStartPos, Vector2 newStartPos,
            float moveOffset)
        {
            if (_isSwitching) return;
            _isSwitching = true;
            _uiTogglePreview.interactable = false;
            _uiToggleInfor.interactable = false;

            // Killing tweens on all four targets first stops leftovers from an earlier switch from
            // competing with the new ones.
            DOTween.Kill(oldCanvas);
            DOTween.Kill(oldRect);
            DOTween.Kill(newCanvas);
            DOTween.Kill(newRect);

            newTab.SetActive(true);
    
            oldCanvas.DOFade(0f, 0.2f).SetEase(Ease.InOutQuad);
            oldRect.DOAnchorPos(new Vector2(oldStartPos.x + moveOffset, oldStartPos.y), 0.2f)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() => {
                    // The old tab is deactivated only if the flag still says it should be hidden,
                    // so a tab that became the target again before its fade ended stays active.
                    if ((_isContainerPreview && oldTab == _uiContainerInfor) ||
                        (!_isContainerPreview && oldTab == _uiContainerPreview))
                    {
                        oldTab.SetActive(false);
                    }
                });

            newRect.anchoredPosition = new Vector2(newStartPos.x - moveOffset, newStartPos.y);
            newCanvas.DOFade(1f, 0.2f).SetEase(Ease.InOutQuad);
            newRect.DOAnchorPos(newStartPos, 0.2f)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() => {
                    _isSwitching = false;
                    _uiTogglePreview.interactable = true;
                    _uiToggleInfor.interactable = true;
                });
        }

        /// <summary>
        /// Returns true only when a runner exists, a UsersRoomManager with a valid network object
        /// is found, and the local player equals its ControlAuthority. Any missing piece yields
        /// false.
        /// </summary>
        private bool IsHostWorld()
        {
            if (_clientRunner == null || _clientRunner._runner == null) return false;
            
            if (_usersRoomManager == null)
            {
                _usersRoomManager = FindAnyObjectByType<UsersRoomManager>();
            }

            if (_usersRoomManager == null || _usersRoomManager.Object == null || !_usersRoomManager.Object.IsValid) return false;
            
            return _clientRunner._runner.LocalPlayer == _usersRoomManager.ControlAuthority;
        }

        /// <summary>
        /// Acts only when show is true. It clears the toggles on the left and bottom windows, then
        /// opens in the center window the MusicPlayerPanel for the host or the WorldPlayListPanel
        /// for everyone else.
        /// </summary>
        private async void OnEventShowMusicPlayerPanel(bool show)
        {

            Debug.Log($"[ShowMusicPlayer] OnEventShowMusicPlayerPanel show = {show}");
            if (!show) return;

            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
            if (mainMenuScreen == null)
            {
                Debug.LogError("[WorldDetailController] MainMenuScreen not found!");
                return;
            }

            var centerWindow = mainMenuScreen.GetCentreWindow();

            if (centerWindow == null)
            {
                Debug.LogError("[WorldDetailController] CenterWindow not found!");
                return;
            }

            mainMenuScreen?.LeftWindow?.ClearAllToggles();
            mainMenuScreen?.GetBottomWindow()?.ClearAllToggles();

            if (IsHostWorld())
            {
                await _panelManager.Show<MusicPlayerPanel>(centerWindow.transform);
            }
            else
            {
                await _panelManager.Show<WorldPlayListPanel.WorldPlayListPanel>(centerWindow.transform);
            }
        }
    }
}
