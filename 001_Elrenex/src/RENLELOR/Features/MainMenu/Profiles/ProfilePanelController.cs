/*
 * Shows one user's profile, the local player's or another user's, in a scroller whose first row is
 * a header and whose other rows preview avatar, world or friend categories; a second scroller
 * pages through one category in full. An initialization coroutine resolves the target user, checks
 * block status and builds _categoriesProfileData, which the scroller delegate methods read.
 * Choosing a friend pushes the shown profile onto FriendSelectionHistory and reloads the panel for
 * that friend, and the back button pops it again. Revalidation callbacks and like/stat events
 * patch cached grid data in place and schedule a debounced reload on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Serialization;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Notifications;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Interaction;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Features.Commonn;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.MainMenu.Panels;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using TMPro;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// Acts as the delegate for both scrollers. GetNumberOfCells, GetCellViewSize and GetCellView
    /// compare their scroller argument with _scrollerCategories and _scrollerCategoryList, so any
    /// other scroller gets zero cells and a null cell view. Three cancellation sources keep loads
    /// apart: one for initialization, one shared by profile reloads and one for the expanded
    /// category list.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfilePanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [Inject] private PopupManager _popupManager;
        [SerializeField] private EnhancedScroller _scrollerCategories;
        [SerializeField] private EnhancedScroller _scrollerCategoryList;
        [SerializeField] private ProfileEditController _profileEdit;
        [SerializeField] private FriendActionController _friendActionController;
        [SerializeField] private TMP_Dropdown _dropdownCategoryList;
        [SerializeField] private TextMeshProUGUI _textTitlePanel;
        [SerializeField] private TextMeshProUGUI _textTitleCategoryPanel;
        /// <summary>
        /// Seconds InitializeAtEndOfFrame keeps running after the profile load finishes, before it
        /// clears _initCoroutine and disposes its cancellation source.
        /// </summary>
        [SerializeField] private float _initCooldown = 1f;

        /// <summary>
        /// Tab kinds of the profile header. Their integer values double as tab indexes for
        /// SetTabState and LoadDataProfileForTab, and as the ToggleIndex stored in history entries,
        /// so reordering them changes which tab a stored entry restores. Group has no loader:
        /// LoadCurrentTabData has no case for it and LoadDataProfileForTab ignores it.
        /// </summary>
        public enum DataType
        {
            Avatar,
            World,
            Friend,
            Group
        }

        /// <summary>
        /// Shown as one extra row at the end of the category list while _hasMoreData is true.
        /// GetNumberOfCells counts it, and GetCellViewForCategoryList returns it at the data index
        /// equal to the number of item rows.
        /// </summary>
        [Header("Loading Cell")] [SerializeField]
        private LoadingCellView loadingCellViewPrefab;

        [Header("Avatar Declare")] [SerializeField]
        private EnhancedScrollerCellView _avatarCategoriesCellViewPrefab;

        [SerializeField] private EnhancedScrollerCellView _avatarCategoryListCellViewPrefab;

        /// <summary>
        /// Set when an avatar in a category preview row is selected, and cleared on deselect and in
        /// OnDisable; the expanded-list handlers leave it alone.
        /// </summary>
        public AvatarGridData SelectedAvatar { get; private set; }
        private AvatarPanelDataController _avatarPanelDataController;

        [Inject] private MainMenuDataManager _mainMenuDataManager;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private FriendSelectionHistory _friendSelectionHistory;
        [Inject] private WindowManager _windowManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private NotificationScheduler _notificationScheduler;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private WorldServiceClient _worldServiceClient;
        [Inject] private InteractionServiceClient _interactionServiceClient;
        /// <summary>
        /// Flat data index of the row cell last selected in the category previews, or -1 for none.
        /// Avatar, world and friend selection all share it; each Deselect method decodes it with
        /// its own CalculateIndices method, which only succeeds when that row holds the matching
        /// grid type. LoadData and its blocked variants reset it because they rebuild the rows it
        /// points into.
        /// </summary>
        private int _lastSelectedDataIndex = -1;

        [Header("World Declare")] [SerializeField]
        private EnhancedScrollerCellView _worldCategoriesCellViewPrefab;

        [SerializeField] private EnhancedScrollerCellView _worldCategoryListCellViewPrefab;

        public WorldGridData SelectedWorld { get; private set; }
        private WorldPanelDataController _worldPanelDataController;

        [Header("Friend Declare")] [SerializeField]
        private EnhancedScrollerCellView _friendCategoriesCellViewPrefab;

        [SerializeField] private EnhancedScrollerCellView _profileCategoryListCellViewPrefab;

        [Header("Enhand Scroller Declare")] [SerializeField]
        private EnhancedScrollerCellView _headerCellViewPrefab;

        [SerializeField] private EnhancedScrollerCellView _headerBlockedCellViewPrefab;
        [SerializeField] private EnhancedScrollerCellView _headerBlockedUserCellViewPrefab;
        [SerializeField] private Button _btnBackToCategories;
        [SerializeField] private GameObject _containerCategories;
        [SerializeField] private GameObject _containerCategoriesList;
        [SerializeField] private Button _btnBackProfile;
        /// <summary>
        /// Height of every expanded-list row and of every preview row that is not a header;
        /// GetCellViewSize also falls back to it for out-of-range indexes.
        /// </summary>
        private float _cellViewSize = 287f;
        /// <summary>
        /// Rows of the main scroller, where data index i is list index i. After LoadData or a
        /// blocked variant, index 0 is a header (normal, blocked or blocked-user) and the current
        /// tab's category previews follow it.
        /// </summary>
        private List<ProfileGridData> _categoriesProfileData = new List<ProfileGridData>();
        /// <summary>
        /// Flat item lists of the expanded view, one per tab. Each expanded-list row shows
        /// CellsPerRow consecutive items, so row r covers items r*6 to r*6+5.
        /// </summary>
        private List<AvatarGridData> _categoryListAvatarProfileData = new List<AvatarGridData>();
        private List<WorldGridData> _categoryListWorldProfileData = new List<WorldGridData>();
        private List<FriendGridData> _categoryListProfileData = new List<FriendGridData>();
        private string _currentFullCategory = string.Empty;
        /// <summary>
        /// Items per row in both scrollers, and the stride of flat row-cell indexes: a preview row
        /// at data index d gives its items start index d*6, and the CalculateIndices methods
        /// recover (d, item) by division and remainder. The world favourites preview is trimmed
        /// back to this many entries.
        /// </summary>
        private const int CellsPerRow = 6;
        /// <summary>
        /// True while the expanded view is up: set in UpdateCategoryListUI, cleared when going
        /// back. It routes revalidation and stat updates to the flat lists, enables paging in
        /// ScrollerScrolled, and makes the Deselect methods skip the preview data.
        /// </summary>
        private bool _isShowingCategoryList;
        /// <summary>
        /// Keeps ScrollerScrolled from starting a second page fetch while LoadMoreDataAsync runs;
        /// reset on every path out of that method and when a category is opened.
        /// </summary>
        private bool _loadingNew;
        /// <summary>
        /// Becomes false when a page returns fewer than 20 items, none at all, or fails. With a
        /// page size of 20, a full page keeps it true and a page of 7 turns it off. While true, the
        /// list shows a trailing loading row and scrolling near the end fetches the next page.
        /// </summary>
        private bool _hasMoreData;
        /// <summary>
        /// Page of the last requested expanded-list page. Avatar lists start at 1, world and friend
        /// lists at 0, and ScrollerScrolled increments it before each extra fetch.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Shared by profile reloads. The back buttons and the LoadData variants cancel and replace
        /// it, so a newer reload stops an older one that holds its token. It is cancelled and
        /// disposed on disable and disposed on destroy.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Cancels the in-flight expanded-list fetch when another category is opened, the dropdown
        /// changes, the avatar list is reloaded or the panel is disabled.
        /// </summary>
        private CancellationTokenSource _categoryListCts;
        private ProfilePanelDataController _profilePanelDataController;
        /// <summary>
        /// Captured in Awake, which Unity calls on the main thread. Revalidation callbacks and
        /// ReloadScrollers post through it so that list and scroller work runs there; when it is
        /// null the work runs on the calling thread.
        /// </summary>
        private System.Threading.SynchronizationContext _mainThreadSyncContext;

        private ProfileData _currentProfile;
        private DataType CurrentDataType { get; set; }
        private int _toggleIndex;
        private bool _isMyProfile;
        private string _localPlayerId; // captured when fetching current profile anonymously
        private string _targetUserId;
        private string _profileIdGridItemSelected;
        private string _headerInvitationId;
        private ProfileHeaderCellView _profileHeaderCellView;
        /// <summary>
        /// Debounce flag. ReloadScrollers sets it, and DebouncedReloadCoroutine clears it at the
        /// end of the frame (or the posted action clears it if the panel is inactive), so several
        /// stat events in one frame cause a single reload.
        /// </summary>
        private bool _isReloadPending;

        private string _pendingUserId;
        /// <summary>
        /// Handle of the running InitializeAtEndOfFrame. Every entry point stops it before starting
        /// a new run, and a run that completes clears it itself.
        /// </summary>
        private Coroutine _initCoroutine;
        private string _currentInitializingUserId;
        /// <summary>
        /// Marks _pendingUserId as chosen through SetInitialProfileUserId, so OnEnable does not
        /// replace a null choice (the local profile) with the last shown profile's id. Cleared when
        /// the coroutine takes the id.
        /// </summary>
        private bool _pendingUserIdSetExternally;
        private CancellationTokenSource _initCancellationTokenSource;

        private void Awake()
        {
            _mainThreadSyncContext = System.Threading.SynchronizationContext.Current;
        }

        private void OnEnable()
        {
            // Essential to clear stale coroutine/CTS left over from the prior activation
            // of this pooled component — Unity's OnDisable doesn't always run/complete cleanly
            // for pooled scroller cell views, which would otherwise abort init at
            // `while (!activeInHierarchy)` and leave the panel blank until restarted twice.
            if (_initCoroutine != null) { StopCoroutine(_initCoroutine); _initCoroutine = null; }
            if (_initCancellationTokenSource != null) { _initCancellationTokenSource.Cancel(); _initCancellationTokenSource.Dispose(); _initCancellationTokenSource = null; }

            // Falls back to the shown profile's id only when nothing was requested from outside.
            // With _currentProfile null, as OnDisable leaves it, the coroutine gets a null id and
            // loads the local player's profile.
            if (!_pendingUserIdSetExternally && string.IsNullOrEmpty(_pendingUserId) && _currentProfile != null)
            {
                _pendingUserId = _currentProfile.UserId;
            }
            _initCoroutine = StartCoroutine(InitializeAtEndOfFrame());
        }

        /// <summary>
        /// Opens a given user's profile. If the panel is inactive, only the id is stored and the
        /// next OnEnable picks it up; if it is active, any running initialization is stopped and
        /// cancelled and a fresh run starts at once. Clearing _currentProfile keeps OnEnable from
        /// substituting the previous profile's id.
        /// </summary>
        public void SetInitialProfileUserId(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                userId = null; // treat empty string as "my profile"
            }
            
            // Force clear existing profile data so next load is fresh.
            _currentProfile = null;
            _pendingUserId = userId;
            _pendingUserIdSetExternally = true;

            if (_initCoroutine != null)
            {
                StopCoroutine(_initCoroutine);
                _initCoroutine = null;
            }

            if (_initCancellationTokenSource != null)
            {
                _initCancellationTokenSource.Cancel();
                _initCancellationTokenSource.Dispose();
                _initCancellationTokenSource = null;
            }

            // StartCoroutine cannot run on an inactive object, so an inactive panel leaves the
            // start to OnEnable.
            if (gameObject.activeInHierarchy && gameObject.activeSelf)
            {
                _initCoroutine = StartCoroutine(InitializeAtEndOfFrame());
            }
        }

        /// <summary>
        /// Unlike SetInitialProfileUserId, this starts the coroutine without checking whether the
        /// object is active, so it expects the panel to be shown already. The null id makes
        /// GetUserProfile fetch the local profile.
        /// </summary>
        public void OpenProfile()
        {
            // Force null and clear any externally-set profile ID so initialization uses own profile
            _pendingUserId = null;
            _pendingUserIdSetExternally = false;

            if (_initCoroutine != null)
            {
                StopCoroutine(_initCoroutine);
                _initCoroutine = null;
            }

            if (_initCancellationTokenSource != null)
            {
                _initCancellationTokenSource.Cancel();
                _initCancellationTokenSource.Dispose();
                _initCancellationTokenSource = null;
            }

            _initCoroutine = StartCoroutine(InitializeAtEndOfFrame());
        }

        /// <summary>
        /// Resets the main scroller to an empty avatar-tab state with the categories container
        /// shown. The title set here is rewritten by GetUserProfile once the profile arrives. The
        /// init coroutine calls it between unsubscribing and resubscribing events.
        /// </summary>
        private void InitializeState()
        {
            _categoriesProfileData.Clear();
            _currentProfile = null;

            ForceClearScroller(_scrollerCategories);

            CurrentDataType = DataType.Avatar;
            _textTitlePanel.text = "My Profile";
            _isShowingCategoryList = false;
            if (_containerCategories != null)
            {
                _containerCategories.gameObject.SetActive(true);
            }

            if (_containerCategoriesList != null)
            {
                _containerCategoriesList.gameObject.SetActive(false);
            }
        }

        private void RestartInitialization()
        {
            if (_initCoroutine != null)
            {
                StopCoroutine(_initCoroutine);
                _initCoroutine = null;
            }

            if (_initCancellationTokenSource != null)
            {
                _initCancellationTokenSource.Cancel();
                _initCancellationTokenSource.Dispose();
                _initCancellationTokenSource = null;
            }

            _initCoroutine = StartCoroutine(InitializeAtEndOfFrame());
        }

        /// <summary>
        /// Takes the pending id at once, so a later SetInitialProfileUserId queues for the next run
        /// instead of changing this one; a null id means the local player. Each run gets a new
        /// _initCancellationTokenSource whose token reaches the whole load, and every entry point
        /// cancels it before starting another run.
        /// </summary>
        private IEnumerator InitializeAtEndOfFrame()
        {
            var targetId = _pendingUserId;
            _pendingUserId = null;
            _pendingUserIdSetExternally = false;

            _currentInitializingUserId = targetId;

            _initCancellationTokenSource?.Cancel();
            _initCancellationTokenSource?.Dispose();
            _initCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _initCancellationTokenSource.Token;

            // Waiting for the end of the frame, then frame by frame until activeInHierarchy is
            // true, lets the panel and its ancestors finish activating before the scrollers are
            // touched.
            yield return new WaitForEndOfFrame();

            while (!gameObject.activeInHierarchy)
            {
                yield return null;
            }

            // StartCoroutine returns only after the body reaches its first yield, so by now
            // _initCoroutine holds this run's handle; a null here means it was cleared, and the
            // run stops before touching any state.
            if (_initCoroutine == null) yield break;

            _isMyProfile = false;
            _profileIdGridItemSelected = targetId ?? "";
            // Unsubscribing first keeps repeated runs from adding each listener twice; removing an
            // absent listener does nothing for C# events or UnityEvent.RemoveListener.
            UnsubscribeFromEvents();
            InitializeState();
            SubscribeToEvents();

            // The task starts here and is polled each frame. IsCompleted is also true when the
            // task faults or is cancelled, so the wait always ends, and a fault is never rethrown
            // here because the result is not observed.
            var loadTask = LoadInitialProfileDataAsync(targetId, cancellationToken);
            yield return new WaitUntil(() => loadTask.IsCompleted);

            // A cancelled run exits without clearing _initCoroutine or the token source; the entry
            // point that cancelled it has already stopped this coroutine and replaced or cleared
            // both.
            if (cancellationToken.IsCancellationRequested) yield break;

            yield return new WaitForSeconds(_initCooldown);

            // Cleared only if no newer run has claimed the field meanwhile.
            if (_currentInitializingUserId == targetId)
            {
                _currentInitializingUserId = null;
            }
            
            if (_initCancellationTokenSource != null)
            {
                _initCancellationTokenSource.Dispose();
                _initCancellationTokenSource = null;
            }
            
            _initCoroutine = null;
        }

        /// <summary>
        /// Hooks the buttons, the dropdown, friend-action results, world and avatar stat events and
        /// friend-invite notifications. Header cell events are hooked separately in
        /// SetupHeaderCellView because the scroller creates that cell view.
        /// </summary>
        private void SubscribeToEvents()
        {
            _btnBackToCategories.onClick.AddListener(OnClickBackToCategories);
            _btnBackProfile.onClick.AddListener(OnClickBackProfile);
            _dropdownCategoryList.onValueChanged.AddListener(OnListenerDropdownCategoryChanged);

            if (_friendActionController != null)
            {
                _friendActionController.OnActionComplete += OnFriendActionComplete;
            }

            if (_interactionServiceClient != null)
            {
                _interactionServiceClient.OnWorldStatsUpdated += OnWorldStatsUpdated;
                _interactionServiceClient.OnAvatarStatsUpdated += OnAvatarStatsUpdated;
            }

            RegisterListenerSocketSocialEvent();
        }

        private void RegisterListenerSocketSocialEvent()
        {
            _notificationScheduler.OnFriendInviteReceived += OnListenerFriendInviteReceived;
            _notificationScheduler.OnFriendInviteAccepted += OnListenerFriendInviteAccepted;
            _notificationScheduler.OnFriendInviteRejected += OnListenerFriendInviteRejected;
        }

        private void UnsubscribeSocketSocialEvent()
        {
            _notificationScheduler.OnFriendInviteReceived -= OnListenerFriendInviteReceived;
            _notificationScheduler.OnFriendInviteAccepted -= OnListenerFriendInviteAccepted;
            _notificationScheduler.OnFriendInviteRejected -= OnListenerFriendInviteRejected;
        }


        /// <summary>
        /// The three invite handlers react only when the invite's sender is the profile on screen,
        /// and then change the header's view model (relation state and invitation id) directly,
        /// without a reload. They read _currentProfile and _profileHeaderCellView, which are set
        /// once a profile and its header row have loaded.
        /// </summary>
        private void OnListenerFriendInviteRejected(FriendInviteInfo friendInviteInfo)
        {
            if(friendInviteInfo.senderId.Equals(_currentProfile.UserId))
            {
                _profileHeaderCellView.ProfileHeaderViewModel.FriendType = "StrangerUser"; // from Buton Cancel Invite to Buton Invite
                _profileHeaderCellView.ProfileHeaderViewModel.InvitationId = friendInviteInfo.invitationId;
            }
        }

        private void OnListenerFriendInviteAccepted(FriendInviteInfo friendInviteInfo)
        {
            if(friendInviteInfo.senderId.Equals(_currentProfile.UserId))
            {
                _profileHeaderCellView.ProfileHeaderViewModel.FriendType = "FriendUser";
                _profileHeaderCellView.ProfileHeaderViewModel.IsFollow = true; //to button unfriend
                _profileHeaderCellView.ProfileHeaderViewModel.InvitationId = friendInviteInfo.invitationId;
            }
        }

        private void OnListenerFriendInviteReceived(FriendInviteInfo friendInviteInfo)
        {
            if(friendInviteInfo.senderId.Equals(_currentProfile.UserId))
            {
                _profileHeaderCellView.ProfileHeaderViewModel.FriendType = "RequestReceivedUser";
                _profileHeaderCellView.ProfileHeaderViewModel.InvitationId = friendInviteInfo.invitationId;
            }
        }

        /// <summary>
        /// Takes the three data controllers from MainMenuDataManager. A missing one is only logged,
        /// so the tab loaders that use it fail later instead of here.
        /// </summary>
        private void Start()
        {
            _worldPanelDataController = _mainMenuDataManager.WorldPanelDataController;
            if (_worldPanelDataController == false)
            {
                Debug.LogError("WorldPanelDataController not found!");
            }

            _avatarPanelDataController = _mainMenuDataManager.AvatarPanelDataController;
            if (_avatarPanelDataController == false)
            {
                Debug.LogError("AvatarPanelDataController not found!");
            }

            _profilePanelDataController = _mainMenuDataManager.ProfilePanelDataController;
            if (_profilePanelDataController == false)
            {
                Debug.LogError("ProfilePanelDataController not found!");
            }
        }

        /// <summary>
        /// Pops the previous entry from FriendSelectionHistory and reopens it. An Id of -1 means
        /// the history is empty, so the local profile opens on the avatar tab; otherwise the stored
        /// profile opens on the tab saved in ToggleIndex. The shared source is replaced first, and
        /// since LoadData receives that same token it does not replace it again.
        /// </summary>
        private async void OnClickBackProfile()
        {
            _scrollerCategories.ClearAll();
            var historyEntry = _friendSelectionHistory.Back();
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                if (historyEntry.Id == -1)
                {
                    Debug.Log("No previous history. Returning to local user's profile.");
                    await GetUserProfile("", token);
                    CurrentDataType = DataType.Avatar;
                }
                else
                {
                    // History stores ids as long values; they are turned back into strings for the
                    // fetch.
                    await GetUserProfile(historyEntry.Id.ToString(), token);
                    CurrentDataType = (DataType)historyEntry.ToggleIndex;
                }

                await LoadData(token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Fetches and stores _currentProfile, then sets _isMyProfile by comparing its UserId with
        /// the cached local player id, and sets the title and back button to match. An empty id
        /// fetches the local profile; any other id fetches by id, and the first time also fetches
        /// the local profile, without forcing a refresh, only to learn the local id. Example: with
        /// local id "42", id "42" hides the back button and shows "My Profile", while id "77" shows
        /// "&lt;NickName&gt;'s Profile" and the back button.
        /// </summary>
        private async Task GetUserProfile(string profileId = "", CancellationToken cancellationToken = default, bool forceRefresh = false)
        {
            if (string.IsNullOrEmpty(profileId))
            {
                var localProfile = await _profileServiceClient.GetProfile(forceRefresh, cancellationToken);
                if (string.IsNullOrEmpty(_localPlayerId))
                {
                    _localPlayerId = localProfile.UserId;
                }

                _currentProfile = localProfile;
            }
            else
            {
                var fetchedProfile = await _profileServiceClient.GetProfileByID(profileId, forceRefresh, cancellationToken);

                if (string.IsNullOrEmpty(_localPlayerId))
                {
                    var localProfile = await _profileServiceClient.GetProfile(false, cancellationToken);
                    _localPlayerId = localProfile.UserId;
                }

                _currentProfile = fetchedProfile.Data;
            }

            if(!string.IsNullOrEmpty(_localPlayerId) && _currentProfile.UserId == _localPlayerId)
            {
                _isMyProfile = true;
                _btnBackProfile.gameObject.SetActive(false);
                _textTitlePanel.text = "My Profile";
            }
            else
            {
                _isMyProfile = false;
                _btnBackProfile.gameObject.SetActive(true);
                _textTitlePanel.text = _currentProfile.NickName + "'s Profile";
            }
        }

        /// <summary>
        /// Leaves the expanded view and rebuilds the previews for the profile on screen through the
        /// full initial path, block checks included. The fresh shared token cancels any reload in
        /// progress. If _currentProfile is null the id is null and the local profile loads.
        /// </summary>
        private void OnClickBackToCategories()
        {
            if (_scrollerCategoryList == null)
            {
                return;
            }

            ForceClearScroller(_scrollerCategories);
            ForceClearScroller(_scrollerCategoryList);

            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            _isShowingCategoryList = false;
            _categoriesProfileData.Clear();
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            _ = LoadInitialProfileDataAsync(_currentProfile?.UserId, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Rebuilds the main scroller for _currentProfile and the current tab: shows the loading
        /// popup, hides both detail windows, re-fetches the profile with forceRefresh, then fills
        /// _categoriesProfileData with a header row followed by the tab's category rows.
        /// _currentProfile must be set. Cancellation surfaces as OperationCanceledException to the
        /// caller; the sites that discard the task with `_ =` never observe it.
        /// </summary>
        public async Task LoadData(CancellationToken cancellationToken = default)
        {
            ShowLoading();
            await _windowManager.Hide<WorldDetailWindow>();
            await _windowManager.Hide<AvatarDetailWindow>();

            cancellationToken.ThrowIfCancellationRequested();
            await GetUserProfile(_currentProfile.UserId, cancellationToken, forceRefresh: true);
            cancellationToken.ThrowIfCancellationRequested();

            // Replacing the shared source cancels any other LoadData still running, unless the
            // caller's token already comes from it. The linked token also honours the caller's
            // token, so either side can stop this load.
            if (_cancellationTokenSource == null || _cancellationTokenSource.Token != cancellationToken)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
            }

            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            var token = linkedCts.Token;

            // The rows are rebuilt, so a stored selection index would point into rows that no
            // longer exist.
            _lastSelectedDataIndex = -1;
            _categoriesProfileData.Clear();
            // The header goes in first so it is data index 0; the tab loaders append their rows
            // after it.
            _categoriesProfileData.Insert(0, new ProfileHeaderGridData());
            await LoadCurrentTabData(token);

            token.ThrowIfCancellationRequested();

            // The delegate is set again because ForceClearScroller nulls it.
            _scrollerCategories.Delegate = this;
            _scrollerCategories.ReloadData();

            ShowLoading(false);
        }

        /// <summary>
        /// Shows only the blocked header row for _currentProfile, with no tab data; GetCellViewSize
        /// gives that row 478 units. Token handling matches LoadData, but the profile is fetched
        /// without forceRefresh and the detail windows are not hidden.
        /// </summary>
        private async Task LoadDataProfileBlocked(CancellationToken cancellationToken = default)
        {
            ShowLoading();
            await GetUserProfile(_currentProfile.UserId, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (_cancellationTokenSource == null || _cancellationTokenSource.Token != cancellationToken)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
            }

            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            var token = linkedCts.Token;

            _lastSelectedDataIndex = -1;
            _categoriesProfileData.Clear();
            _categoriesProfileData.Insert(0, new ProfileHeaderBlockedGridData());

            token.ThrowIfCancellationRequested();
            _scrollerCategories.Delegate = this;
            _scrollerCategories.ReloadData();
            ShowLoading(false);
        }

        /// <summary>
        /// Same as LoadDataProfileBlocked but with the blocked-user header, whose cell sends any
        /// action to HandlerProfileHeaderBlockedUserAction.
        /// </summary>
        private async Task LoadDataProfileBlockedUser(CancellationToken cancellationToken = default)
        {
            ShowLoading();
            await GetUserProfile(_currentProfile.UserId, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            if (_cancellationTokenSource == null || _cancellationTokenSource.Token != cancellationToken)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
            }

            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            var token = linkedCts.Token;

            _lastSelectedDataIndex = -1;
            _categoriesProfileData.Clear();
            _categoriesProfileData.Insert(0, new ProfileHeaderBlockedUserGridData());

            token.ThrowIfCancellationRequested();
            _scrollerCategories.Delegate = this;
            _scrollerCategories.ReloadData();
            ShowLoading(false);
        }

        /// <summary>
        /// Dispatches on CurrentDataType. Group has no case, so that tab ends with the header row
        /// alone.
        /// </summary>
        private async Task LoadCurrentTabData(CancellationToken cancellationToken = default)
        {
            switch (CurrentDataType)
            {
                case DataType.World:
                    await LoadWorldTabData(cancellationToken);
                    break;
                case DataType.Avatar:
                    await LoadAvatarTabData(cancellationToken);
                    break;
                case DataType.Friend:
                    await LoadFriendTabData(cancellationToken);
                    break;
            }
        }

        private async Task LoadWorldTabData(CancellationToken cancellationToken = default)
        {
            await SetupWorldCategoriesData(cancellationToken);
        }

        /// <summary>
        /// The own profile passes a null user id, any other profile its UserId. The callback passed
        /// in receives a category name with fresh data, which OnAvatarCategoryRevalidated uses to
        /// patch the rows added here.
        /// </summary>
        private async Task LoadAvatarTabData(CancellationToken cancellationToken = default)
        {
            List<ProfileAvatarGridData> profileAvatarGridData = null;

            if (_isMyProfile)
            {
                profileAvatarGridData = await _profilePanelDataController.GetProfileAvatarsAsync(null, false, OnAvatarCategoryRevalidated, cancellationToken);
            }
            else
            {
                var userId = _currentProfile.UserId;
                profileAvatarGridData = await _profilePanelDataController.GetProfileAvatarsAsync(userId, false, OnAvatarCategoryRevalidated, cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
            _categoriesProfileData.AddRange(profileAvatarGridData);
        }

        /// <summary>
        /// A null result leaves only the header row. The revalidation callback works as on the
        /// avatar tab.
        /// </summary>
        private async Task LoadFriendTabData(CancellationToken cancellationToken = default)
        {
            var profileFriendGridData = await _profilePanelDataController.GetListFriendTabProfile(_isMyProfile, _currentProfile.UserId, OnFriendCategoryRevalidated, cancellationToken);
            if (profileFriendGridData == null)
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();
            _categoriesProfileData.AddRange(profileFriendGridData);
        }

        /// <summary>
        /// Opens a profile: fetches it, then, for another user's id, checks the two block states in
        /// order and loads the matching header-only view, or falls through to LoadData. A null or
        /// empty id skips the checks and loads the local profile. Each check is its own
        /// CheckProfileBlockAsync call.
        /// </summary>
        private async Task LoadInitialProfileDataAsync(string userId = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Task.Yield makes the rest run as a continuation, so the caller, the init coroutine
            // or a button handler, gets control back before any fetch begins.
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();

            await GetUserProfile(userId, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Only logged; the load carries on with whatever profile came back.
            if (!string.IsNullOrEmpty(userId) && _currentProfile != null && _currentProfile.UserId != userId)
            {
                Debug.LogError($"[ProfilePanel] LoadInitialProfileDataAsync: CRITICAL MISMATCH! Requested userId = '{userId}', but loaded profile userId = '{_currentProfile.UserId}'");
            }

            if (!string.IsNullOrEmpty(userId))
            {
                var isProfileSelectionBlocked = await CheckProfileSelectionBlockedAsync(userId);
                cancellationToken.ThrowIfCancellationRequested();

                if (isProfileSelectionBlocked)
                {
                    await LoadDataProfileBlocked(cancellationToken);
                    return;
                }

                var isProfileSelectionBlockedUser = await CheckProfileSelectionBlockedUserAsync(userId);
                cancellationToken.ThrowIfCancellationRequested();

                if (isProfileSelectionBlockedUser)
                {
                    await LoadDataProfileBlockedUser(cancellationToken);
                    return;
                }

                await LoadData(cancellationToken);
            }
            else
            {
                await LoadData(cancellationToken);
            }
        }

        /// <summary>
        /// Fetches the first six worlds (page 0) of the three world categories at once and appends
        /// one preview row per category. WhenAll returns results in input order, so rows follow the
        /// categories array. The fetches get no token, so cancellation only takes effect after all
        /// three finish.
        /// </summary>
        private async Task SetupWorldCategoriesData(CancellationToken cancellationToken = default)
        {
            var categories = new[] { "Created Worlds", "Recently Join Worlds", "Favorite Worlds" };

            // Chosen once per call: the own profile uses the local lists, any other profile the
            // by-user-id lists for _currentProfile.UserId.
            Func<string, Task<List<WorldData>>> getWorldsFunc = _isMyProfile
                ? (category) => _worldPanelDataController.GetWorldTemplatesForCategory(category, 6, 0, null, default)
                : (category) => _worldPanelDataController.GetWorldTemplatesForCategoryByUserId(_currentProfile.UserId, category, 6, 0, null, default);

            cancellationToken.ThrowIfCancellationRequested();

            var worldTasks = categories.Select(async category =>
            {
                var worldsData = await getWorldsFunc(category);

                var worldGridDataList = _worldPanelDataController.ConvertToWorldGridDataList(worldsData);

                return new ProfileWorldGridData(category, worldGridDataList);
            });

            var worldCategoriesData = await UniTask.WhenAll(worldTasks);

            cancellationToken.ThrowIfCancellationRequested();

            _categoriesProfileData.AddRange(worldCategoriesData);
        }

        /// <summary>
        /// Main scroller: one cell per entry of _categoriesProfileData. Expanded list: rows of
        /// CellsPerRow items rounded up, plus one loading row while _hasMoreData is true. Example:
        /// 13 avatars give CeilToInt(13 / 6f) = 3 rows, or 4 cells while more data is expected.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (scroller == _scrollerCategories)
            {
                return _categoriesProfileData.Count;
            }

            if (scroller == _scrollerCategoryList)
            {
                var cellCount = 0;

                switch (CurrentDataType)
                {
                    case DataType.World:
                        cellCount = Mathf.CeilToInt((float)_categoryListWorldProfileData.Count / CellsPerRow);
                        break;

                    case DataType.Avatar:
                        cellCount = Mathf.CeilToInt((float)_categoryListAvatarProfileData.Count / CellsPerRow);
                        break;

                    case DataType.Friend:
                        cellCount = Mathf.CeilToInt((float)_categoryListProfileData.Count / CellsPerRow);
                        break;
                    default:
                        break;
                }

                if (_hasMoreData) cellCount += 1;

                return cellCount;
            }

            return 0;
        }

        /// <summary>
        /// Headers are 378 units high, blocked and blocked-user headers 478, every other row of
        /// either scroller _cellViewSize. An out-of-range index is logged and gets the default
        /// height.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            if (scroller == _scrollerCategories)
            {
                if (dataIndex < 0 || dataIndex >= _categoriesProfileData.Count)
                {
                    Debug.LogError($"GetCellViewSize: dataIndex {dataIndex} is out of range for _categoriesProfileData (Count: {_categoriesProfileData.Count}). Returning default size.");
                    return _cellViewSize;
                }

                if (_categoriesProfileData[dataIndex] is ProfileHeaderGridData)
                {
                    return 378;
                }

                if (_categoriesProfileData[dataIndex] is ProfileHeaderBlockedGridData ||
                    _categoriesProfileData[dataIndex] is ProfileHeaderBlockedUserGridData)
                {
                    return 478;
                }
            }
            return _cellViewSize;
        }

        /// <summary>
        /// Routes header buttons to FriendActionController with the header view model, except Join,
        /// which only needs the shown user's current world id. Actions without a case, such as
        /// Details, are ignored. The panel reacts to the outcome through OnFriendActionComplete,
        /// subscribed in SubscribeToEvents.
        /// </summary>
        private void HandlerProfileHeaderAction(ProfileHeaderViewModel profileHeaderViewModel, FriendActionType friendActionType)
        {
            switch (friendActionType)
            {
                case FriendActionType.AddFriend:
                    _friendActionController.ProcessAddFriend(profileHeaderViewModel);
                    break;
                case FriendActionType.UnFriend:
                    _friendActionController.ProcessUnfriend(profileHeaderViewModel);
                    break;
                case FriendActionType.Accept:
                    _friendActionController.ProcessAcceptFriendRequest(profileHeaderViewModel);
                    break;
                case FriendActionType.Reject:
                    _friendActionController.ProcessRejectFriendRequest(profileHeaderViewModel);
                    break;
                case FriendActionType.Block:
                    _friendActionController.ProcessBlockUser(profileHeaderViewModel);
                    break;
                case FriendActionType.UnBlock:
                    _friendActionController.ProcessUnBlockUser(profileHeaderViewModel);
                    break;
                case FriendActionType.Cancel:
                    _friendActionController.ProcessCancelFriendRequest(profileHeaderViewModel);
                    break;
                case FriendActionType.Follow:
                    _friendActionController.ProcessFollowUser(profileHeaderViewModel);
                    break;
                case FriendActionType.Unfollow:
                    _friendActionController.ProcessUnfollowUser(profileHeaderViewModel);
                    break;
                case FriendActionType.Join:
                    _friendActionController.ProcessJoinToWorld(profileHeaderViewModel.CurrentWorldId);
                    break;
            }
        }


        /// <summary>
        /// Same routing for the buttons on friend rows in the friend previews, using the row's view
        /// model. Block and unblock go to the friend-specific methods, and Details opens the
        /// friend's profile in this panel instead of calling the controller.
        /// </summary>
        private void HandleFriendAction(FriendItemViewModel viewModel, FriendActionType actionType)
        {
            switch (actionType)
            {
                case FriendActionType.AddFriend:
                    _friendActionController.ProcessAddFriend(viewModel);
                    break;
                case FriendActionType.Accept:
                    _friendActionController.ProcessAcceptFriendRequest(viewModel);
                    break;
                case FriendActionType.Reject:
                    _friendActionController.ProcessRejectFriendRequest(viewModel);
                    break;
                case FriendActionType.Block:
                    _friendActionController.ProcessBlockFriend(viewModel);
                    break;
                case FriendActionType.UnBlock:
                    _friendActionController.ProcessUnblockFriend(viewModel);
                    break;
                case FriendActionType.UnFriend:
                    _friendActionController.ProcessUnfriend(viewModel);
                    break;
                case FriendActionType.Unfollow:
                    _friendActionController.ProcessUnfollowUser(viewModel);
                    break;
                case FriendActionType.Details:
                    ViewDetailUserProfile(viewModel);
                    break;
                case FriendActionType.Cancel:
                    _friendActionController.ProcessCancelFriendRequest(viewModel);
                    break;
                case FriendActionType.Join:
                    _friendActionController.ProcessJoinToWorld(viewModel.WorldIdOnlineFriend);
                    break;
            }
        }


        /// <summary>
        /// A successful action that returns no profile reloads the current profile and tab; one
        /// that returns a profile clears both scrollers and opens that profile through the full
        /// initial path, block checks included. A failed action changes nothing. Both loads start
        /// with default tokens, so LoadData replaces the shared source and cancels any other
        /// reload.
        /// </summary>
        private void OnFriendActionComplete(bool success, ProfileData data)
        {
            if (success && data == null)
            {
                _ = LoadData();
            }
            else if (success && data != null)
            {
                ForceClearScroller(_scrollerCategories);
                ForceClearScroller(_scrollerCategoryList);
                _ = LoadInitialProfileDataAsync(data.UserId);
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            if (scroller == _scrollerCategories)
            {
                return GetCellViewForCategories(scroller, dataIndex);
            }

            if (scroller == _scrollerCategoryList)
            {
                return GetCellViewForCategoryList(scroller, dataIndex);
            }

            return null;
        }

        /// <summary>
        /// Picks the cell prefab by the row's data type; the switch tests types top to bottom and
        /// the first match wins. Preview rows get startIndex = dataIndex * CellsPerRow as the base
        /// of their items' flat indexes: row 2 numbers its items 12 to 17, which CalculateIndices
        /// later divides back into row 2. Unknown types give null.
        /// </summary>
        private EnhancedScrollerCellView GetCellViewForCategories(EnhancedScroller scroller, int dataIndex)
        {
            var itemData = _categoriesProfileData[dataIndex];
            var startIndex = dataIndex * CellsPerRow;

            return itemData switch
            {
                ProfileHeaderBlockedGridData headerBlockedData => SetupHeaderBlockedCellView(scroller, headerBlockedData),
                ProfileHeaderBlockedUserGridData headerBlockedUserData => SetupHeaderBlockedUserCellView(scroller, headerBlockedUserData),
                ProfileHeaderGridData headerData => SetupHeaderCellView(scroller, headerData),
                ProfileAvatarGridData avatarData => SetupAvatarCategoryCellView(scroller, avatarData, startIndex),
                ProfileWorldGridData worldData => SetupWorldCategoryCellView(scroller, worldData, startIndex),
                ProfileFriendGridData friendData => SetupFriendCategoryCellView(scroller, friendData, startIndex),
                _ => null
            };
        }

        private EnhancedScrollerCellView SetupHeaderBlockedCellView(EnhancedScroller scroller, ProfileHeaderBlockedGridData headerData)
        {
            // The grid data only marks the row; the cell is filled from _currentProfile.
            var cellView = scroller.GetCellView(_headerBlockedCellViewPrefab) as ProfileHeaderBlockedCellView;
            if (cellView == null) return cellView;

            cellView.SetData(_currentProfile);

            return cellView;
        }

        private EnhancedScrollerCellView SetupHeaderBlockedUserCellView(EnhancedScroller scroller, ProfileHeaderBlockedUserGridData headerData)
        {
            var cellView = scroller.GetCellView(_headerBlockedUserCellViewPrefab) as ProfileHeaderBlockedUserCellView;
            if (cellView == null) return cellView;

            // Removing before adding keeps a recycled cell view from calling the handler twice.
            cellView.OnActionTriggered -= HandlerProfileHeaderBlockedUserAction;

            cellView.SetData(_currentProfile);

            cellView.OnActionTriggered += HandlerProfileHeaderBlockedUserAction;

            return cellView;
        }

        /// <summary>
        /// Any action from the blocked-user header unblocks; the action type is not checked.
        /// </summary>
        private void HandlerProfileHeaderBlockedUserAction(ProfileData data, FriendActionType type)
        {
            _friendActionController.ProcessUnBlockUser(data);
        }

        /// <summary>
        /// Keeps the header cell view in _profileHeaderCellView so invite notifications and
        /// UnsubscribeFromEvents can reach it. Every handler is removed before being added, since
        /// the scroller may hand back a recycled view that is already subscribed. SetTabState runs
        /// while OnTabSelected is unhooked, so any event it raises does not reach
        /// LoadDataProfileForTab.
        /// </summary>
        private EnhancedScrollerCellView SetupHeaderCellView(EnhancedScroller scroller, ProfileHeaderGridData headerData)
        {
            var cellView = scroller.GetCellView(_headerCellViewPrefab) as ProfileHeaderCellView;
            _profileHeaderCellView = cellView;
            if (cellView == null) return cellView;

            cellView.OnTabSelected -= LoadDataProfileForTab;
            cellView.OnEditProfile -= EditProfileListener;
            if (cellView.ProfileHeaderViewModel != null)
            {
                cellView.ProfileHeaderViewModel.OnActionTriggered -= HandlerProfileHeaderAction;
            }

            cellView.SetTabState((int)CurrentDataType);
            cellView.OnTabSelected += LoadDataProfileForTab;
            cellView.OnEditProfile += EditProfileListener;
            if (cellView.ProfileHeaderViewModel != null)
            {
                cellView.ProfileHeaderViewModel.OnActionTriggered += HandlerProfileHeaderAction;
            }

            if (_isMyProfile)
            {
                cellView.SetData(_currentProfile, true);
            }
            else
            {
                cellView.SetData(_currentProfile, false);
                if (cellView.ProfileHeaderViewModel != null && !string.IsNullOrEmpty(_headerInvitationId))
                {
                    cellView.ProfileHeaderViewModel.InvitationId = _headerInvitationId;
                }
            }

            return cellView;
        }

        /// <summary>
        /// Fills an avatar preview row. The dataIndex parameter receives the start index computed
        /// by the caller, which the row uses for its items' flat indexes, and CellViewSelected
        /// handles selection. Each row cell's CurrentAvatarUsed is rehooked with remove-then-add,
        /// so a recycled row cell keeps exactly one OnAvatarUsed subscription.
        /// </summary>
        private EnhancedScrollerCellView SetupAvatarCategoryCellView(EnhancedScroller scroller,
            ProfileAvatarGridData avatarData, int dataIndex)
        {
            var cellView = scroller.GetCellView(_avatarCategoriesCellViewPrefab) as AvatarCategoriesCellView;
            if (cellView == null) return null;

            cellView.SetData(avatarData, dataIndex, CellViewSelected);
            cellView.OnShowAllClicked = OnShowAllClicked;
            cellView.name = "[AvatarTab] " + avatarData.categoryName;

            foreach (var rowCellView in cellView.rowCellViews)
            {
                if (rowCellView != null)
                {
                    rowCellView.CurrentAvatarUsed -= OnAvatarUsed;
                    rowCellView.CurrentAvatarUsed += OnAvatarUsed;
                }
            }

            return cellView;
        }

        /// <summary>
        /// After an avatar is used, refreshes what is on screen: the expanded avatar list reloads
        /// from page 1 when it is showing, otherwise LoadData rebuilds the whole profile.
        /// </summary>
        private void OnAvatarUsed(AvatarVersionsResponse response)
        {
            if (_isShowingCategoryList && CurrentDataType == DataType.Avatar)
            {
                ReloadScrollerAvatarCategoryList();
            }
            else
            {
                _ = LoadData();
            }
        }


        /// <summary>
        /// World preview rows get the same start index and selection callback, but no per-row
        /// events.
        /// </summary>
        private EnhancedScrollerCellView SetupWorldCategoryCellView(EnhancedScroller scroller,
            ProfileWorldGridData worldData, int dataIndex)
        {
            var cellView = scroller.GetCellView(_worldCategoriesCellViewPrefab) as WorldCategoriesCellView;
            if (cellView == null) return null;

            cellView.SetData(worldData, dataIndex, CellViewSelected);
            cellView.OnShowAllClicked = OnShowAllClicked;
            cellView.name = "[WorldTab] " + worldData.categoryName;

            return cellView;
        }

        /// <summary>
        /// Friend preview rows also receive HandleFriendAction for the buttons on each friend.
        /// </summary>
        private EnhancedScrollerCellView SetupFriendCategoryCellView(EnhancedScroller scroller,
            ProfileFriendGridData friendData, int dataIndex)
        {
            var cellView = scroller.GetCellView(_friendCategoriesCellViewPrefab) as FriendCategoriesCellView;
            if (cellView == null) return null;

            cellView.SetData(friendData, dataIndex, CellViewSelected, HandleFriendAction);
            cellView.OnShowAllClicked = OnShowAllClicked;
            cellView.name = "[FriendTab] " + friendData.categoryName;
            return cellView;
        }

        /// <summary>
        /// Row dataIndex shows items dataIndex*6 to dataIndex*6+5 of the current tab's flat list;
        /// the cell view reads them from the whole list given the start index. The row count is
        /// recomputed as in GetNumberOfCells, and the index equal to it is the loading row.
        /// Example: 13 items with more data expected give item rows 0 to 2 and the loading row 3.
        /// </summary>
        private EnhancedScrollerCellView
            GetCellViewForCategoryList(EnhancedScroller scroller,
                int dataIndex)
        {
            int numberOfCells = 0;

            switch (CurrentDataType)
            {
                case DataType.World:
                    numberOfCells = Mathf.CeilToInt((float)_categoryListWorldProfileData.Count / CellsPerRow);
                    break;
                case DataType.Avatar:
                    numberOfCells = Mathf.CeilToInt((float)_categoryListAvatarProfileData.Count / CellsPerRow);
                    break;
                case DataType.Friend:
                    numberOfCells = Mathf.CeilToInt((float)_categoryListProfileData.Count / CellsPerRow);
                    break;
                default:
                    break;
            }

            // Check if loading cell
            if (_hasMoreData && dataIndex == numberOfCells)
            {
                return scroller.GetCellView(loadingCellViewPrefab);
            }

            EnhancedScrollerCellView cellView = null;
            int startIndex = dataIndex * CellsPerRow;

            switch (CurrentDataType)
            {
                case DataType.Avatar:
                    var cellAvatarListView = scroller.GetCellView(_avatarCategoryListCellViewPrefab) as AvatarCategoryListCellView;
                    if (cellAvatarListView == null) return null;
                    cellAvatarListView.SetData(_categoryListAvatarProfileData, startIndex, ItemCellViewSelected);
                    foreach (var rowCellView in cellAvatarListView.rowCellViews)
                    {
                        rowCellView.CurrentAvatarUsed -= OnAvatarUsed;
                        rowCellView.CurrentAvatarUsed += OnAvatarUsed;
                    }

                    cellView = cellAvatarListView;
                    break;

                case DataType.World:
                    var cellWorldListView = scroller.GetCellView(_worldCategoryListCellViewPrefab) as WorldCategoryListCellView;
                    if (cellWorldListView == null) return null;
                    cellWorldListView.SetData(_categoryListWorldProfileData, startIndex, ItemCellViewSelected);
                    cellView = cellWorldListView;
                    break;

                case DataType.Friend:
                    var cellFriendListView = scroller.GetCellView(_profileCategoryListCellViewPrefab) as FriendCategoryListCellView;
                    if (cellFriendListView == null) return null;
                    cellFriendListView.SetData(_categoryListProfileData, startIndex, ItemCellViewSelected);
                    cellView = cellFriendListView;
                    break;
                default:
                    break;
            }

            return cellView;
        }

        /// <summary>
        /// Picking a friend in the expanded friend list leaves the list, stores the profile on
        /// screen and its tab in FriendSelectionHistory for the back button, then opens the
        /// friend's profile with the same block checks as LoadInitialProfileDataAsync.
        /// _currentProfile.UserId must parse as a long. The loads run without tokens.
        /// </summary>
        private async void ItemCellViewSelected(FriendItemRowCellView rowCellView)
        {
            ForceClearScroller(_scrollerCategories);
            ForceClearScroller(_scrollerCategoryList);
            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            _isShowingCategoryList = false;
            _categoriesProfileData.Clear();

            var newProfileId = rowCellView.FriendItemViewModel.FriendId.ToString();
            var historyEntry = new FriendSelectionHistory.HistoryEntry()
            {
                Id = long.Parse(_currentProfile.UserId),
                ToggleIndex = (int)CurrentDataType,
                State = FriendSelectionHistory.PanelState.Categories,
                CaterogiesTypeValue = string.Empty
            };
            _friendSelectionHistory.StoreHistory(historyEntry);

            _profileIdGridItemSelected = newProfileId;
            _textTitlePanel.text = rowCellView.FriendItemViewModel.Name + "'s Profile";

            // The title was set before the fetch; GetUserProfile rewrites it from the fetched
            // nickname.
            await GetUserProfile(rowCellView.FriendItemViewModel.FriendId.ToString());

            if (await CheckProfileSelectionBlockedAsync(newProfileId))
            {
                _ = LoadDataProfileBlocked();
                return;
            }

            if (await CheckProfileSelectionBlockedUserAsync(newProfileId))
            {
                _ = LoadDataProfileBlockedUser();
                return;
            }

            _ = LoadData();
        }

        /// <summary>
        /// Opens the edit panel and listens for its change event; UnsubscribeFromEvents removes the
        /// listener.
        /// </summary>
        private void EditProfileListener()
        {
            _profileEdit.gameObject.SetActive(true);
            _profileEdit.OnProfileDataChanged += OnListenerEditProfileChanged;
        }

        /// <summary>
        /// Only a confirmed change reloads. LoadData re-fetches the profile with forceRefresh, so
        /// the edited fields appear.
        /// </summary>
        private void OnListenerEditProfileChanged(bool isChanged, ProfileData profileData)
        {
            if (isChanged)
            {
                _ = LoadData();
            }
        }

        /// <summary>
        /// Details action on a friend row: stores the current profile and tab in history, then
        /// shows the friend's profile with LoadData, without the block checks the other navigation
        /// paths make.
        /// </summary>
        private async void ViewDetailUserProfile(FriendItemViewModel viewModel)
        {
            var historyEntry = new FriendSelectionHistory.HistoryEntry()
            {
                Id = long.Parse(_currentProfile.UserId),
                ToggleIndex = (int)CurrentDataType,
                State = FriendSelectionHistory.PanelState.Categories,
                CaterogiesTypeValue = string.Empty
            };
            _friendSelectionHistory.StoreHistory(historyEntry);

            _profileIdGridItemSelected = viewModel.FriendId.ToString();
            _textTitlePanel.text = viewModel.Name + "'s Profile";

            await GetUserProfile(viewModel.FriendId.ToString());

            _ = LoadData();
        }

        /// <summary>
        /// Selection in the friend previews, decided by the view model's IsSelected. When it is
        /// off, the previous selection and this entry are cleared; when it is on, the previous one
        /// is cleared and SetFriendSelection marks this one and opens that friend's profile. If
        /// CalculateIndicesFriend cannot map the cell's DataIndex to a friend preview, the click is
        /// ignored.
        /// </summary>
        private void CellViewSelected(FriendItemRowCellView cellView)
        {
            if (cellView == null || !CalculateIndicesFriend(cellView.DataIndex, out int categoryIndex, out int Index))
                return;

            if (!cellView.FriendItemViewModel.IsSelected)
            {
                DeselectPreviousFriend();
                _ = SetFriendSelection(categoryIndex, Index, false);
                _lastSelectedDataIndex = -1;
                SelectedWorld = null;
            }
            else
            {
                DeselectPreviousFriend();
                _ = SetFriendSelection(categoryIndex, Index, true);
                _lastSelectedDataIndex = cellView.DataIndex;
            }
        }

        /// <summary>
        /// Marks the entry in its preview row. On select it clears the main scroller, stores the
        /// current profile and tab in history and opens the friend's profile with LoadData. Callers
        /// discard the task, so its failures go unobserved.
        /// </summary>
        private async Task SetFriendSelection(int categoryIndex, int Index, bool isSelected)
        {
            var friendGridData = _categoriesProfileData[categoryIndex] as ProfileFriendGridData;
            var friendGridDataItem = friendGridData.friends[Index];
            friendGridDataItem.Selected = isSelected;

            if (isSelected)
            {
                ForceClearScroller(_scrollerCategories);

                var historyEntry = new FriendSelectionHistory.HistoryEntry()
                {
                    Id = long.Parse(_currentProfile.UserId),
                    ToggleIndex = (int)CurrentDataType,
                    State = FriendSelectionHistory.PanelState.Categories,
                    CaterogiesTypeValue = string.Empty
                };
                _friendSelectionHistory.StoreHistory(historyEntry);

                _profileIdGridItemSelected = friendGridDataItem.UserId;
                _textTitlePanel.text = friendGridDataItem.NickName + "'s Profile";

                await GetUserProfile(friendGridDataItem.UserId);
                _ = LoadData();
            }
        }

        /// <summary>
        /// Clears the Selected flag of the previously selected preview entry. It is skipped while
        /// the expanded list shows, because the stored index refers to preview rows, and when the
        /// index no longer maps to a friend preview.
        /// </summary>
        private void DeselectPreviousFriend()
        {
            if (_lastSelectedDataIndex < 0)
                return;

            if (_isShowingCategoryList)
                return;

            if (CalculateIndicesFriend(_lastSelectedDataIndex, out int categoryIndex, out int Index))
            {
                var friendData = _categoriesProfileData[categoryIndex] as ProfileFriendGridData;
                var friendGridData = friendData.friends[Index];
                friendGridData.Selected = false;
            }
        }

        /// <summary>
        /// Inverts the start-index scheme of GetCellViewForCategories: categoryIndex = dataIndex /
        /// 6 and Index = dataIndex % 6, so 14 gives row 2, item 2. It returns true only if that row
        /// is a friend preview with more than Index friends; row 0 is the header, so indexes 0 to 5
        /// always give false.
        /// </summary>
        private bool CalculateIndicesFriend(int dataIndex, out int categoryIndex, out int Index)
        {
            categoryIndex = -1;
            Index = -1;

            if (dataIndex < 0 || _categoriesProfileData == null)
                return false;

            categoryIndex = dataIndex / CellsPerRow;
            Index = dataIndex % CellsPerRow;

            if (categoryIndex < _categoriesProfileData.Count)
            {
                var friendData = _categoriesProfileData[categoryIndex] as ProfileFriendGridData;

                return friendData?.friends != null && Index < friendData?.friends.Count;
            }

            return false;
        }

        /// <summary>
        /// True when the block check for userIdCheck succeeds and its data's UserId equals that id.
        /// A status other than "success", missing data or any exception gives false, and the
        /// profile then loads normally.
        /// </summary>
        private async Task<bool> CheckProfileSelectionBlockedAsync(string userIdCheck)
        {
            try
            {
                var result = await _profileServiceClient.CheckProfileBlockAsync(userIdCheck);
                if (result?.Status != "success" || result.Data == null)
                {
                    return false;
                }

                return result.Data.UserId == userIdCheck;
            }
            catch (Exception e)
            {
                Debug.LogError($"[ProfileHeaderCellView] Exception checking blocked for userId: {userIdCheck}: {e.Message}");
                return false;
            }
        }


        /// <summary>
        /// Makes the same service call as CheckProfileSelectionBlockedAsync but compares BlockedId
        /// instead of UserId. Both navigation paths run it second, only after the first check
        /// returned false.
        /// </summary>
        private async Task<bool> CheckProfileSelectionBlockedUserAsync(string userIdCheck)
        {
            try
            {
                var result = await _profileServiceClient.CheckProfileBlockAsync(userIdCheck);
                if (result?.Status != "success" || result.Data == null)
                {
                    return false;
                }

                return result.Data.BlockedId == userIdCheck;
            }
            catch (Exception e)
            {
                Debug.LogError($"[ProfileHeaderCellView] Exception checking blocked for userId: {userIdCheck}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Selection in the world previews. Deselecting clears the entry and falls back to the
        /// detail window for the client's current world: the stored one if present, otherwise one
        /// fetched by CurrentWorldId; with neither, no window opens. Selecting clears the previous
        /// entry and SetWorldSelection opens the detail window for the new one.
        /// </summary>
        private async void CellViewSelected(WorldItemRowCellView cellView)
        {
            if (cellView == null || !CalculateIndicesWorld(cellView.DataIndex, out int categoryIndex, out int worldIndex))
                return;

            if (!cellView.WorldItemViewModel.IsSelected)
            {
                DeselectPreviousWorld();
                SetWorldSelection(categoryIndex, worldIndex, false);
                _lastSelectedDataIndex = -1;
                SelectedWorld = null;

                var currentWorld = _clientDataStorage.GetCurrentWorld();
                if (currentWorld != null)
                {
                    ShowWorldDetailWindow(currentWorld, null);
                }
                else if (!string.IsNullOrEmpty(_clientDataStorage.CurrentWorldId))
                {
                    var defaultWorld = await _worldServiceClient.GetWorldByID(_clientDataStorage.CurrentWorldId);
                    if (defaultWorld != null)
                    {
                        ShowWorldDetailWindow(defaultWorld, null);
                    }
                }
            }
            else
            {
                DeselectPreviousWorld();
                SetWorldSelection(categoryIndex, worldIndex, true);
                _lastSelectedDataIndex = cellView.DataIndex;
            }
        }

        /// <summary>
        /// Sets Selected on the entry and, on select, stores it in SelectedWorld and shows its
        /// details. The caller has already checked the indexes with CalculateIndicesWorld.
        /// </summary>
        private void SetWorldSelection(int categoryIndex, int worldIndex, bool isSelected)
        {
            var worldGridData = _categoriesProfileData[categoryIndex] as ProfileWorldGridData;

            var worldGrid = worldGridData.worlds[worldIndex];
            worldGrid.Selected = isSelected;
            if (isSelected)
            {
                SelectedWorld = worldGrid;

                ShowWorldDetailWindow(SelectedWorld, null);
            }
        }

        /// <summary>
        /// Each ShowWorldDetailWindow call cancels the previous call's token, and
        /// _currentRequestWorldId lets a late response for an older world be dropped.
        /// </summary>
        private CancellationTokenSource _worldDetailCts;
        private string _currentRequestWorldId;

        /// <summary>
        /// Hides the avatar window, finds the main menu screen (up to 3 tries, 100 ms apart), shows
        /// the world detail window on its right side and fills it. For "Top trending" and "Popular
        /// Worlds" a detailed world is fetched first. Every caller in this class passes null as
        /// categoryType, so here the window is always filled from worldData directly.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData, string categoryType = null)
        {
            if (worldData == null)
            {
                return;
            }

            _worldDetailCts?.Cancel();
            _worldDetailCts = new CancellationTokenSource();
            var cts = _worldDetailCts.Token;
            var worldIdRequested = worldData.WorldId;
            _currentRequestWorldId = worldIdRequested;

            try
            {
                await _windowManager.Hide<AvatarDetailWindow>();
                cts.ThrowIfCancellationRequested();

                MainMenuScreen mainMenuScreen = null;
                for (var attempt = 0; attempt < 3; attempt++)
                {
                    mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                    if (mainMenuScreen != null)
                    {
                        break;
                    }

                    Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({attempt + 1}/3)");
                    // Passing the token makes the delay end early with OperationCanceledException
                    // when a newer request arrives.
                    await Task.Delay(100, cts);
                }

                cts.ThrowIfCancellationRequested();

                if (mainMenuScreen == null)
                {
                    Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                    return;
                }

                var config = new WindowConfig()
                    .GetBuilder()
                    .WithPosition(WindowConstConfig.RightWindowTrans)
                    .WithRotation(WindowConstConfig.RightWindowRotation)
                    .WithParent(mainMenuScreen.transform)
                    .Build();

                var windowWorldDetail =
                    await _windowManager.Show<WorldDetailWindow>(parent: mainMenuScreen, config: config);

                cts.ThrowIfCancellationRequested();

                var worldDetailController = windowWorldDetail.GetComponent<WorldDetailController>();

                if (categoryType == "Top trending" || categoryType == "Popular Worlds")
                {
                    // Lazy load detailed stats before rendering!
                    var detailedWorld = await _worldServiceClient.GetWorldByID(worldData.WorldId);
                    cts.ThrowIfCancellationRequested();

                    // A newer request may have started during the fetch; its content wins and this
                    // one is dropped.
                    if (_currentRequestWorldId != worldIdRequested)
                    {
                        return;
                    }

                    if (detailedWorld != null)
                    {
                        detailedWorld.IsLikes = worldData.IsLikes;
                        detailedWorld.Likes = worldData.Likes;
                        detailedWorld.Joins = worldData.Joins;
                        worldDetailController.SetData(detailedWorld);
                        return;
                    }
                }

                worldDetailController.SetData(worldData);
            }
            catch (OperationCanceledException)
            {
                // Normal cancellation when user clicks a different world quickly
            }
            catch (Exception e)
            {
                Debug.LogError("[WorldCategories] Error showing world detail: " + e.Message);
            }
        }

        /// <summary>
        /// World counterpart of DeselectPreviousFriend, with the same skip rules.
        /// </summary>
        private void DeselectPreviousWorld()
        {
            if (_lastSelectedDataIndex < 0)
                return;

            if (_isShowingCategoryList)
                return;

            if (CalculateIndicesWorld(_lastSelectedDataIndex, out int categoryIndex, out int worldIndex))
            {
                var worldData = _categoriesProfileData[categoryIndex] as ProfileWorldGridData;
                var worldGridData = worldData.worlds[worldIndex];
                worldGridData.Selected = false;
            }
        }

        /// <summary>
        /// Same mapping as CalculateIndicesFriend, succeeding only for world preview rows that hold
        /// the item.
        /// </summary>
        private bool CalculateIndicesWorld(int dataIndex, out int categoryIndex, out int worldIndex)
        {
            categoryIndex = -1;
            worldIndex = -1;

            if (dataIndex < 0 || _categoriesProfileData == null)
                return false;

            categoryIndex = dataIndex / CellsPerRow;
            worldIndex = dataIndex % CellsPerRow;

            if (categoryIndex < _categoriesProfileData.Count)
            {
                var worldData = _categoriesProfileData[categoryIndex] as ProfileWorldGridData;

                return worldData?.worlds != null && worldIndex < worldData?.worlds.Count;
            }

            return false;
        }

        /// <summary>
        /// Selection in the avatar previews. Deselecting clears the entry and shows the detail
        /// window for the client's current avatar; selecting marks the entry, and
        /// SetAvatarSelection shows its details.
        /// </summary>
        private void CellViewSelected(AvatarItemRowCellView cellView)
        {
            if (cellView == null || !CalculateIndices(cellView.DataIndex, out int categoryIndex, out int worldIndex))
                return;
            
            if (!cellView.AvatarItemViewModel.IsSelected)
            {
                DeselectPreviousAvatar();
                SetAvatarSelection(categoryIndex, worldIndex, false);
                
                _lastSelectedDataIndex = -1;
                SelectedAvatar = null;

                ShowAvatarDetailWindow(_clientDataStorage.CurrentAvatar);
            }
            else
            {
                DeselectPreviousAvatar();
                SetAvatarSelection(categoryIndex, worldIndex, true);

                _lastSelectedDataIndex = cellView.DataIndex;
            }
        }

        /// <summary>
        /// Avatar counterpart of SetWorldSelection: marks the entry and, on select, stores it in
        /// SelectedAvatar and shows its details.
        /// </summary>
        private void SetAvatarSelection(int categoryIndex, int worldIndex, bool isSelected)
        {
            var worldGridData = _categoriesProfileData[categoryIndex] as ProfileAvatarGridData;

            var worldGrid = worldGridData.avatars[worldIndex];
            worldGrid.Selected = isSelected;
            if (isSelected)
            {
                SelectedAvatar = worldGrid;

                ShowAvatarDetailWindow(SelectedAvatar);
            }
        }

        /// <summary>
        /// Last avatar detail controller this panel subscribed to, kept so OnDisable can remove
        /// OnListenerAvatarUsedCompleted from it.
        /// </summary>
        private AvatarDetailController _activeAvatarDetailController;

        /// <summary>
        /// Hides the world window, then shows the avatar detail window on the right side of the
        /// main menu screen and initializes it with avatarData. Remove-then-add keeps one
        /// AvatarUsedCompleted subscription when the same controller is shown again. There is no
        /// retry or cancellation here, so MainMenuScreen must already be available.
        /// </summary>
        private async void ShowAvatarDetailWindow(AvatarVersionsResponse avatarData)
        {
            await _windowManager.Hide<WorldDetailWindow>();

            var config = new WindowConfig()
                .GetBuilder()
                .WithPosition(WindowConstConfig.RightWindowTrans)
                .WithRotation(WindowConstConfig.RightWindowRotation)
                .WithParent(_screenManager.GetScreen<MainMenuScreen>().transform)
                .Build();

            var windowAvatarDetail =
                await _windowManager.Show<AvatarDetailWindow>(parent: _screenManager.GetScreen<MainMenuScreen>(), config: config);

            var avatarDetailController = windowAvatarDetail.GetComponent<AvatarDetailController>();
            _activeAvatarDetailController = avatarDetailController;
            avatarDetailController.Initialize(avatarData);
            avatarDetailController.AvatarUsedCompleted -= OnListenerAvatarUsedCompleted;
            avatarDetailController.AvatarUsedCompleted += OnListenerAvatarUsedCompleted;
        }

        /// <summary>
        /// The active scroller tells which view is up: an active main scroller means the previews,
        /// rebuilt with LoadData; otherwise the expanded avatar list, reloaded from page 1.
        /// </summary>
        private void OnListenerAvatarUsedCompleted(bool obj)
        {
            if (_scrollerCategories.gameObject.activeInHierarchy)
            {
                _ = LoadData();
            }
            else
            {
                ReloadScrollerAvatarCategoryList();
            }
        }

        /// <summary>
        /// Avatar counterpart of DeselectPreviousFriend, with the same skip rules.
        /// </summary>
        private void DeselectPreviousAvatar()
        {
            if (_lastSelectedDataIndex < 0)
                return;

            if (_isShowingCategoryList)
                return;

            if (CalculateIndices(_lastSelectedDataIndex, out int categoryIndex, out int worldIndex))
            {
                var avatarData = _categoriesProfileData[categoryIndex] as ProfileAvatarGridData;
                var worldGridData = avatarData.avatars[worldIndex];
                worldGridData.Selected = false;
            }
        }

        /// <summary>
        /// Same mapping as CalculateIndicesFriend, succeeding only for avatar preview rows that
        /// hold the item.
        /// </summary>
        private bool CalculateIndices(int dataIndex, out int categoryIndex, out int worldIndex)
        {
            categoryIndex = -1;
            worldIndex = -1;

            if (dataIndex < 0 || _categoriesProfileData == null)
                return false;

            categoryIndex = dataIndex / CellsPerRow;
            worldIndex = dataIndex % CellsPerRow;

            if (categoryIndex < _categoriesProfileData.Count)
            {
                var avatarData = _categoriesProfileData[categoryIndex] as ProfileAvatarGridData;

                return avatarData?.avatars != null && worldIndex < avatarData?.avatars.Count;
            }

            return false;
        }

        /// <summary>
        /// Header tab handler. It ignores the tab already shown, indexes past the last DataType and
        /// the Group tab; otherwise it clears the main scroller, switches CurrentDataType and
        /// rebuilds with LoadData. Example: with four DataType values, index 3 is Group and index 4
        /// is out of range, so both are ignored.
        /// </summary>
        private void LoadDataProfileForTab(int tabIndex)
        {
            if (tabIndex == (int)CurrentDataType ||
                tabIndex >= Enum.GetNames(typeof(DataType)).Length) return;

            var dataType = (DataType)tabIndex;

            if (dataType == DataType.Group)
                return;

            ForceClearScroller(_scrollerCategories);

            CurrentDataType = dataType;

            _ = LoadData();
        }
        
        /// <summary>
        /// Selection in the expanded world list. DataIndex is used as the index into
        /// _categoryListWorldProfileData and at most one entry stays selected; a null cell or a
        /// deselect clears all of them. No detail window is opened from here.
        /// </summary>
        private void ItemCellViewSelected(WorldItemRowCellView cellView)
        {
            if (cellView == null)
            {
                _categoryListWorldProfileData.ForEach(data => data.Selected = false);
                return;
            }

            int selectedIndex = cellView.DataIndex;

            if (!cellView.WorldItemViewModel.IsSelected)
            {
                _categoryListWorldProfileData.ForEach(data => data.Selected = false);
            }
            else
            {
                for (int i = 0; i < _categoryListWorldProfileData.Count; i++)
                {
                    _categoryListWorldProfileData[i].Selected = selectedIndex == i;
                }
            }
        }

        /// <summary>
        /// Same selection rule for the expanded avatar list, except that a select also opens the
        /// avatar detail window.
        /// </summary>
        private void ItemCellViewSelected(AvatarItemRowCellView cellView)
        {
            if (cellView == null)
            {
                _categoryListAvatarProfileData.ForEach(data => data.Selected = false);
                return;
            }

            int selectedIndex = cellView.DataIndex;

            if (!cellView.AvatarItemViewModel.IsSelected)
            {
                _categoryListAvatarProfileData.ForEach(data => data.Selected = false);
            }
            else
            {
                for (int i = 0; i < _categoryListAvatarProfileData.Count; i++)
                {
                    _categoryListAvatarProfileData[i].Selected = selectedIndex == i;
                }

                this.ShowAvatarDetailWindow(cellView.AvatarItemViewModel.AvatarVersionsResponse);
            }
        }

        /// <summary>
        /// Opens the expanded view for one category of the current tab: resets paging (avatars
        /// count pages from 1, the others from 0), cancels any running list fetch, fills the
        /// dropdown and loads the first page. The view switches only once that page arrives, in
        /// UpdateCategoryListUI. An empty name or a missing list scroller is ignored.
        /// </summary>
        private void OnShowAllClicked(string categoryItem)
        {
            if (string.IsNullOrEmpty(categoryItem) || _scrollerCategoryList == null)
            {
                return;
            }

            ForceClearScroller(_scrollerCategories);

            _currentFullCategory = categoryItem;
            _currentPage = 0;
            if (CurrentDataType == DataType.Avatar)
            {
                _currentPage = 1;
            }

            _loadingNew = false;
            _hasMoreData = true;

            _categoryListCts?.Cancel();
            _categoryListCts?.Dispose();
            _categoryListCts = new CancellationTokenSource();

            // InitializeDropdown selects without notifying, so filling it does not fire
            // OnListenerDropdownCategoryChanged and fetch a second time.
            InitializeDropdown(categoryItem);
            GetListDataByCategory(categoryItem, _currentPage, _categoryListCts.Token);
        }

        /// <summary>
        /// Switching category in the dropdown: the option text becomes the category name, and
        /// paging restarts just as in OnShowAllClicked.
        /// </summary>
        private void OnListenerDropdownCategoryChanged(int index)
        {
            var categoryName = _dropdownCategoryList.options[index].text;

            _currentFullCategory = categoryName;
            _currentPage = 0;

            if (CurrentDataType == DataType.Avatar)
            {
                _currentPage = 1;
            }

            _loadingNew = false;
            _hasMoreData = true;

            _categoryListCts?.Cancel();
            _categoryListCts?.Dispose();
            _categoryListCts = new CancellationTokenSource();

            GetListDataByCategory(categoryName, _currentPage, _categoryListCts.Token);
        }

        /// <summary>
        /// Loads the first page of the expanded view: clears the tab's flat list, fetches 20 items,
        /// sets _hasMoreData and shows the list. On cancellation nothing is shown; any other error
        /// is logged and the list is still shown, empty and without a loading row. Being async
        /// void, it runs detached from its caller.
        /// </summary>
        private async void GetListDataByCategory(string categoryItem, int page, CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                List<WorldData> datasWorlds;
                List<AvatarVersionsResponse> datasAvatars;
                switch (CurrentDataType)
                {
                    case DataType.World:
                        _categoryListWorldProfileData.Clear();
                        if (_isMyProfile)
                        {
                            datasWorlds = await _worldPanelDataController.GetWorldTemplatesForCategory(categoryItem, 20, page);
                        }
                        else
                        {
                            datasWorlds = await _worldPanelDataController.GetWorldTemplatesForCategoryByUserId(_currentProfile.UserId, categoryItem, 20, page);
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                        if (datasWorlds != null && datasWorlds.Count > 0)
                        {
                            _categoryListWorldProfileData.AddRange(_worldPanelDataController.ConvertToWorldGridDataList(datasWorlds));

                            // A short page means the source is exhausted; a full page of 20 keeps
                            // paging on, even if the next page turns out empty.
                            if (datasWorlds.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                    case DataType.Avatar:
                        _categoryListAvatarProfileData.Clear();

                        datasAvatars = await GetAvatarsForCategoryAsync(categoryItem, page);

                        cancellationToken.ThrowIfCancellationRequested();
                        if (datasAvatars != null && datasAvatars.Count > 0)
                        {
                            _categoryListAvatarProfileData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(datasAvatars));

                            if (datasAvatars.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                    case DataType.Friend:
                        _categoryListProfileData.Clear();

                        // The friend path reads _currentFullCategory and _currentPage rather than
                        // its parameters; both callers set those fields to the same values first.
                        var datasProfile = await _profilePanelDataController.GetListProfileTabProfileByCategory(_isMyProfile, _currentProfile.UserId, _currentFullCategory, 20, _currentPage, OnFriendCategoryRevalidated, cancellationToken);

                        cancellationToken.ThrowIfCancellationRequested();
                        // The friend fetch returns preview rows; only the first row's friends make
                        // up the page.
                        if (datasProfile != null && datasProfile.Count > 0 && datasProfile[0].friends.Count > 0)
                        {
                            _categoryListProfileData.AddRange(datasProfile[0].friends);

                            if (datasProfile[0].friends.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                }

                await Task.Yield(); // force main thread sync back

                cancellationToken.ThrowIfCancellationRequested();
                UpdateCategoryListUI();
            }
            catch (OperationCanceledException)
            {
                // Cancelled gracefully
                _hasMoreData = false;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error loading category data: {ex}");
                _hasMoreData = false;
                UpdateCategoryListUI();
            }
        }

        /// <summary>
        /// One page of 20 avatars of a category: my own lists on my profile, the shown user's
        /// otherwise.
        /// </summary>
        private Task<List<AvatarVersionsResponse>> GetAvatarsForCategoryAsync(string categoryItem, int page) => _isMyProfile
            ? _avatarPanelDataController.GetAvatarTemplatesForCategoryAsync(categoryItem, page, 20)
            : _avatarPanelDataController.GetAvatarTemplatesForCategoryByUserIdAsync(_currentProfile.UserId, categoryItem, page, 20);

        /// <summary>
        /// Reloads the expanded avatar list from page 1 for _currentFullCategory, replacing any
        /// earlier pages, so paging starts over. Does nothing before a category has been opened.
        /// </summary>
        private async void ReloadScrollerAvatarCategoryList()
        {
            if (string.IsNullOrEmpty(_currentFullCategory))
                return;

            _currentPage = 1;
            _loadingNew = false;
            _hasMoreData = true;

            // Cancel any in-flight category-list load and start a fresh one.
            _categoryListCts?.Cancel();
            _categoryListCts?.Dispose();
            _categoryListCts = new CancellationTokenSource();
            var token = _categoryListCts.Token;

            // Cleared before the await, so the list stays empty until the page arrives.
            _categoryListAvatarProfileData.Clear();

            try
            {
                var datas = await GetAvatarsForCategoryAsync(_currentFullCategory, _currentPage);
                token.ThrowIfCancellationRequested();

                if (datas != null && datas.Count > 0)
                {
                    _categoryListAvatarProfileData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(datas));
                    if (datas.Count < 20)
                        _hasMoreData = false;
                }
                else
                {
                    _hasMoreData = false;
                }

                _scrollerCategoryList.ReloadData();
            }
            catch (OperationCanceledException)
            {
                // Cancelled gracefully
            }
        }

        /// <summary>
        /// Paging trigger for the expanded list: when the normalized position reaches 0.98 and no
        /// fetch is running, it moves to the next page and appends it. It returns early unless the
        /// list is showing, a category is set and more data is expected.
        /// </summary>
        private async void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            if (!_isShowingCategoryList || string.IsNullOrEmpty(_currentFullCategory) || !_hasMoreData) return;

            if (scroller.NormalizedScrollPosition >= 0.98f && !_loadingNew)
            {
                _loadingNew = true;
                _currentPage++;
                // ??= only creates a source when none exists, so this fetch is still cancelled by
                // the next category switch.
                _categoryListCts ??= new CancellationTokenSource();
                await LoadMoreDataAsync(_categoryListCts.Token);
            }
        }

        /// <summary>
        /// Fetches page _currentPage of the open category and appends it to the tab's flat list,
        /// with the same 20-item end rule as the first page. Cancellation unlocks paging and
        /// returns without touching the UI; other errors are logged, stop paging and still reload.
        /// The reload jumps to the top, and AdjustScrollPosition restores the old position a frame
        /// later.
        /// </summary>
        private async Task LoadMoreDataAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                List<WorldData> datas;
                List<AvatarVersionsResponse> datasAvatars;
                List<ProfileFriendGridData> datasFriendGrids;
                switch (CurrentDataType)
                {
                    case DataType.World:
                        if (_isMyProfile)
                        {
                            datas = await _worldPanelDataController.GetWorldTemplatesForCategory(_currentFullCategory, 20, _currentPage);
                        }
                        else
                        {
                            datas = await _worldPanelDataController.GetWorldTemplatesForCategoryByUserId(_currentProfile.UserId, _currentFullCategory, 20, _currentPage);
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                        if (datas != null && datas.Count > 0)
                        {
                            _categoryListWorldProfileData.AddRange(_worldPanelDataController.ConvertToWorldGridDataList(datas));

                            if (datas.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                    case DataType.Avatar:
                        datasAvatars = await GetAvatarsForCategoryAsync(_currentFullCategory, _currentPage);

                        cancellationToken.ThrowIfCancellationRequested();
                        if (datasAvatars != null && datasAvatars.Count > 0)
                        {
                            _categoryListAvatarProfileData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(datasAvatars));

                            if (datasAvatars.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                    case DataType.Friend:
                        datasFriendGrids = await _profilePanelDataController.GetListProfileTabProfileByCategory(_isMyProfile, _currentProfile.UserId, _currentFullCategory, 20, _currentPage, OnFriendCategoryRevalidated, cancellationToken);

                        cancellationToken.ThrowIfCancellationRequested();
                        if (datasFriendGrids != null && datasFriendGrids.Count > 0 && datasFriendGrids[0].friends.Count > 0)
                        {
                            _categoryListProfileData.AddRange(datasFriendGrids[0].friends);

                            if (datasFriendGrids[0].friends.Count < 20)
                                _hasMoreData = false;
                        }
                        else
                        {
                            _hasMoreData = false;
                        }

                        break;
                }
            }
            catch (OperationCanceledException)
            {
                _hasMoreData = false;
                _loadingNew = false; // Guarantee unlock
                return; // Abort UI update
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error loading more category data: {ex}");
                _hasMoreData = false;
            }

            float prevScrollPos = _scrollerCategoryList.ScrollPosition;

            _scrollerCategoryList.ReloadData(0);
            StartCoroutine(AdjustScrollPosition(prevScrollPos));

            _loadingNew = false;
        }

        /// <summary>
        /// The position is restored one frame later, after ReloadData(0) has laid out the new rows.
        /// </summary>
        private IEnumerator AdjustScrollPosition(float previousPosition)
        {
            yield return null;

            _scrollerCategoryList.ScrollPosition = previousPosition;
        }

        /// <summary>
        /// Switches to the expanded view and reloads the list scroller. The delegate is set before
        /// ReloadData because ForceClearScroller nulls it, and the scroll callback set afterwards
        /// is what lets ScrollerScrolled page.
        /// </summary>
        private void UpdateCategoryListUI()
        {
            _isShowingCategoryList = true;
            _containerCategories.gameObject.SetActive(false);
            _containerCategoriesList.gameObject.SetActive(true);

            _scrollerCategoryList.Delegate = this;
            _scrollerCategoryList.ReloadData();
            _scrollerCategoryList.scrollerScrolled = ScrollerScrolled;

            if (_currentProfile != null)
            {
                if (_isMyProfile)
                {
                    _textTitleCategoryPanel.text = "My Profile";
                }
                else
                {
                    _textTitleCategoryPanel.text = _currentProfile.NickName + "'s Profile";
                }
            }
        }

        /// <summary>
        /// Fills the dropdown with the current tab's categories; the friend tab offers "Request
        /// Received" only on the own profile. The entry matching categoryName is selected without
        /// notifying, or the first entry if none matches; the fetch uses categoryName either way.
        /// </summary>
        private void InitializeDropdown(string categoryName = "")
        {
            _dropdownCategoryList.ClearOptions();
            var datas = new List<string>();
            datas.Clear();

            switch (CurrentDataType)
            {
                case DataType.World:
                    datas = new List<string>() { "Created Worlds", "Recently Join Worlds", "Favorite Worlds" };
                    break;
                case DataType.Avatar:
                    datas = new List<string>() { "Favorite Avatars", "Recently Avatars" };
                    break;
                case DataType.Friend:

                    if (_isMyProfile)
                    {
                        datas = new List<string>() { "Friends", "Following", "Follower", "Request Received" };
                    }
                    else
                    {
                        datas = new List<string>() { "Friends", "Following", "Follower" };
                    }

                    break;
            }

            _dropdownCategoryList.AddOptions(datas);

            var currentDropdownName = _dropdownCategoryList.options.FindIndex(option => option.text == categoryName);
            if (currentDropdownName >= 0)
            {
                _dropdownCategoryList.SetValueWithoutNotify(currentDropdownName);
            }
            else
            {
                _dropdownCategoryList.SetValueWithoutNotify(0);
            }
        }

        /// <summary>
        /// Tears the panel down so the next OnEnable starts from scratch: empties both scrollers,
        /// drops all subscriptions and the paging callback, cancels profile and list loads, forgets
        /// cached data, selections and pending ids, stops initialization and hides the edit panel.
        /// Loads holding one of the cancelled tokens stop at their next check.
        /// </summary>
        private void OnDisable()
        {
            ForceClearScroller(_scrollerCategories);
            ForceClearScroller(_scrollerCategoryList);

            UnsubscribeFromEvents();

            if (_scrollerCategoryList != null)
            {
                _scrollerCategoryList.scrollerScrolled = null;
            }


            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;

            _categoryListCts?.Cancel();
            _categoryListCts?.Dispose();
            _categoryListCts = null;

            if (_activeAvatarDetailController != null)
            {
                _activeAvatarDetailController.AvatarUsedCompleted -= OnListenerAvatarUsedCompleted;
                _activeAvatarDetailController = null;
            }

            _categoriesProfileData.Clear();
            _categoryListAvatarProfileData.Clear();
            _categoryListWorldProfileData.Clear();
            _categoryListProfileData.Clear();
            
            SelectedAvatar = null;
            SelectedWorld = null;

            _currentProfile = null;
            _profileHeaderCellView = null;
            _pendingUserId = null;
            _currentInitializingUserId = null;
            _pendingUserIdSetExternally = false;
            
            if (_initCoroutine != null)
            {
                StopCoroutine(_initCoroutine);
                _initCoroutine = null;
            }
            
            if (_initCancellationTokenSource != null)
            {
                _initCancellationTokenSource.Cancel();
                _initCancellationTokenSource.Dispose();
                _initCancellationTokenSource = null;
            }

            _profileEdit.gameObject.SetActive(false);
        }

        /// <summary>
        /// Mirror of SubscribeToEvents, plus the edit-panel and header-cell listeners. It can run
        /// more than once, since removing an absent listener does nothing.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _btnBackToCategories.onClick.RemoveListener(OnClickBackToCategories);
            _btnBackProfile.onClick.RemoveListener(OnClickBackProfile);
            _dropdownCategoryList.onValueChanged.RemoveListener(OnListenerDropdownCategoryChanged);

            if (_friendActionController != null)
            {
                _friendActionController.OnActionComplete -= OnFriendActionComplete;
            }

            if (_profileEdit != null)
            {
                _profileEdit.OnProfileDataChanged -= OnListenerEditProfileChanged;
            }

            if (_profileHeaderCellView != null)
            {
                _profileHeaderCellView.OnTabSelected -= LoadDataProfileForTab;
                _profileHeaderCellView.OnEditProfile -= EditProfileListener;
                if (_profileHeaderCellView.ProfileHeaderViewModel != null)
                {
                    _profileHeaderCellView.ProfileHeaderViewModel.OnActionTriggered -= HandlerProfileHeaderAction;
                }
            }

            if (_interactionServiceClient != null)
            {
                _interactionServiceClient.OnWorldStatsUpdated -= OnWorldStatsUpdated;
                _interactionServiceClient.OnAvatarStatsUpdated -= OnAvatarStatsUpdated;
            }

            UnsubscribeSocketSocialEvent();
        }

        /// <summary>
        /// Nulls the delegate before clearing so the scroller stops reading this panel's lists
        /// until a delegate is set again, then toggles an active scroller off and on, which runs
        /// its disable and enable callbacks. Callers set the delegate again before the next
        /// ReloadData.
        /// </summary>
        private void ForceClearScroller(EnhancedScroller scroller)
        {
            if (scroller == null) return;

            scroller.Delegate = null;
            scroller.ClearAll();

            if (scroller.gameObject.activeInHierarchy)
            {
                scroller.gameObject.SetActive(false);
                scroller.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Revalidation callback handed to the data controller. It may arrive off the main thread,
        /// so the work is posted to the context captured in Awake; without a context it runs
        /// inline.
        /// </summary>
        private void OnAvatarCategoryRevalidated(string categoryName, AvatarsPagination freshData)
        {
            if (_mainThreadSyncContext != null)
            {
                _mainThreadSyncContext.Post(_ => OnAvatarCategoryRevalidatedMainThread(categoryName, freshData), null);
            }
            else
            {
                OnAvatarCategoryRevalidatedMainThread(categoryName, freshData);
            }
        }

        /// <summary>
        /// Reconciles a fetched favourites list with like states cached by the interaction service,
        /// on the own profile only. Fetched entries the cache marks as not liked are dropped;
        /// entries of currentList missing from the result but cached as liked are cloned with the
        /// cached counts and put first. Example: fetched [A, B], cache says B unliked and C liked,
        /// current [C], result [C', A]. Entries without cached stats stay as fetched.
        /// </summary>
        private List<AvatarGridData> SyncAvatarFavoriteListWithCache(List<AvatarGridData> newList, List<AvatarGridData> currentList)
        {
            if (!_isMyProfile) return newList;

            // Works on a copy so newList itself is not changed, and walks backwards so RemoveAt
            // does not shift entries not yet checked.
            var syncedList = new List<AvatarGridData>(newList);

            // Filter out avatars unliked in cache
            for (int i = syncedList.Count - 1; i >= 0; i--)
            {
                var avatar = syncedList[i];
                if (avatar != null && _interactionServiceClient.TryGetCachedAvatarStats(avatar.id, out var stats))
                {
                    if (!stats.IsLiked)
                    {
                        syncedList.RemoveAt(i);
                    }
                }
            }

            // Add optimistically liked avatars if they are missing
            if (currentList != null)
            {
                foreach (var oldAvatar in currentList)
                {
                    if (oldAvatar != null && !syncedList.Any(a => a != null && a.id == oldAvatar.id))
                    {
                        if (_interactionServiceClient.TryGetCachedAvatarStats(oldAvatar.id, out var stats))
                        {
                            if (stats.IsLiked)
                            {
                                var clone = oldAvatar.Clone();
                                clone.likedCount = stats.TotalLikes;
                                clone.userLiked = stats.IsLiked;
                                clone.selectedCount = stats.UniqueUsersCount;
                                syncedList.Insert(0, clone);
                            }
                        }
                    }
                }
            }

            return syncedList;
        }

        /// <summary>
        /// Applies fresh avatar data for one category while avoiding a scroller reset. In the
        /// expanded view of that category, only entries already listed are updated by id, nothing
        /// is added or removed, and the list reloads if any matched. Otherwise the matching preview
        /// row is updated: fields in place when the ids match in order, else the row's list is
        /// replaced and its visible cell refilled.
        /// </summary>
        private void OnAvatarCategoryRevalidatedMainThread(string categoryName, AvatarsPagination freshData)
        {
            if (_categoriesProfileData == null) return;

            // If the expanded view shows another tab or category, this falls through and updates
            // the preview rows instead.
            if (_isShowingCategoryList)
            {
                if (CurrentDataType == DataType.Avatar && _currentFullCategory == categoryName)
                {
                    // In-place list update without nuking the scroll position or clearing UI
                    // because the category was already viewed individually.
                    if (freshData?.data != null)
                    {
                        var newGridListAux = _avatarPanelDataController.ConvertToAvatarGridDataList(freshData.data);
                        if (categoryName == "Favorite Avatars")
                        {
                            newGridListAux = SyncAvatarFavoriteListWithCache(newGridListAux, _categoryListAvatarProfileData);
                        }
                        
                        bool updated = false;
                        if (_categoryListAvatarProfileData != null)
                        {
                            foreach (var item in newGridListAux)
                            {
                                if (item == null) continue;

                                AvatarGridData existing = null;
                                for (int i = 0; i < _categoryListAvatarProfileData.Count; i++)
                                {
                                    var a = _categoryListAvatarProfileData[i];
                                    if (a != null && a.id == item.id)
                                    {
                                        existing = a;
                                        break;
                                    }
                                }

                                if (existing != null)
                                {
                                    existing.name = item.name;
                                    existing.description = item.description;
                                    existing.versions = item.versions;
                                    existing.userLiked = item.userLiked;
                                    existing.likedCount = item.likedCount;
                                    existing.selectedCount = item.selectedCount;
                                    existing.ownerId = item.ownerId;
                                    existing.gender = item.gender;
                                    existing.region = item.region;
                                    existing.source = item.source;
                                    existing.styles = item.styles;
                                    existing.tags = item.tags;
                                    existing.types = item.types;
                                    existing.extendInfo = item.extendInfo;
                                    existing.createdAt = item.createdAt;
                                    existing.updatedAt = item.updatedAt;
                                    updated = true;
                                }
                            }
                        }
                        
                        if (updated)
                        {
                            _scrollerCategoryList.ReloadData();
                        }
                    }
                    return;
                }
            }

            // Preview rows are found by category name; a name with no preview row is ignored.
            var index = _categoriesProfileData.FindIndex(c => c is ProfileAvatarGridData x && x.categoryName == categoryName);
            if (index >= 0)
            {
                if (freshData?.data != null)
                {
                    var oldData = _categoriesProfileData[index] as ProfileAvatarGridData;
                    var newGridList = _avatarPanelDataController.ConvertToAvatarGridDataList(freshData.data);
                    if (categoryName == "Favorite Avatars")
                    {
                        newGridList = SyncAvatarFavoriteListWithCache(newGridList, oldData.avatars);
                    }
                    
                    bool isDifferent = false;
                    // Same count and the same ids in the same order count as unchanged; [A, B]
                    // against [B, A] counts as a change.
                    if (oldData.avatars == null || oldData.avatars.Count != newGridList.Count)
                    {
                        isDifferent = true;
                    }
                    else
                    {
                        for (int i = 0; i < newGridList.Count; i++)
                        {
                            if (oldData.avatars[i]?.id != newGridList[i]?.id)
                            {
                                isDifferent = true;
                                break;
                            }
                        }
                    }
                    
                    // If not different, update in place to AVOID resetting CellView position!
                    if (!isDifferent)
                    {
                        // No reload is requested in this branch; the objects the cells were given
                        // are changed directly.
                        Debug.Log($"[ProfilePanel] OnAvatarCategoryRevalidated: Category '{categoryName}' data did not change. Updating in-place.");
                        for (int i = 0; i < newGridList.Count; i++)
                        {
                            var oldItem = oldData.avatars[i];
                            var newItem = newGridList[i];
                            if (oldItem != null && newItem != null)
                            {
                                oldItem.name = newItem.name;
                                oldItem.description = newItem.description;
                                oldItem.versions = newItem.versions;
                                oldItem.userLiked = newItem.userLiked;
                                oldItem.likedCount = newItem.likedCount;
                                oldItem.selectedCount = newItem.selectedCount;
                                oldItem.ownerId = newItem.ownerId;
                                oldItem.gender = newItem.gender;
                                oldItem.region = newItem.region;
                                oldItem.source = newItem.source;
                                oldItem.styles = newItem.styles;
                                oldItem.tags = newItem.tags;
                                oldItem.types = newItem.types;
                                oldItem.extendInfo = newItem.extendInfo;
                                oldItem.createdAt = newItem.createdAt;
                                oldItem.updatedAt = newItem.updatedAt;
                            }
                        }
                        return;
                    }
                    
                    Debug.Log($"[ProfilePanel] OnAvatarCategoryRevalidated: Category '{categoryName}' data changed. Replacing list and reloading scroller.");
                    oldData.avatars = newGridList;
                    
                    // Do NOT call ForceClearScroller to preserve ScrollPosition.
                    // Instead reload data in place while scroller is active.
                    if (_scrollerCategories.gameObject.activeInHierarchy)
                    {
                        // Only the built cell at this row is refilled and the row count stays the
                        // same; when the scroller is inactive only the data is replaced.
                        var cellView = _scrollerCategories.GetCellViewAtDataIndex(index) as AvatarCategoriesCellView;
                        if (cellView != null)
                        {
                            int startIndex = index * CellsPerRow;
                            cellView.SetData(oldData, startIndex, CellViewSelected);
                            cellView.OnShowAllClicked = OnShowAllClicked;
                            foreach (var rowCellView in cellView.rowCellViews)
                            {
                                if (rowCellView != null)
                                {
                                    rowCellView.CurrentAvatarUsed -= OnAvatarUsed;
                                    rowCellView.CurrentAvatarUsed += OnAvatarUsed;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Friend counterpart of OnAvatarCategoryRevalidated, posting to the main thread the same
        /// way.
        /// </summary>
        private void OnFriendCategoryRevalidated(string categoryName, List<FriendGridData> freshData)
        {
            if (_mainThreadSyncContext != null)
            {
                _mainThreadSyncContext.Post(_ => OnFriendCategoryRevalidatedMainThread(categoryName, freshData), null);
            }
            else
            {
                OnFriendCategoryRevalidatedMainThread(categoryName, freshData);
            }
        }

        /// <summary>
        /// Friend counterpart of OnAvatarCategoryRevalidatedMainThread, matching entries by UserId
        /// and comparing row order by UserId.
        /// </summary>
        private void OnFriendCategoryRevalidatedMainThread(string categoryName, List<FriendGridData> freshData)
        {
            if (_categoriesProfileData == null) return;

            if (_isShowingCategoryList)
            {
                if (CurrentDataType == DataType.Friend && _currentFullCategory == categoryName && freshData != null)
                {
                    bool updated = false;
                    if (_categoryListProfileData != null)
                    {
                        foreach (var item in freshData)
                        {
                            if (item == null) continue;

                            FriendGridData existing = null;
                            for (int i = 0; i < _categoryListProfileData.Count; i++)
                            {
                                var f = _categoryListProfileData[i];
                                if (f != null && f.UserId == item.UserId)
                                {
                                    existing = f;
                                    break;
                                }
                            }

                            if (existing != null)
                            {
                                existing.NickName = item.NickName;
                                existing.Thumbnail = item.Thumbnail;
                                existing.Region = item.Region;
                                existing.Online = item.Online;
                                existing.VrWorldId = item.VrWorldId;
                                existing.Gender = item.Gender;
                                existing.Nation = item.Nation;
                                existing.Bio = item.Bio;
                                existing.AvatarId = item.AvatarId;
                                existing.Likes = item.Likes;
                                existing.FriendCount = item.FriendCount;
                                existing.FollowerCount = item.FollowerCount;
                                existing.FollowingCount = item.FollowingCount;
                                existing.IsFriend = item.IsFriend;
                                existing.IsBlocked = item.IsBlocked;
                                existing.Relation = item.Relation;
                                existing.RelationStatus = item.RelationStatus;
                                existing.IsVerified = item.IsVerified;
                                existing.InvitationId = item.InvitationId;
                                existing.TargetId = item.TargetId;
                                existing.Status = item.Status;
                                updated = true;
                            }
                        }
                    }

                    if (updated)
                    {
                        _scrollerCategoryList.ReloadData();
                    }
                    
                    return;
                }
            }

            var index = _categoriesProfileData.FindIndex(c => c is ProfileFriendGridData x && x.categoryName == categoryName);
            if (index >= 0 && freshData != null)
            {
                var oldData = _categoriesProfileData[index] as ProfileFriendGridData;

                bool isDifferent = false;
                if (oldData.friends == null || oldData.friends.Count != freshData.Count)
                {
                    isDifferent = true;
                }
                else
                {
                    for (int i = 0; i < freshData.Count; i++)
                    {
                        if (oldData.friends[i]?.UserId != freshData[i]?.UserId)
                        {
                            isDifferent = true;
                            break;
                        }
                    }
                }

                // Do NOT call ForceClearScroller to preserve ScrollPosition.
                if (!isDifferent)
                {
                    Debug.Log($"[ProfilePanel] OnFriendCategoryRevalidated: Category '{categoryName}' data did not change. Updating in-place.");
                    for (int i = 0; i < freshData.Count; i++)
                    {
                        var oldItem = oldData.friends[i];
                        var newItem = freshData[i];
                        if (oldItem != null && newItem != null)
                        {
                            oldItem.NickName = newItem.NickName;
                            oldItem.Thumbnail = newItem.Thumbnail;
                            oldItem.Region = newItem.Region;
                            oldItem.Online = newItem.Online;
                            oldItem.VrWorldId = newItem.VrWorldId;
                            oldItem.Gender = newItem.Gender;
                            oldItem.Nation = newItem.Nation;
                            oldItem.Bio = newItem.Bio;
                            oldItem.AvatarId = newItem.AvatarId;
                            oldItem.Likes = newItem.Likes;
                            oldItem.FriendCount = newItem.FriendCount;
                            oldItem.FollowerCount = newItem.FollowerCount;
                            oldItem.FollowingCount = newItem.FollowingCount;
                            oldItem.IsFriend = newItem.IsFriend;
                            oldItem.IsBlocked = newItem.IsBlocked;
                            oldItem.Relation = newItem.Relation;
                            oldItem.RelationStatus = newItem.RelationStatus;
                            oldItem.IsVerified = newItem.IsVerified;
                        }
                    }
                    return;
                }

                Debug.Log($"[ProfilePanel] OnFriendCategoryRevalidated: Category '{categoryName}' data changed. Replacing list and reloading scroller.");
                // The row object stays in _categoriesProfileData and only its list is swapped, so
                // index still points at it for the refill below.
                oldData.friends = freshData;
                
                if (_scrollerCategories.gameObject.activeInHierarchy)
                {
                    var cellView = _scrollerCategories.GetCellViewAtDataIndex(index) as FriendCategoriesCellView;
                    if (cellView != null)
                    {
                        int startIndex = index * CellsPerRow;
                        cellView.SetData(oldData, startIndex, CellViewSelected, HandleFriendAction);
                        cellView.OnShowAllClicked = OnShowAllClicked;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a world's like and join stats to every cached copy the world tab shows, then
        /// requests one debounced reload if anything changed. On the own profile,
        /// OptimisticUpdateWorldFavoriteCategory handles the Favorite Worlds preview and may add or
        /// remove the world; other previews only update matching entries. The expanded list follows
        /// the same split: on the own Favorite Worlds list a like inserts a clone at the top and an
        /// unlike removes it. Other tabs are left alone.
        /// </summary>
        private void OnWorldStatsUpdated(WorldStats stats)
        {
            if (stats == null) return;

            string worldId = stats.Id;
            bool isLiked = stats.IsLiked;

            bool needsReload = false;

            // 1. My Profile - Created Worlds / Favorite Worlds
            if (CurrentDataType == DataType.World)
            {
                if (_isMyProfile)
                {
                    // In-place optimistic update of the Favorite Worlds category grid data!
                    needsReload = OptimisticUpdateWorldFavoriteCategory(worldId, isLiked, stats);
                }

                if (_categoriesProfileData != null)
                {
                    foreach (var grid in _categoriesProfileData)
                    {
                        if (grid is ProfileWorldGridData worldGrid)
                        {
                            if (_isMyProfile && worldGrid.categoryName == "Favorite Worlds")
                                continue; // Handled by optimistic update above

                            WorldGridData wg = null;
                            if (worldGrid.worlds != null)
                            {
                                for (int i = 0; i < worldGrid.worlds.Count; i++)
                                {
                                    var w = worldGrid.worlds[i];
                                    if (w != null && w.WorldId == worldId)
                                    {
                                        wg = w;
                                        break;
                                    }
                                }
                            }

                            if (wg != null)
                            {
                                // Compared first so an event with unchanged stats does not cause a
                                // reload.
                                if (wg.IsLikes != stats.IsLiked || wg.Likes != stats.TotalLikes || wg.Joins != stats.TotalJoined)
                                {
                                    wg.IsLikes = stats.IsLiked;
                                    wg.Likes = stats.TotalLikes;
                                    wg.Joins = stats.TotalJoined;
                                    needsReload = true;
                                }
                            }
                        }
                    }
                }
            }

            // 2. When viewing expanded category list (Show All)
            if (_isShowingCategoryList && CurrentDataType == DataType.World)
            {
                if (_currentFullCategory == "Favorite Worlds")
                {
                    if (_isMyProfile && _categoryListWorldProfileData != null)
                    {
                        WorldGridData existing = null;
                        for (int i = 0; i < _categoryListWorldProfileData.Count; i++)
                        {
                            var w = _categoryListWorldProfileData[i];
                            if (w != null && w.WorldId == worldId)
                            {
                                existing = w;
                                break;
                            }
                        }

                        if (isLiked)
                        {
                            if (existing == null)
                            {
                                // The clone comes from another cached copy of the world; if none
                                // exists, the like does not show here until the next fetch.
                                var found = FindWorldGridData(worldId);
                                if (found != null)
                                {
                                    var clone = found.Clone();
                                    clone.Likes = stats.TotalLikes;
                                    clone.IsLikes = stats.IsLiked;
                                    clone.Joins = stats.TotalJoined;
                                    _categoryListWorldProfileData.Insert(0, clone);
                                    needsReload = true;
                                }
                            }
                            else
                            {
                                if (existing.IsLikes != stats.IsLiked || existing.Likes != stats.TotalLikes || existing.Joins != stats.TotalJoined)
                                {
                                    existing.IsLikes = stats.IsLiked;
                                    existing.Likes = stats.TotalLikes;
                                    existing.Joins = stats.TotalJoined;
                                    needsReload = true;
                                }
                            }
                        }
                        else
                        {
                            if (existing != null)
                            {
                                _categoryListWorldProfileData.Remove(existing);
                                needsReload = true;
                            }
                        }
                    }
                }
                else
                {
                    WorldGridData existing = null;
                    if (_categoryListWorldProfileData != null)
                    {
                        for (int i = 0; i < _categoryListWorldProfileData.Count; i++)
                        {
                            var w = _categoryListWorldProfileData[i];
                            if (w != null && w.WorldId == worldId)
                            {
                                existing = w;
                                break;
                            }
                        }
                    }

                    if (existing != null)
                    {
                        if (existing.IsLikes != stats.IsLiked || existing.Likes != stats.TotalLikes || existing.Joins != stats.TotalJoined)
                        {
                            existing.IsLikes = stats.IsLiked;
                            existing.Likes = stats.TotalLikes;
                            existing.Joins = stats.TotalJoined;
                            needsReload = true;
                        }
                    }
                }
            }

            if (needsReload)
            {
                ReloadScrollers();
            }
        }

        /// <summary>
        /// First cached entry with this id, searching the preview rows before the expanded list;
        /// null when the world is not cached. Serves as the source to clone when a liked world is
        /// added to a favourites list.
        /// </summary>
        private WorldGridData FindWorldGridData(string worldId)
        {
            if (_categoriesProfileData != null)
            {
                foreach (var grid in _categoriesProfileData)
                {
                    if (grid is ProfileWorldGridData worldGrid && worldGrid.worlds != null)
                    {
                        for (int i = 0; i < worldGrid.worlds.Count; i++)
                        {
                            var w = worldGrid.worlds[i];
                            if (w != null && w.WorldId == worldId)
                            {
                                return w;
                            }
                        }
                    }
                }
            }
            if (_categoryListWorldProfileData != null)
            {
                for (int i = 0; i < _categoryListWorldProfileData.Count; i++)
                {
                    var w = _categoryListWorldProfileData[i];
                    if (w != null && w.WorldId == worldId)
                    {
                        return w;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds, refreshes or removes the world in the Favorite Worlds preview row to follow a like
        /// change, and returns whether the row changed. A new like is cloned from another cached
        /// copy, inserted first, and the row is trimmed back to CellsPerRow, the six items a
        /// preview fetches. Example: six favourites plus a new like make seven, and the last one is
        /// dropped. Without a favourites row or a copy to clone, nothing changes.
        /// </summary>
        private bool OptimisticUpdateWorldFavoriteCategory(string worldId, bool isAdd, WorldStats statsForClone)
        {
            bool updated = false;
            ProfileWorldGridData favoriteCategory = null;
            if (_categoriesProfileData != null)
            {
                for (int i = 0; i < _categoriesProfileData.Count; i++)
                {
                    if (_categoriesProfileData[i] is ProfileWorldGridData p && p.categoryName == "Favorite Worlds")
                    {
                        favoriteCategory = p;
                        break;
                    }
                }
            }

            if (favoriteCategory != null)
            {
                // A null list is replaced with an empty one so the liked world can be inserted.
                if (favoriteCategory.worlds == null)
                    favoriteCategory.worlds = new List<WorldGridData>();

                WorldGridData existing = null;
                for (int i = 0; i < favoriteCategory.worlds.Count; i++)
                {
                    var w = favoriteCategory.worlds[i];
                    if (w != null && w.WorldId == worldId)
                    {
                        existing = w;
                        break;
                    }
                }

                if (isAdd)
                {
                    if (existing == null)
                    {
                        var found = FindWorldGridData(worldId);
                        if (found != null)
                        {
                            var clone = found.Clone();
                            clone.Likes = statsForClone.TotalLikes;
                            clone.IsLikes = statsForClone.IsLiked;
                            clone.Joins = statsForClone.TotalJoined;
                            favoriteCategory.worlds.Insert(0, clone);
                            if (favoriteCategory.worlds.Count > CellsPerRow)
                                favoriteCategory.worlds.RemoveRange(CellsPerRow, favoriteCategory.worlds.Count - CellsPerRow);
                            updated = true;
                        }
                    }
                    else
                    {
                        if (existing.IsLikes != statsForClone.IsLiked || existing.Likes != statsForClone.TotalLikes || existing.Joins != statsForClone.TotalJoined)
                        {
                            existing.IsLikes = statsForClone.IsLiked;
                            existing.Likes = statsForClone.TotalLikes;
                            existing.Joins = statsForClone.TotalJoined;
                            updated = true;
                        }
                    }
                }
                else
                {
                    if (existing != null)
                    {
                        favoriteCategory.worlds.Remove(existing);
                        updated = true;
                    }
                }
            }
            
            return updated;
        }

        /// <summary>
        /// Avatar counterpart of OnWorldStatsUpdated, mapping IsLiked, TotalLikes and
        /// UniqueUsersCount onto userLiked, likedCount and selectedCount, with Favorite Avatars as
        /// the optimistic category.
        /// </summary>
        private void OnAvatarStatsUpdated(AvatarStats stats)
        {
            if (stats == null) return;

            string avatarId = stats.Id;
            bool isLiked = stats.IsLiked;

            bool needsReload = false;

            // 1. My Profile - Created/Recently/Favorite Avatars
            if (CurrentDataType == DataType.Avatar)
            {
                if (_isMyProfile)
                {
                    needsReload = OptimisticUpdateAvatarFavoriteCategory(avatarId, isLiked, stats);
                }

                if (_categoriesProfileData != null)
                {
                    foreach (var grid in _categoriesProfileData)
                    {
                        if (grid is ProfileAvatarGridData avatarGrid)
                        {
                            if (_isMyProfile && avatarGrid.categoryName == "Favorite Avatars")
                                continue;

                            AvatarGridData ag = null;
                            if (avatarGrid.avatars != null)
                            {
                                for (int i = 0; i < avatarGrid.avatars.Count; i++)
                                {
                                    var a = avatarGrid.avatars[i];
                                    if (a != null && a.id == avatarId)
                                    {
                                        ag = a;
                                        break;
                                    }
                                }
                            }

                            if (ag != null)
                            {
                                if (ag.userLiked != stats.IsLiked || ag.likedCount != stats.TotalLikes || ag.selectedCount != stats.UniqueUsersCount)
                                {
                                    ag.userLiked = stats.IsLiked;
                                    ag.likedCount = stats.TotalLikes;
                                    ag.selectedCount = stats.UniqueUsersCount;
                                    needsReload = true;
                                }
                            }
                        }
                    }
                }
            }

            // 2. When viewing expanded category list (Show All)
            if (_isShowingCategoryList && CurrentDataType == DataType.Avatar)
            {
                if (_currentFullCategory == "Favorite Avatars")
                {
                    if (_isMyProfile && _categoryListAvatarProfileData != null)
                    {
                        AvatarGridData existing = null;
                        for (int i = 0; i < _categoryListAvatarProfileData.Count; i++)
                        {
                            var a = _categoryListAvatarProfileData[i];
                            if (a != null && a.id == avatarId)
                            {
                                existing = a;
                                break;
                            }
                        }

                        if (isLiked)
                        {
                            if (existing == null)
                            {
                                var found = FindAvatarGridData(avatarId);
                                if (found != null)
                                {
                                    var clone = found.Clone();
                                    clone.likedCount = stats.TotalLikes;
                                    clone.userLiked = stats.IsLiked;
                                    clone.selectedCount = stats.UniqueUsersCount;
                                    _categoryListAvatarProfileData.Insert(0, clone);
                                    needsReload = true;
                                }
                            }
                            else
                            {
                                if (existing.userLiked != stats.IsLiked || existing.likedCount != stats.TotalLikes || existing.selectedCount != stats.UniqueUsersCount)
                                {
                                    existing.userLiked = stats.IsLiked;
                                    existing.likedCount = stats.TotalLikes;
                                    existing.selectedCount = stats.UniqueUsersCount;
                                    needsReload = true;
                                }
                            }
                        }
                        else
                        {
                            if (existing != null)
                            {
                                _categoryListAvatarProfileData.Remove(existing);
                                needsReload = true;
                            }
                        }
                    }
                }
                else
                {
                    AvatarGridData existing = null;
                    if (_categoryListAvatarProfileData != null)
                    {
                        for (int i = 0; i < _categoryListAvatarProfileData.Count; i++)
                        {
                            var a = _categoryListAvatarProfileData[i];
                            if (a != null && a.id == avatarId)
                            {
                                existing = a;
                                break;
                            }
                        }
                    }

                    if (existing != null)
                    {
                        if (existing.userLiked != stats.IsLiked || existing.likedCount != stats.TotalLikes || existing.selectedCount != stats.UniqueUsersCount)
                        {
                            existing.userLiked = stats.IsLiked;
                            existing.likedCount = stats.TotalLikes;
                            existing.selectedCount = stats.UniqueUsersCount;
                            needsReload = true;
                        }
                    }
                }
            }

            if (needsReload)
            {
                ReloadScrollers();
            }
        }

        /// <summary>
        /// Avatar counterpart of FindWorldGridData: previews first, then the expanded list, null
        /// when not cached.
        /// </summary>
        private AvatarGridData FindAvatarGridData(string avatarId)
        {
            if (_categoriesProfileData != null)
            {
                foreach (var grid in _categoriesProfileData)
                {
                    if (grid is ProfileAvatarGridData avatarGrid && avatarGrid.avatars != null)
                    {
                        for (int i = 0; i < avatarGrid.avatars.Count; i++)
                        {
                            var a = avatarGrid.avatars[i];
                            if (a != null && a.id == avatarId)
                            {
                                return a;
                            }
                        }
                    }
                }
            }
            if (_categoryListAvatarProfileData != null)
            {
                for (int i = 0; i < _categoryListAvatarProfileData.Count; i++)
                {
                    var a = _categoryListAvatarProfileData[i];
                    if (a != null && a.id == avatarId)
                    {
                        return a;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Avatar counterpart of OptimisticUpdateWorldFavoriteCategory; after an insert the row is
        /// not trimmed.
        /// </summary>
        private bool OptimisticUpdateAvatarFavoriteCategory(string avatarId, bool isAdd, AvatarStats statsForClone)
        {
            bool updated = false;
            ProfileAvatarGridData favoriteCategory = null;
            if (_categoriesProfileData != null)
            {
                for (int i = 0; i < _categoriesProfileData.Count; i++)
                {
                    if (_categoriesProfileData[i] is ProfileAvatarGridData p && p.categoryName == "Favorite Avatars")
                    {
                        favoriteCategory = p;
                        break;
                    }
                }
            }

            if (favoriteCategory != null)
            {
                if (favoriteCategory.avatars == null)
                    favoriteCategory.avatars = new List<AvatarGridData>();

                AvatarGridData existing = null;
                for (int i = 0; i < favoriteCategory.avatars.Count; i++)
                {
                    var a = favoriteCategory.avatars[i];
                    if (a != null && a.id == avatarId)
                    {
                        existing = a;
                        break;
                    }
                }

                if (isAdd)
                {
                    if (existing == null)
                    {
                        var found = FindAvatarGridData(avatarId);
                        if (found != null)
                        {
                            var clone = found.Clone();
                            clone.likedCount = statsForClone.TotalLikes;
                            clone.userLiked = statsForClone.IsLiked;
                            clone.selectedCount = statsForClone.UniqueUsersCount;
                            favoriteCategory.avatars.Insert(0, clone);
                            updated = true;
                        }
                    }
                    else
                    {
                        if (existing.userLiked != statsForClone.IsLiked || existing.likedCount != statsForClone.TotalLikes || existing.selectedCount != statsForClone.UniqueUsersCount)
                        {
                            existing.userLiked = statsForClone.IsLiked;
                            existing.likedCount = statsForClone.TotalLikes;
                            existing.selectedCount = statsForClone.UniqueUsersCount;
                            updated = true;
                        }
                    }
                }
                else
                {
                    if (existing != null)
                    {
                        favoriteCategory.avatars.Remove(existing);
                        updated = true;
                    }
                }
            }
            
            return updated;
        }

        /// <summary>
        /// Coalesces reload requests: the first call in a burst sets the flag and posts the work to
        /// the main thread, and later calls return until DebouncedReloadCoroutine clears it. If the
        /// component is destroyed (this compares equal to null under Unity's equality) or inactive
        /// by then, the flag is only cleared, since StartCoroutine cannot run there.
        /// </summary>
        private void ReloadScrollers()
        {
            if (_isReloadPending) return;
            _isReloadPending = true;

            Action reloadAction = () =>
            {
                if (this != null && this.gameObject.activeInHierarchy)
                {
                    StartCoroutine(DebouncedReloadCoroutine());
                }
                else
                {
                    _isReloadPending = false;
                }
            };

            if (_mainThreadSyncContext != null)
            {
                _mainThreadSyncContext.Post(_ => reloadAction(), null);
            }
            else
            {
                reloadAction();
            }
        }

        /// <summary>
        /// Waits for the end of the frame, clears the flag, then reloads whichever scroller is
        /// visible, passing ScrollPosition / ScrollSize as the position factor so it keeps its
        /// place. Example: position 300 of size 1200 reloads at 0.25; a size of zero reloads at the
        /// top.
        /// </summary>
        private IEnumerator DebouncedReloadCoroutine()
        {
            yield return new WaitForEndOfFrame();
            _isReloadPending = false;

            if (_isShowingCategoryList)
            {
                if (_scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
                {
                    float normalizedPos = _scrollerCategoryList.ScrollSize > 0 ? (_scrollerCategoryList.ScrollPosition / _scrollerCategoryList.ScrollSize) : 0f;
                    _scrollerCategoryList.ReloadData(normalizedPos);
                }
            }
            else
            {
                if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                {
                    float normalizedPos = _scrollerCategories.ScrollSize > 0 ? (_scrollerCategories.ScrollPosition / _scrollerCategories.ScrollSize) : 0f;
                    _scrollerCategories.ReloadData(normalizedPos);
                }
            }
        }

        /// <summary>
        /// Disposes the shared source; for an active object Unity runs OnDisable first, which has
        /// already cleared it.
        /// </summary>
        private void OnDestroy()
        {
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        /// <summary>
        /// Shows or hides the loading popup under this panel. As async void, its callers carry on
        /// without waiting for the popup.
        /// </summary>
        private async void ShowLoading(bool isShow = true)
        {
            if (isShow)
            {
                await _popupManager.Show<LoadingPopup>(parent: this.transform);
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
            }
        }
    }
}
