/*
 * Shows paged search results for worlds, avatars or users, each in its own EnhancedScroller grid
 * whose cells are rows of up to six items, and opens a detail window on the right of the main menu
 * for the selected or current world or avatar. SetSearchQuery activates one scroller, then a
 * Load*Data method resets that category's keyword, offset or page and flags, fetches the first
 * page of 20 and reloads the grid. Scrolling near the bottom runs ScrollerScrolled, which advances
 * the offset or page, appends the next page and restores the scroll position a frame later.
 * OnEnable and OnDisable reset the paging state of all three categories, and the one controller
 * serves as delegate for all three scrollers, telling them apart by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Features.Commonn;
using TORREBEX.UI.Features.MainMenu;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.MainMenu.Panels;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

// ReSharper disable All

namespace TORREBEX.UI.Features.MainMenu
{
    /// <summary>
    /// Acts as the IEnhancedScrollerDelegate for all three scrollers; GetNumberOfCells and
    /// GetCellView compare the scroller argument by reference to choose which list and which prefab
    /// to use.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class SearchResultPanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        /// <summary>
        /// Set only in Start from MainMenuDataManager; they turn raw API items into the grid data
        /// lists below, so the Load methods rely on Start having already run.
        /// </summary>
        private WorldPanelDataController       _worldPanelDataController;
        private AvatarPanelDataController      _avatarPanelDataController;
        private ProfilePanelDataController _profilePanelDataController;

        /// <summary>
        /// Each scroller cell is one row of up to six items, so rows = ceil(items / 6); for example
        /// 20 items give 4 rows holding 6, 6, 6 and 2.
        /// </summary>
        private const int CellsPerRow = 6;
        /// <summary>
        /// Items requested per fetch; a response shorter than this is treated as the last page and
        /// ends paging for that category.
        /// </summary>
        private const int PageSize = 20;

        public EnhancedScroller     _scrollerAvatarList;
        public EnhancedScrollerCellView _cellViewAvatarPrefab;

        public EnhancedScroller     _scrollerWorldList;
        public EnhancedScrollerCellView _cellViewWolrdPrefab;

        public EnhancedScroller     _scrollerUserList;
        public EnhancedScrollerCellView _cellViewUserPrefab;
        
        /// <summary>
        /// Shown as one extra final row while a category still reports more data.
        /// </summary>
        [SerializeField] private LoadingCellView loadingCellViewPrefab;

        /// <summary>
        /// Read by GetCellView and the selection handlers; replaced by a new empty list in OnEnable
        /// and at the start of each search, and set to null in OnDisable.
        /// </summary>
        private List<WorldGridData> _worldCategoryListData;
        private ProfileFriendGridData profileGridData;
        private List<AvatarGridData> _avatarGridData;

        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private GameObject panelNoDataLoaded;
        [SerializeField] private Button btnBackToHome;
        
        [Inject] private MainMenuDataManager _mainMenuDataManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private ScreenManager _screenManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private WorldServiceClient _worldServiceClient;
        [Inject] private ClientDataStorage _clientDataStorage;

        /// <summary>
        /// Cached on the first OnEnable; the null check there also keeps the back button listener
        /// from being added more than once.
        /// </summary>
        private MainMenuScreen _mainMenuScreen;
        
        /// <summary>
        /// Raised from OnDisable whenever the panel is deactivated.
        /// </summary>
        public Action OnCloseSearchResultPanel;

        /// <summary>
        /// World paging state: the keyword being paged, the item offset of the next request, a
        /// guard against overlapping load-more calls, and whether another page may exist.
        /// </summary>
        private string _currentWorldKeyword;
        private int _currentWorldOffset;
        private bool _loadingWorld;
        private bool _hasMoreWorldData;

        private string _currentAvatarKeyword;
        /// <summary>
        /// Unlike worlds and users, which page by item offset, avatars page by page number: a new
        /// search sets it to 1 and each load-more adds 1.
        /// </summary>
        private int _currentAvatarPage;
        private bool _loadingAvatar;
        private bool _hasMoreAvatarData;
        
        /// <summary>
        /// User paging state, with an item offset like worlds.
        /// </summary>
        private string _currentUserKeyword;
        private int _currentUserOffset;
        private bool _loadingUser;
        private bool _hasMoreUserData;
        
        /// <summary>
        /// Start runs once, after the first OnEnable; it wires the scrollers to this delegate and
        /// scroll callback and takes the data controllers that the Load methods need.
        /// </summary>
        private void Start()
        {
            // Placeholder title until a search writes the real keyword and category.
            titleText.text = $"Result for \"\" in World"; 
            _scrollerAvatarList.Delegate = this;
            _scrollerWorldList.Delegate = this;
            _scrollerUserList.Delegate  = this;
            
            _scrollerAvatarList.scrollerScrolled = ScrollerScrolled;
            _scrollerWorldList.scrollerScrolled = ScrollerScrolled;
            _scrollerUserList.scrollerScrolled = ScrollerScrolled;

            _worldPanelDataController = _mainMenuDataManager.WorldPanelDataController;
            _avatarPanelDataController = _mainMenuDataManager.AvatarPanelDataController;
            _profilePanelDataController = _mainMenuDataManager.ProfilePanelDataController;

        }

        /// <summary>
        /// OnDisable detaches the scroll callbacks, so they are attached again here on every
        /// enable; all paging state is reset to empty and empty keywords keep ScrollerScrolled from
        /// loading anything before a search runs.
        /// </summary>
        private void OnEnable()
        {
            if (_scrollerAvatarList != null)
            {
                _scrollerAvatarList.scrollerScrolled = ScrollerScrolled;
            }
            if (_scrollerWorldList != null)
            {
                _scrollerWorldList.scrollerScrolled = ScrollerScrolled;
            }
            if (_scrollerUserList != null)
            {
                _scrollerUserList.scrollerScrolled = ScrollerScrolled;
            }

            _currentWorldKeyword = string.Empty;
            _currentWorldOffset = 0;
            _loadingWorld = false;
            _hasMoreWorldData = false;
            // Non-null empty lists let the selection handlers call ForEach before any result has
            // arrived.
            _worldCategoryListData = new List<WorldGridData>();

            _currentAvatarKeyword = string.Empty;
            _currentAvatarPage = 0;
            _loadingAvatar = false;
            _hasMoreAvatarData = false;
            _avatarGridData = new List<AvatarGridData>();

            _currentUserKeyword = string.Empty;
            _currentUserOffset = 0;
            _loadingUser = false;
            _hasMoreUserData = false;
            // The user grid starts as an empty container rather than null, so its friends list can
            // be counted and appended to.
            profileGridData = new ProfileFriendGridData("", new List<FriendGridData>());
            panelNoDataLoaded?.SetActive(false);

            // Adds the back button listener on the first enable only; OnDestroy removes it.
            if (_mainMenuScreen == null)
            {
                _mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                btnBackToHome.onClick.AddListener(() =>
                {
                    _mainMenuScreen.GoToWorld();
                });
            }
        }

        /// <summary>
        /// Entry point for a new search: exactly one scroller is made visible, then the matching
        /// loader starts without being awaited.
        /// </summary>
        public void SetSearchQuery(string keyword, SearchType searchType)
        {
            ShowEnhancedScroller(searchType);
            switch (searchType)
            {
                case SearchType.World:
                {
                    // LoadWorldData is async void, so the current world's detail is shown as soon
                    // as the loader reaches its first await, while the result list is still
                    // loading.
                    LoadWorldData(keyword);
                    //Show detail when search first
                    ShowCurrentWorldDetail();
                }
                break;
                case SearchType.Avatar:
                {
                    // Same pattern as worlds: the current avatar's detail opens while the search
                    // request runs.
                    LoadAvatarData(keyword);
                    //Show detail when search first
                    ShowCurrentAvatarDetail();
                }
                break;
                case SearchType.User:
                {
                    // User results have no detail window; LoadUserData hides both detail windows
                    // itself.
                    LoadUserData(keyword);
                }
                break;
            }
        }
        
        /// <summary>
        /// The only loader that hides the detail windows and shows a loading popup; the finally
        /// block hides the popup whether or not the request throws.
        /// </summary>
        private async void LoadUserData(string keyword)
        {
            titleText.text = $"Result for \"{keyword}\" in User"; 
            
            await _windowManager.Hide<WorldDetailWindow>();
            await _windowManager.Hide<AvatarDetailWindow>();
            
            await ShowLoadingCentreWindowPopup(true);
            _currentUserKeyword = keyword;
            _currentUserOffset = 0;
            _loadingUser = false;
            // More data is assumed until the first response proves otherwise.
            _hasMoreUserData = true;
            
            List<FriendGridData> data = new List<FriendGridData>();
            // The grid is emptied before the request, so earlier results are no longer held while
            // it runs.
            profileGridData = new ProfileFriendGridData("", data);
            
            try
            {
                ApiResponse<ProfileListData> res =
                    await _profileServiceClient.GetListProfileSearchAsync(keyword, PageSize, _currentUserOffset, false);

                if (res?.Data?.Items != null && res.Data.Items.Count > 0)
                {
                    profileGridData = _profilePanelDataController.ConvertToProfileData(res.Data.Items, "");
                    // A short first page such as 13 items (fewer than 20) means no further pages
                    // and no loading row.
                    if (res.Data.Items.Count < PageSize)
                    {
                        _hasMoreUserData = false;
                    }
                }
                else
                {
                    profileGridData = new ProfileFriendGridData("", new List<FriendGridData>());
                    _hasMoreUserData = false;
                }
                
                // The no-data panel shows only when the search returned nothing.
                panelNoDataLoaded.SetActive(profileGridData.friends.Count == 0);
                //EnhancedScroller
                _scrollerUserList.ReloadData();
            }
            finally
            {
                await ShowLoadingCentreWindowPopup(false);
            }

        }
        
        /// <summary>
        /// Avatar search pages through a Pager with page number and size instead of an offset, and
        /// shows no loading popup.
        /// </summary>
        private async void LoadAvatarData(string keyword)
        {
            titleText.text = $"Result for \"{keyword}\" in Avatar"; 
            
            _currentAvatarKeyword = keyword;
            _currentAvatarPage = 1;
            _loadingAvatar = false;
            _hasMoreAvatarData = true;
            _avatarGridData = new List<AvatarGridData>();

            // A new search always requests page 1 with 20 items.
            var pager = new Pager {page = _currentAvatarPage, size = PageSize};
            var res = await _elrenexApi.AvatarServiceClient.SearchAvatarAsync(keyword, pager);

            if (res?.data != null && res.data.Count > 0)
            {
                _avatarGridData = _avatarPanelDataController.ConvertToAvatarGridDataList(res.data);
                if (res.data.Count < PageSize)
                {
                    _hasMoreAvatarData = false;
                }
            }
            else
            {
                _avatarGridData = new List<AvatarGridData>();
                _hasMoreAvatarData = false;
            }

            // The no-data panel shows only when the search returned nothing.
            panelNoDataLoaded.SetActive(_avatarGridData.Count == 0);
            //EnhancedScroller
            _scrollerAvatarList.ReloadData();
        }
        
        /// <summary>
        /// World search pages by item offset, starting at 0 for a new keyword.
        /// </summary>
        private async void LoadWorldData(string keyword)
        {
            titleText.text = $"Result for \"{keyword}\" in World"; 
            
            _currentWorldKeyword = keyword;
            _currentWorldOffset = 0;
            _loadingWorld = false;
            _hasMoreWorldData = true;
            _worldCategoryListData = new List<WorldGridData>();
                
            var res =
                await _worldServiceClient.GetListWorldByName(keyword, PageSize, _currentWorldOffset, false);

            // An empty or missing item list ends paging and leaves an empty grid.
            if (res?.Items != null && res.Items.Count > 0)
            {
                _worldCategoryListData = _worldPanelDataController.ConvertToWorldGridDataList(res.Items);
                if (res.Items.Count < PageSize)
                {
                    _hasMoreWorldData = false;
                }
            }
            else
            {
                _worldCategoryListData = new List<WorldGridData>();
                _hasMoreWorldData = false;
            }

            panelNoDataLoaded.SetActive(_worldCategoryListData.Count == 0);
            //EnhancedScroller
            _scrollerWorldList.ReloadData();
        }

        /// <summary>
        /// Shows the loading popup under this panel's transform, or hides it.
        /// </summary>
        private async Task ShowLoadingCentreWindowPopup(bool isShow = true)
        {
            if (isShow)
            {
                await _popupManager.Show<LoadingPopup>(transform, false);
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
            }
        }
        
        /// <summary>
        /// Fire-and-forget from OnDisable; any exception from hiding the popup during deactivation
        /// is caught and discarded.
        /// </summary>
        private async void DismissLoadingWhenPanelDisabled()
        {
            try
            {
                await ShowLoadingCentreWindowPopup(false);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #region EnhancedScroller
        
        /// <summary>
        /// Row count for a scroller is ceil(items / 6) plus one loading row while more data may
        /// exist; for example 20 worlds with more pending give 4 + 1 = 5 cells, and a null or empty
        /// list gives 0.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (scroller == _scrollerWorldList)
            {
                int normalCells = Mathf.CeilToInt((_worldCategoryListData?.Count ?? 0) / (float)CellsPerRow);
                if (_hasMoreWorldData)
                {
                    normalCells += 1;
                }
                return normalCells;
            }
            if (scroller == _scrollerAvatarList)
            {
                int normalCells = Mathf.CeilToInt((_avatarGridData?.Count ?? 0) / (float)CellsPerRow);
                if (_hasMoreAvatarData)
                {
                    normalCells += 1;
                }
                return normalCells;
            }
            if (scroller == _scrollerUserList)
            {
                int normalCells = Mathf.CeilToInt((profileGridData?.friends?.Count ?? 0) / (float)CellsPerRow);
                if (_hasMoreUserData)
                {
                    normalCells += 1;
                }
                return normalCells;
            }

            // Any scroller other than these three gets no cells.
            return 0;
        }

        /// <summary>
        /// Every row, loading row included, has the same fixed height.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return 287f;
        }

        /// <summary>
        /// dataIndex is a row number; a row equal to the count of data rows is the trailing loading
        /// row, and any other row is given the whole list plus the index of its first item,
        /// dataIndex * 6, so row 2 starts at item 12.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            if (scroller == _scrollerWorldList)
            {
                //Handle loading cell
                int currentRowCount = Mathf.CeilToInt((_worldCategoryListData?.Count ?? 0) / (float)CellsPerRow);
                // Matches the extra row counted in GetNumberOfCells only while more data is
                // expected.
                if (_hasMoreWorldData && dataIndex == currentRowCount)
                {
                    return scroller.GetCellView(loadingCellViewPrefab);
                }

                var cellView = scroller.GetCellView(_cellViewWolrdPrefab) as WorldCategoryListCellView;
                var nDataIndex = dataIndex * CellsPerRow;
                cellView.SetData(_worldCategoryListData, nDataIndex, ItemCellViewSelected);
                return cellView;
            }

            if (scroller == _scrollerAvatarList)
            {
                //Handle loading cell
                int currentRowCount = Mathf.CeilToInt((_avatarGridData?.Count ?? 0) / (float)CellsPerRow);
                if (_hasMoreAvatarData && dataIndex == currentRowCount)
                {
                    return scroller.GetCellView(loadingCellViewPrefab);
                }

                
                var cellView = scroller.GetCellView(_cellViewAvatarPrefab) as AvatarCategoryListCellView;
                var nDataIndex = dataIndex * CellsPerRow;
                cellView.SetData(_avatarGridData, nDataIndex, ItemAvatarCellViewSelected);
                return cellView;
            }

            if (scroller == _scrollerUserList)
            {
                //Handle loading cell
                int currentRowCount = Mathf.CeilToInt((profileGridData?.friends?.Count ?? 0) / (float)CellsPerRow);
                if (_hasMoreUserData && dataIndex == currentRowCount)
                {
                    return scroller.GetCellView(loadingCellViewPrefab);
                }
                
                var cellView = scroller.GetCellView(_cellViewUserPrefab) as FriendSearchCellView;
                var nDataIndex = dataIndex * CellsPerRow;
                cellView.SetData(profileGridData.friends, nDataIndex, ItemFriendCellViewSelected);
                return cellView;
            }
            
            // Any other scroller gets no cell view.
            return null;
        }

        /// <summary>
        /// Opens the social panel from the main menu's left window and passes the chosen user's id,
        /// as a string, to its profile panel; it does nothing if the screen or its left window is
        /// missing.
        /// </summary>
        private async void ItemFriendCellViewSelected(FriendItemRowCellView rowcellview)
        {
            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
            if (mainMenuScreen == null) return;
            if (mainMenuScreen.LeftWindow == null) return;
            
            //Show social panel
            var _socialPanelInstance = await mainMenuScreen.LeftWindow.OnShowSocialPanel(false);
            if (_socialPanelInstance != null)
            {
                var profilePanelController = _socialPanelInstance.GetComponentInChildren<ProfilePanelController>(true);
                if (profilePanelController != null)
                {
                    profilePanelController.SetInitialProfileUserId(rowcellview.FriendItemViewModel.FriendId
                        .ToString());
                }
            }
            // The main menu is turned to face the camera even if the social panel came back null.
            _screenManager.DisplayUIFacingCamera(mainMenuScreen.gameObject);
        }

        /// <summary>
        /// Handles three cases: a null cell clears every selection; a cell whose view model reports
        /// not selected clears every selection and shows the current avatar again; otherwise only
        /// the item at the cell's DataIndex is marked selected and its detail window opens.
        /// </summary>
        private void ItemAvatarCellViewSelected(AvatarItemRowCellView cellView)
        {
            //Handle event unselect all cell when create new 
            if (cellView == null)
            {
                _avatarGridData.ForEach(data => data.Selected = false);
                return;
            }
            var dataIndex = cellView.DataIndex;
            //Handle event unselect
            if (!cellView.AvatarItemViewModel.IsSelected)
            {
                _avatarGridData.ForEach(data => data.Selected = false);
                //Show current avatar detail when unselect item
                ShowCurrentAvatarDetail();
                return;
            }
            // DataIndex is compared with indexes of the full list, so it is treated as the item's
            // position across all rows and not within its row.
            for (int i = 0; i < _avatarGridData.Count; i++)
            {
                _avatarGridData[i].Selected = dataIndex == i;
            }
            ShowAvatarDetailWindow(cellView.AvatarItemViewModel.AvatarVersionsResponse);
        }
        
        /// <summary>
        /// Hides the world detail window first, since both detail windows are placed at the same
        /// right-hand position under the main menu.
        /// </summary>
        private async void ShowAvatarDetailWindow(AvatarVersionsResponse avatarData)
        {
            await _windowManager.Hide<WorldDetailWindow>();
            WindowConfig config;
            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
            config = new WindowConfigBuilder()
                .WithPosition(WindowConstConfig.RightWindowTrans)
                .WithRotation(WindowConstConfig.RightWindowRotation)
                .WithParent(mainMenuScreen.transform)
                .Build();
            var res = await _windowManager.Show<AvatarDetailWindow>(false, config: config);
            var avatarDetailController = res.GetComponent<AvatarDetailController>();
            avatarDetailController.Initialize(avatarData);
            // Removing the handler before adding it keeps one subscription when the same window
            // instance is shown again.
            avatarDetailController.AvatarUsedCompleted -= OnListenerAvatarUsedCompleted;
            avatarDetailController.AvatarUsedCompleted += OnListenerAvatarUsedCompleted;
        }
        
        /// <summary>
        /// Redraws the avatar grid after an avatar is used, but only while that grid is visible;
        /// the bool argument is ignored.
        /// </summary>
        private void OnListenerAvatarUsedCompleted(bool obj)
        {
            if (_scrollerAvatarList.gameObject.activeInHierarchy)
            {
                _scrollerAvatarList.ReloadData();
            }
        }
        
        /// <summary>
        /// Shows the avatar stored in client data storage, used when a search starts and when a
        /// selection is cleared.
        /// </summary>
        private void ShowCurrentAvatarDetail()
        {
            AvatarVersionsResponse avatarData = _clientDataStorage.CurrentAvatar;
            ShowAvatarDetailWindow(avatarData);
        }

        /// <summary>
        /// Works like ItemAvatarCellViewSelected, but for the world list and world detail window.
        /// </summary>
        private void ItemCellViewSelected(WorldItemRowCellView cellView)
        {
            //Handle event unselect all cell when create new 
            if (cellView == null)
            {
                _worldCategoryListData.ForEach(data => data.Selected = false);
                return;
            }
            var dataIndex = cellView.DataIndex;
            //Handle event unselect
            if (!cellView.WorldItemViewModel.IsSelected)
            {
                _worldCategoryListData.ForEach(data => data.Selected = false);
                //Show current world detail when uselect item
                ShowCurrentWorldDetail();
                return;
            }
            for (int i = 0; i < _worldCategoryListData.Count; i++)
            {
                _worldCategoryListData[i].Selected = dataIndex == i;
            }
            ShowWorldDetailWindow(cellView.WorldItemViewModel.WorldData);
        }
        
        /// <summary>
        /// Shows the world held in client data storage, used when a search starts and when a
        /// selection is cleared.
        /// </summary>
        private void ShowCurrentWorldDetail()
        {
            WorldData worldData = _clientDataStorage.GetCurrentWorld();
            ShowWorldDetailWindow(worldData);
        }

        /// <summary>
        /// Hides the avatar detail window, then looks up the main menu screen up to three times,
        /// 100 ms apart, before logging an error and giving up; the detail window needs that screen
        /// as its parent.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData)
        {
            await _windowManager.Hide<AvatarDetailWindow>();
            WindowConfig config;
            const int maxRetries = 3;
            MainMenuScreen mainMenuScreen = null;
            for (var attempt = 0; attempt < maxRetries; attempt++)
            {
                mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen != null) break;

                Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({attempt + 1}/{maxRetries})");
                await Task.Delay(100);
            }

            if (mainMenuScreen == null)
            {
                Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                return;
            }

            config = new WindowConfigBuilder()
                .WithPosition(WindowConstConfig.RightWindowTrans)
                .WithRotation(WindowConstConfig.RightWindowRotation)
                .WithParent(mainMenuScreen.transform)
                .Build();
            // The window is shown parented to the main menu, and its controller is then given the
            // world to display.
            var res = await _windowManager.Show<WorldDetailWindow>(false, config: config);
            var worldDetailController = res.GetComponent<WorldDetailController>();
            worldDetailController.SetData(worldData);
        }

        /// <summary>
        /// Shared scroll callback for all three scrollers: it returns when no more pages exist, a
        /// load is already running, or no keyword is set. The loading flag and the new offset or
        /// page are set before awaiting, so further scroll events during the request return early;
        /// for example world offsets go 0, 20, 40 and avatar pages go 1, 2, 3.
        /// </summary>
        private async void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            if (scroller == _scrollerWorldList)
            {
                if (!_hasMoreWorldData || _loadingWorld || string.IsNullOrEmpty(_currentWorldKeyword))
                    return;

                // Loads the next page once the view reaches 98% of its scroll range.
                if (scroller.NormalizedScrollPosition >= 0.98f)
                {
                    _loadingWorld = true;
                    _currentWorldOffset += PageSize;

                    await LoadMoreWorldDataAsync();
                }
            }
            else if (scroller == _scrollerAvatarList)
            {
                if (!_hasMoreAvatarData || _loadingAvatar || string.IsNullOrEmpty(_currentAvatarKeyword))
                    return;

                if (scroller.NormalizedScrollPosition >= 0.98f)
                {
                    _loadingAvatar = true;
                    _currentAvatarPage += 1;

                    await LoadMoreAvatarDataAsync();
                }
            }
            else if (scroller == _scrollerUserList)
            {
                if (!_hasMoreUserData || _loadingUser || string.IsNullOrEmpty(_currentUserKeyword))
                    return;

                if (scroller.NormalizedScrollPosition >= 0.98f)
                {
                    _loadingUser = true;
                    _currentUserOffset += PageSize;

                    await LoadMoreUserDataAsync();
                }
            }
        }

        /// <summary>
        /// Appends the next page of worlds for the current keyword and offset, applying the same
        /// short-page rule, then reloads the grid and restores the scroll position captured just
        /// before the reload.
        /// </summary>
        private async Task LoadMoreWorldDataAsync()
        {
            var res = await _worldServiceClient.GetListWorldByName(_currentWorldKeyword, PageSize, _currentWorldOffset, false);

            if (res?.Items != null && res.Items.Count > 0)
            {
                // OnDisable sets the list to null, so it is recreated before AddRange if the panel
                // was disabled while this request was pending.
                if (_worldCategoryListData == null)
                {
                    _worldCategoryListData = new List<WorldGridData>();
                }

                var newItems = _worldPanelDataController.ConvertToWorldGridDataList(res.Items);
                _worldCategoryListData.AddRange(newItems);

                if (res.Items.Count < PageSize)
                {
                    _hasMoreWorldData = false;
                }
            }
            else
            {
                _hasMoreWorldData = false;
            }

            var previousPosition = _scrollerWorldList.ScrollPosition;
            
            _scrollerWorldList.ReloadData();

            StartCoroutine(AdjustScrollPosition(_scrollerWorldList, previousPosition));
            // Clearing the guard after the reload lets the next scroll to the bottom fetch another
            // page.
            _loadingWorld = false;
        }

        /// <summary>
        /// Same as LoadMoreWorldDataAsync, but requests by page number through a Pager.
        /// </summary>
        private async Task LoadMoreAvatarDataAsync()
        {
            var pager = new Pager {page = _currentAvatarPage, size = PageSize};
            var res = await _elrenexApi.AvatarServiceClient.SearchAvatarAsync(_currentAvatarKeyword, pager);

            if (res?.data != null && res.data.Count > 0)
            {
                if (_avatarGridData == null)
                {
                    _avatarGridData = new List<AvatarGridData>();
                }

                var newItems = _avatarPanelDataController.ConvertToAvatarGridDataList(res.data);
                _avatarGridData.AddRange(newItems);

                if (res.data.Count < PageSize)
                {
                    _hasMoreAvatarData = false;
                }
            }
            else
            {
                _hasMoreAvatarData = false;
            }

            var previousPosition = _scrollerAvatarList.ScrollPosition;

            _scrollerAvatarList.ReloadData();
            
            StartCoroutine(AdjustScrollPosition(_scrollerAvatarList, previousPosition));
            _loadingAvatar = false;
        }
        
        /// <summary>
        /// Same as LoadMoreWorldDataAsync, but for user profiles by offset.
        /// </summary>
        private async Task LoadMoreUserDataAsync()
        {
            ApiResponse<ProfileListData> res =
                await _profileServiceClient.GetListProfileSearchAsync(_currentUserKeyword, PageSize, _currentUserOffset, false);
            
            if (res?.Data?.Items != null && res.Data.Items.Count > 0)
            {
                // Recreates the container if OnDisable nulled it while the request was pending.
                if (profileGridData == null || profileGridData.friends == null)
                {
                    profileGridData = new ProfileFriendGridData("", new List<FriendGridData>());
                }

                // The converter returns a whole grid object; only its friends list is appended to
                // the existing one.
                var newProfileData = _profilePanelDataController.ConvertToProfileData(res.Data.Items, "");
                var newItems = newProfileData.friends;
                profileGridData.friends.AddRange(newItems);

                if (res.Data.Items.Count < PageSize)
                {
                    _hasMoreUserData = false;
                }
            }
            else
            {
                _hasMoreUserData = false;
            }

            var previousPosition = _scrollerUserList.ScrollPosition;

            _scrollerUserList.ReloadData();

            StartCoroutine(AdjustScrollPosition(_scrollerUserList, previousPosition));
            _loadingUser = false;
        }

        /// <summary>
        /// Waits one frame so the reloaded scroller has rebuilt its layout before the previous
        /// position is written back.
        /// </summary>
        private IEnumerator AdjustScrollPosition(EnhancedScroller scroller, float previousPosition)
        {
            yield return null;
            scroller.ScrollPosition = previousPosition;
        }
        
        #endregion

        /// <summary>
        /// Leaves exactly one scroller active, the one for the chosen search type.
        /// </summary>
        private void ShowEnhancedScroller(SearchType searchType)
        {
            HideAllEnhancedScroller();
            switch (searchType)
            {
                case SearchType.Avatar: _scrollerAvatarList.gameObject.SetActive(true);
                    break;
                case SearchType.World:
                    _scrollerWorldList.gameObject.SetActive(true);
                    break;
                case SearchType.User:
                    _scrollerUserList.gameObject.SetActive(true);
                    break;
            }
        }

        private void HideAllEnhancedScroller()
        {
            _scrollerAvatarList.gameObject.SetActive(false);
            _scrollerWorldList.gameObject.SetActive(false);
            _scrollerUserList.gameObject.SetActive(false);
        }

        /// <summary>
        /// Notifies listeners and dismisses the loading popup, then detaches the scroll callbacks
        /// and clears all three scrollers and nulls every data list; OnEnable rebuilds this state,
        /// and GetNumberOfCells copes with the null lists in between.
        /// </summary>
        private void OnDisable()
        {
            OnCloseSearchResultPanel?.Invoke();
            DismissLoadingWhenPanelDisabled();

            //  Reset EnhancedScroller to initial state
            if (_scrollerAvatarList != null)
            {
                _scrollerAvatarList.scrollerScrolled = null;
                _scrollerAvatarList.ClearAll();
            }
            if (_scrollerWorldList != null)
            {
                _scrollerWorldList.scrollerScrolled = null;
                _scrollerWorldList.ClearAll();
            }
            if (_scrollerUserList != null)
            {
                _scrollerUserList.scrollerScrolled = null;
                _scrollerUserList.ClearAll();
            }

            //  Reset world pagination data
            _currentWorldKeyword = string.Empty;
            _currentWorldOffset = 0;
            _loadingWorld = false;
            _hasMoreWorldData = false;
            _worldCategoryListData = null;

            //  Reset avatar pagination data
            _currentAvatarKeyword = string.Empty;
            _currentAvatarPage = 0;
            _loadingAvatar = false;
            _hasMoreAvatarData = false;
            _avatarGridData = null;
            
            //  Reset user pagination data
            _currentUserKeyword = string.Empty;
            _currentUserOffset = 0;
            _loadingUser = false;
            _hasMoreUserData = false;
            profileGridData = null;

            panelNoDataLoaded?.SetActive(false);
        }

        /// <summary>
        /// Removes the back button listener added in OnEnable and drops all close subscribers.
        /// </summary>
        private void OnDestroy()
        {
            btnBackToHome.onClick.RemoveAllListeners();
            OnCloseSearchResultPanel = null;
        }
    }
}
