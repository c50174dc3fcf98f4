/*
 * Drives an avatar detail screen with a Preview tab and an Info tab. It shows the avatar through a
 * view model and loads its 3D model into a render texture, with a loading animation shown after a
 * delay. Tabs switch with a DOTween fade and slide. Opening Info fetches full details once when
 * the description is empty. Like toggles go through the interaction service, whose stats event
 * refreshes the view. Use asks for confirmation, selects the avatar on the server, stores it as
 * current and raises AvatarUsedCompleted. OnEnable subscribes, OnDisable unsubscribes and resets
 * fetch state, and Start must cache the tab components before any switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using LottiePlugin.UI;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Interaction;
using Elrenex.Shared.Datas;
using Elrenex.Shared.DataStorage;
using RENLELOR.Features.Avatar;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Avatars
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class AvatarDetailController : MonoBehaviour
    {
        [SerializeField] private Toggle _uiTogglePreview;
        [SerializeField] private Toggle _uiToggleInfor;
        [SerializeField] private GameObject _uiContainerPreview;
        [SerializeField] private GameObject _uiContainerInfor;
        private CanvasGroup _canvasGroupContainerPreview;
        private CanvasGroup _canvasGroupContainerInfor;
        /// <summary>
        /// True while a tab animation runs. It blocks new switches and is cleared only when the
        /// incoming tab's slide completes.
        /// </summary>
        private bool _isSwitching;
        /// <summary>
        /// Which tab is logically shown. It is updated before the animation starts, so the
        /// completion callback can tell whether the outgoing tab should still be hidden.
        /// </summary>
        private bool _isContainerPreview;
        private RectTransform _containerPreviewRect;
        private RectTransform _containerInforRect;
        /// <summary>
        /// Resting anchored positions captured in Start. Every slide is computed relative to these,
        /// never to the current position.
        /// </summary>
        private Vector2 _containerPreviewPos;
        private Vector2 _containerInforPos;

        [Header("Preview Avatar")] [SerializeField]
        private AnimatedImage _animatedLoading;

        [SerializeField] private GameObject _objLoading;
        [SerializeField] private RawImage _avatarPreview;
        [VContainer.Inject] private AvatarModelPreviewController _avatarModelPreview;
        [SerializeField] private Button _btnUseAvatar;
        [SerializeField] private Button _btnShareAvatar;
        [SerializeField] private Button _btnFavoriteAvatar;
        [SerializeField] private AvatarDetailViewModel _viewModel;
        [VContainer.Inject] private ElrenexApi _elrenexApi;
        [VContainer.Inject] private TORREBEX.UI.Management.WindowManager _windowManager;
        [VContainer.Inject] private TORREBEX.UI.Management.PopupManager _popupManager;
        [VContainer.Inject] private ClientDataStorage _clientDataStorage;
        [VContainer.Inject] private InteractionServiceClient _interactionServiceClient;
        public Action<AvatarItemViewModel> ActionAvatarItemUsed;
        /// <summary>
        /// Kept together with the handler so the handler can detach itself and OnDisable can detach
        /// it if the popup never answered.
        /// </summary>
        private ConfirmPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;
        /// <summary>
        /// The avatar currently displayed. Cached like stats are written into it, and it is
        /// replaced by the full record after an Info fetch.
        /// </summary>
        private AvatarVersionsResponse _avatarData;

        /// <summary>
        /// Cancels the previous detail request whenever a new one starts.
        /// </summary>
        private CancellationTokenSource _fetchDetailsCts;
        /// <summary>
        /// Identifies the latest request, so stale results and the finally blocks of older requests
        /// are ignored.
        /// </summary>
        private string _currentFetchingAvatarId;
        private bool _isFetchingDetails;
        /// <summary>
        /// Stops the same avatar from being fetched twice. OnDisable clears it, so a re-enabled
        /// screen may fetch again.
        /// </summary>
        private string _lastFetchedAvatarId;
        /// <summary>
        /// Invoked with true only after the server accepts the selection.
        /// </summary>
        public Action<bool> AvatarUsedCompleted;


        /// <summary>
        /// Each subscription here is matched by a removal in OnDisable, so enable and disable
        /// cycles do not pile up handlers. The preview texture is reassigned on every enable.
        /// </summary>
        private void OnEnable()
        {
            _avatarPreview.texture = _avatarModelPreview.GetRenderTextureAvatarPreview();
            _avatarModelPreview.OnActionLoadRpmModelCompleted += OnActionLoadRpmModelComplete;
            _avatarModelPreview.OnActionLoadingRpmModel += OnActionLoadingRpmModel;
            _btnShareAvatar.onClick.AddListener(OnClickShareAvatar);
            _btnUseAvatar.onClick.AddListener(OnClickUseAvatar);
            _btnFavoriteAvatar.onClick.AddListener(OnClickFavoriteAvatar);
            _uiTogglePreview.onValueChanged.AddListener(OnTogglePreviewChanged);
            _uiToggleInfor.onValueChanged.AddListener(OnToggleInforChanged);
            _interactionServiceClient.OnAvatarStatsUpdated += OnAvatarLikeStatusHasChanged;
        }

        /// <summary>
        /// The view is not updated from this call. The new like state arrives through
        /// OnAvatarStatsUpdated and is applied in OnAvatarLikeStatusHasChanged.
        /// </summary>
        private async void OnClickFavoriteAvatar()
        {
            if (_avatarData == null) return;
            await _interactionServiceClient.ToggleLikeOptimisticAsync("avatar", _avatarData.id);
        }

        /// <summary>
        /// The stats event is shared by all avatars, so updates for other ids are ignored. Like
        /// fields are written into _avatarData before SetData so the view model gets consistent
        /// data.
        /// </summary>
        private void OnAvatarLikeStatusHasChanged(AvatarStats stats)
        {
            if (_avatarData != null && _avatarData.id == stats.Id)
            {
                _avatarData.userLiked = stats.IsLiked;
                _avatarData.likedCount = stats.TotalLikes;
                _viewModel.SetData(_avatarData);
                _viewModel.IsLikeStatus = stats.IsLiked;
            }
        }

        private void OnClickShareAvatar()
        {
            ShowInviteFriendPopup();
        }

        private async Task ShowAlertDialogPopupMessage(AlertType type, string title, string message,
            string customTitle = null)
        {
            // Falls back to the plain title when no custom title is given.
            var dialogConfig = new AlertDialogConfig
            {
                Type = type,
                Title = title,
                Message = message,
                CustomTitle = customTitle ?? title,
            };

            await _popupManager.Show<AlertDialogPopup>(_windowManager.GetWindow<CenterWindow>().transform, false,
                dialogConfig, false);
        }

        /// <summary>
        /// StopAllCoroutines drops any delayed animation from an earlier load, so only one stays
        /// pending. The loading object appears at once, and the animation starts 0.5 s later.
        /// </summary>
        private void OnActionLoadingRpmModel()
        {
            StopAllCoroutines();
            _objLoading.SetActive(true);
            StartCoroutine(PlayAnimatedLoadingWithDelay());
        }

        /// <summary>
        /// Stopping coroutines here means a model that loads within 0.5 s never starts the loading
        /// animation.
        /// </summary>
        private void OnActionLoadRpmModelComplete()
        {
            StopAllCoroutines();
            _objLoading.SetActive(false);
        }

        private IEnumerator PlayAnimatedLoadingWithDelay(float delay = 0.5f)
        {
            yield return new WaitForSeconds(delay);
            _animatedLoading.Play();
        }


        /// <summary>
        /// Resets to the Preview tab when Info is shown. Cached like stats override those in the
        /// passed data so the view shows the latest known state. The model comes from versions[0],
        /// so the data needs at least one version.
        /// </summary>
        public async Task Initialize(AvatarVersionsResponse avatarData)
        {
            if (!_isContainerPreview)
            {
                _uiTogglePreview.isOn = true;
            }

            _objLoading.SetActive(true);
            _avatarData = avatarData;
            if (_interactionServiceClient.TryGetCachedAvatarStats(avatarData.id, out var cachedStats))
            {
                _avatarData.userLiked = cachedStats.IsLiked;
                _avatarData.likedCount = cachedStats.TotalLikes;
            }

            _viewModel.SetData(_avatarData);
            _viewModel.IsLikeStatus = _avatarData.userLiked;
            await CheckLikeAvatarStatus();
            _avatarModelPreview.LoadModelAvatar(avatarData.versions[0].prefabUrl);
        }

        /// <summary>
        /// Null data, or a null or empty description, counts as the full details not being loaded
        /// yet.
        /// </summary>
        private bool IsAvatarDataIncomplete(AvatarVersionsResponse avatarData)
        {
            if (avatarData == null) return true;

            return string.IsNullOrEmpty(avatarData.description);
        }

        /// <summary>
        /// Returns null for an empty id, for a request already running for the same id, on
        /// cancellation, on error, or when a newer request superseded this one. For example, if a
        /// fetch for A runs and a fetch for B starts, A's token is cancelled and the current id
        /// becomes B. A's finally then leaves the busy flag set for B.
        /// </summary>
        private async Task<AvatarVersionsResponse> FetchAvatarDetailsAsync(string avatarId)
        {
            if (string.IsNullOrEmpty(avatarId)) return null;
            if (_isFetchingDetails && _currentFetchingAvatarId == avatarId) return null;

            _fetchDetailsCts?.Cancel();
            _fetchDetailsCts?.Dispose();
            _fetchDetailsCts = new CancellationTokenSource();
            _currentFetchingAvatarId = avatarId;
            _isFetchingDetails = true;

            try
            {
                var ct = _fetchDetailsCts.Token;
                var avatarDetail = await _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(avatarId, ct);

                // Discards the result if another fetch started while this one awaited.
                if (_currentFetchingAvatarId != avatarId)
                    return null;

                return avatarDetail;
            }
            catch (OperationCanceledException)
            {
                Debug.Log($"[AvatarDetail] Fetch cancelled for avatar: {avatarId}");
                return null;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarDetail] Error fetching avatar details: {ex.Message}");
                return null;
            }
            finally
            {
                // Only the latest request clears the busy flag, so an older request finishing
                // cannot mark a newer one as done.
                if (_currentFetchingAvatarId == avatarId)
                {
                    _isFetchingDetails = false;
                }
            }
        }


        private async Task CheckLikeAvatarStatus()
        {
            var avatarIds = new List<string>
                {
                    _avatarData.id
                };
        }

        /// <summary>
        /// Runs once, after the first OnEnable. The tab switching code depends on the components
        /// and positions it caches.
        /// </summary>
        private void Start()
        {
            SetupConfigForAnimateSwitchContainer();
        }

        /// <summary>
        /// Shows a confirmation naming the avatar. The handler is attached after the popup is shown
        /// and removes itself on its first call, so each popup answer is handled once.
        /// </summary>
        private async void OnClickUseAvatar()
        {
            var dialogConfig = new TORREBEX.UI.Components.PopupConfig
            {
                Message = "Are you sure use avatar: " + _avatarData.name
            };
            _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(
                _windowManager.GetWindow<CenterWindow>().transform, false, dialogConfig, false);
            _currentConfirmHandler = (isConfirm) =>
            {
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }

                HandlePopupConfirm(isConfirm);
            };
            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        private void HandlePopupConfirm(bool isConfirm)
        {
            OnListenerActionConfirmPopup(isConfirm, _avatarData);
        }

        private async void OnConfirmClosePopup(bool obj)
        {
            await _popupManager.Hide<ConfirmPopup>();
        }

        /// <summary>
        /// A declined confirmation does nothing. On success the view is re-initialized with the
        /// selected data, which is then stored as the current avatar. The completion event is
        /// raised and the popup hidden. A failure is only logged.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm, AvatarVersionsResponse avatarData)
        {
            if (isConfirm)
            {
                var isCompleted =
                    await _elrenexApi.AvatarServiceClient.SelectAvatarAsync(avatarData);
                if (isCompleted)
                {
                    Initialize(avatarData);
                    _clientDataStorage.CurrentAvatar = avatarData;
                    AvatarUsedCompleted?.Invoke(true);
                    await _popupManager.Hide<ConfirmPopup>();
                }
                else
                {
                    Debug.LogError("Failed to select avatar");
                }
            }
        }

        /// <summary>
        /// Adds a CanvasGroup where one is missing so the containers can be faded. It captures
        /// their resting positions and starts with Preview visible and Info hidden at alpha 0.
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
        /// The label turns white when on and takes a fixed color when off. A switch starts only if
        /// Preview is not already shown and no animation is running.
        /// </summary>
        private void OnTogglePreviewChanged(bool isStatus)
        {
            _uiTogglePreview.GetComponentInChildren<TextMeshProUGUI>().color =
                isStatus ? Color.white : new Color32(114, 165, 242, 255);
            if (isStatus && !_isContainerPreview && !_isSwitching)
            {
                _isContainerPreview = true;
                SwitchContainer(_uiContainerInfor, _uiContainerPreview,
                    _canvasGroupContainerInfor, _canvasGroupContainerPreview,
                    _containerInforRect, _containerPreviewRect,
                    _containerInforPos, _containerPreviewPos);
            }
        }

        /// <summary>
        /// SwitchContainer returns at once, so the detail fetch starts while the slide is still
        /// animating.
        /// </summary>
        private async void OnToggleInforChanged(bool isStatus)
        {
            _uiToggleInfor.GetComponentInChildren<TextMeshProUGUI>().color =
                isStatus ? Color.white : new Color32(114, 165, 242, 255);
            if (isStatus && _isContainerPreview && !_isSwitching)
            {
                _isContainerPreview = false;
                SwitchContainer(_uiContainerPreview, _uiContainerInfor,
                    _canvasGroupContainerPreview, _canvasGroupContainerInfor,
                    _containerPreviewRect, _containerInforRect,
                    _containerPreviewPos, _containerInforPos);

                await FetchDetailsForInfoTabIfNeeded();
            }
        }

        /// <summary>
        /// Skips the fetch when the data is already complete or this avatar was already fetched.
        /// After the await, the id is checked again because Initialize may have switched to another
        /// avatar meanwhile. Cached like stats are applied again over the fetched record.
        /// </summary>
        private async Task FetchDetailsForInfoTabIfNeeded()
        {
            if (_avatarData == null) return;

            var currentAvatarId = _avatarData.id;

            if (!IsAvatarDataIncomplete(_avatarData))
            {
                return;
            }

            if (_lastFetchedAvatarId == currentAvatarId)
            {
                return;
            }

            var avatarDetail = await FetchAvatarDetailsAsync(currentAvatarId);
            if (avatarDetail != null)
            {
                if (_avatarData != null && _avatarData.id == currentAvatarId)
                {
                    _avatarData = avatarDetail;
                    _lastFetchedAvatarId = currentAvatarId;
                    if (_interactionServiceClient.TryGetCachedAvatarStats(avatarDetail.id,
                            out var cachedStats))
                    {
                        _avatarData.userLiked = cachedStats.IsLiked;
                        _avatarData.likedCount = cachedStats.TotalLikes;
                    }

                    _viewModel.SetData(_avatarData);
                    _viewModel.IsLikeStatus = _avatarData.userLiked;
                }
            }
            else
            {
                Debug.LogWarning(
                    $"[AvatarDetail] Failed to fetch full details for Info tab, avatar: {currentAvatarId}");
            }
        }

        /// <summary>
        /// With the default offset of -20, the old tab fades out while sliding from x to x - 20.
        /// The new tab is placed at x + 20 and slides back to x while fading in, both over 0.2 s.
        /// Setting the new tab's position explicitly undoes the offset left on it by its own
        /// previous exit.
        /// </summary>
        private void SwitchContainer(GameObject oldTab, GameObject newTab,
            CanvasGroup oldCanvas, CanvasGroup newCanvas,
            RectTransform oldRect, RectTransform newRect,
            Vector2 oldStartPos, Vector2 newStartPos, float moveOffset = -20f)
        {
            if (_isSwitching)
            {
                return;
            }

            _isSwitching = true;
            _uiTogglePreview.interactable = false;
            _uiToggleInfor.interactable = false;

            // Stops any tweens still running on these objects so the new fade and slide do not
            // compete with them.
            oldCanvas.DOKill();
            oldRect.DOKill();
            newCanvas.DOKill();
            newRect.DOKill();

            newTab.SetActive(true);
            oldCanvas.DOFade(0f, 0.2f).SetEase(Ease.OutCubic);
            oldRect.DOAnchorPos(new Vector2(oldStartPos.x + moveOffset, oldStartPos.y), 0.2f)
                .SetEase(Ease.OutCubic)
                .OnComplete(() =>
                {
                    // Deactivates the old tab only if it is still the one meant to be hidden, so a
                    // quick switch back does not hide the tab now showing.
                    if ((_isContainerPreview && oldTab == _uiContainerInfor) ||
                        (!_isContainerPreview && oldTab == _uiContainerPreview))
                    {
                        oldTab.SetActive(false);
                    }
                });

            newRect.anchoredPosition = new Vector2(newStartPos.x - moveOffset, newStartPos.y);
            newCanvas.DOFade(1f, 0.2f).SetEase(Ease.OutCubic);
            newRect.DOAnchorPos(newStartPos, 0.2f)
                .SetEase(Ease.OutCubic)
                .OnComplete(() =>
                {
                    _isSwitching = false;
                    _uiTogglePreview.interactable = true;
                    _uiToggleInfor.interactable = true;
                });
        }

        /// <summary>
        /// Besides removing listeners, it detaches an unanswered confirm handler and cancels any
        /// running fetch. It also clears all fetch bookkeeping so the next enable starts fresh.
        /// </summary>
        private void OnDisable()
        {
            _avatarModelPreview.OnActionLoadRpmModelCompleted -= OnActionLoadRpmModelComplete;
            _avatarModelPreview.OnActionLoadingRpmModel -= OnActionLoadingRpmModel;

            _btnShareAvatar.onClick.RemoveListener(OnClickShareAvatar);
            _btnUseAvatar.onClick.RemoveListener(OnClickUseAvatar);
            _btnFavoriteAvatar.onClick.RemoveListener(OnClickFavoriteAvatar);
            _uiTogglePreview.onValueChanged.RemoveListener(OnTogglePreviewChanged);
            _uiToggleInfor.onValueChanged.RemoveListener(OnToggleInforChanged);
            _interactionServiceClient.OnAvatarStatsUpdated -= OnAvatarLikeStatusHasChanged;

            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }

            _fetchDetailsCts?.Cancel();
            _fetchDetailsCts?.Dispose();
            _fetchDetailsCts = null;
            _currentFetchingAvatarId = null;
            _isFetchingDetails = false;
            _lastFetchedAvatarId = null;
        }

        /// <summary>
        /// Cancels and releases any fetch still pending when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            DOTween.Kill(this);
            _fetchDetailsCts?.Cancel();
            _fetchDetailsCts?.Dispose();
            _fetchDetailsCts = null;
        }

        /// <summary>
        /// Blocks a second invite popup while the first Show call is still awaiting. The flag is
        /// reset in finally even if showing fails.
        /// </summary>
        private bool _isShowingInvitePopup;

        /// <summary>
        /// Any exception while showing the popup, including one from reading _avatarData.id, is
        /// caught and logged instead of escaping this async void method.
        /// </summary>
        private async void ShowInviteFriendPopup()
        {
            if (_isShowingInvitePopup) return;

            try
            {
                var inviteData = new AvatarInviteBody
                {
                    ShareAvatarId = _avatarData.id
                };

                var dialogConfig = new TORREBEX.UI.Components.PopupConfig
                {
                    Title = "Avatar",
                    Content = inviteData
                };

                _isShowingInvitePopup = true;
                await _popupManager.Show<Profiles.InviteFriendPopup>(
                    _windowManager.GetWindow<CenterWindow>().transform, false, dialogConfig, false);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to show invite friend popup: {ex.Message}");
            }
            finally
            {
                _isShowingInvitePopup = false;
            }
        }
    }
}
