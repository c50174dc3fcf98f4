/*
 * Drives an avatar browsing panel with two views: a scroller with one row per avatar category, and
 * a second scroller that lists a single category in pages of 24, six cells per row. Data comes
 * from the AvatarPanelDataController, and its revalidation callbacks, avatar-use events and
 * interaction stats events patch the two in-memory lists, followed by a debounced scroller reload.
 * One selection is shared across both lists through Selected flags, SelectedAvatar and an encoded
 * _lastSelectedDataIndex, and each new selection opens the detail window. Awake must run before
 * OnEnable, which starts loading one frame later; OnDisable tears the state down.
 */
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI;
using TORREBEX.UI.Features.Commonn;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using System;

namespace RENLELOR.Features.MainMenu.Avatars
{
    /// <summary>
    /// One instance is the delegate for both scrollers, so GetNumberOfCells, GetCellViewSize and
    /// GetCellView branch on which scroller is asking.
    /// </summary>
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class AvatarPanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        /// <summary>
        /// The explore and "my" toggles both route to UpdateTabs, which reads
        /// _toggleExploreAvatar.isOn to decide which category set to fetch.
        /// </summary>
        [SerializeField] private Toggle _toggleExploreAvatar;
        [SerializeField] private Toggle _toggleMyAvatar;
        /// <summary>
        /// Each cell of this scroller is one whole category, so its data index equals the index
        /// into _avatarCategoriesData.
        /// </summary>
        [SerializeField] private EnhancedScroller _scrollerCategories;
        /// <summary>
        /// Each cell of this scroller is one row of numberOfCellsPerRow avatars from
        /// _avatarCategoryListData, plus one trailing loading cell while _hasMoreData is true.
        /// </summary>
        [SerializeField] private EnhancedScroller _scrollerCategoryList;
        [SerializeField] private EnhancedScrollerCellView _categoriesCellViewPrefab;
        [SerializeField] private EnhancedScrollerCellView _categoryListCellViewPrefab;

        /// <summary>
        /// Only one of these two containers is active at a time; OnShowAllClicked and
        /// OnBackToCategories swap them.
        /// </summary>
        [SerializeField] private GameObject _containerCategories;
        [SerializeField] private GameObject _containerCategoriesList;
        [SerializeField] private Button _btnBackContainerCategories;
        /// <summary>
        /// Options are rebuilt by InitializeDropdown, and the option text is passed unchanged as
        /// the category name to the data controller.
        /// </summary>
        [SerializeField] private TMP_Dropdown _dropdownCategoryList;

        /// <summary>
        /// Returned by GetCellView for the extra row that GetNumberOfCells adds while more pages
        /// may exist.
        /// </summary>
        [SerializeField] private LoadingCellView loadingCellViewPrefab;
        
        /// <summary>
        /// One entry per category, each holding its own avatars list; UpdateTabs replaces the list
        /// object, while LoadData clears and refills it in place.
        /// </summary>
        private List<AvatarCategoryGridData> _avatarCategoriesData = new();
        /// <summary>
        /// Flat list for the category shown in the full view; page 1 replaces it and each later
        /// page is appended to the end.
        /// </summary>
        private List<AvatarGridData> _avatarCategoryListData = new();
        
        /// <summary>
        /// Decides how _lastSelectedDataIndex is decoded and which scroller the debounced reload
        /// refreshes.
        /// </summary>
        private bool _isShowingCategoryList = false;
        /// <summary>
        /// Row width used both to encode a category-view selection (category * 6 + position) and to
        /// turn the flat list into rows.
        /// </summary>
        private int numberOfCellsPerRow = 6;
        /// <summary>
        /// Returned for every cell of both scrollers, whatever the scroll axis.
        /// </summary>
        private float _cellViewSize = 287;// Width or Height of each element
        /// <summary>
        /// Cancelled and replaced on enable and on tab change, and set to null on disable; its
        /// token is only passed to the avatar-detail API call.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private AvatarPanelDataController _avatarPanelDataController;
        
        /// <summary>
        /// In the category view this holds categoryIndex * numberOfCellsPerRow + position within
        /// the category; in the full list it holds the position in _avatarCategoryListData; -1
        /// means nothing is selected.
        /// </summary>
        private int _lastSelectedDataIndex = -1;
        /// <summary>
        /// Name of the category in the full view; empty means none, which stops paging and reloads
        /// of the list.
        /// </summary>
        private string _currentFullCategory = string.Empty;
        /// <summary>
        /// 1-based page number; incremented before each LoadMoreDataAsync and reset to 1 whenever
        /// page 1 is refetched.
        /// </summary>
        private int _currentPage = 1;
        
        /// <summary>
        /// Set when an avatar is selected and cleared on deselection; AvatarSelected is raised with
        /// the new value, or with null on deselection.
        /// </summary>
        public AvatarGridData SelectedAvatar { get; private set; }
        public event Action<AvatarGridData> AvatarSelected;
        
        /// <summary>
        /// Read only by FindDefaultSelection.
        /// </summary>
        public string InitialSelectedAvatarId { get; set; } = null;
        private Coroutine _loadDataCoroutine;
        /// <summary>
        /// Prevents ScrollerScrolled from starting a second page request while one is in flight.
        /// </summary>
        private bool _loadingNew = false;
        /// <summary>
        /// True after a full page of 24 arrives; it adds the loading row and allows further paging.
        /// </summary>
        private bool _hasMoreData = false;

        [Inject] private ScreenManager _screenManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private Elrenex.Core.ElrenexApiSdk.ElrenexApi _elrenexApi;
        [Inject] private MainMenuDataManager _mainMenuDataManager;
        [Inject] private Elrenex.Shared.DataStorage.ClientDataStorage _clientDataStorage;
        [Inject] private Elrenex.Service.Interaction.InteractionServiceClient _interactionServiceClient;

        /// <summary>
        /// Incremented on every enable and disable. LoadData captures it and stops after each await
        /// if it has changed, so a load from an earlier activation cannot hide the popup or reload
        /// the scroller.
        /// </summary>
        private int _loadRequestId;
        /// <summary>
        /// Captured in Awake on Unity's main thread so ReloadScrollers can post coroutine starts
        /// back to it.
        /// </summary>
        private System.Threading.SynchronizationContext _mainThreadSyncContext;
        /// <summary>
        /// Set while a debounced reload is queued, so repeated ReloadScrollers calls collapse into
        /// one reload.
        /// </summary>
        private bool _isReloadPending = false;

        /// <summary>
        /// Each listener and event added here is removed in OnDisable, so repeated enable and
        /// disable cycles do not stack handlers.
        /// </summary>
        private void OnEnable()
        {
            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            
            // The previous source is cancelled before it is replaced, so a detail request still
            // pending from an earlier activation ends with OperationCanceledException.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            _toggleExploreAvatar.onValueChanged.AddListener(OnChangeExploreAvatar);
            _toggleMyAvatar.onValueChanged.AddListener(OnChangeMyAvatar);
            _btnBackContainerCategories.onClick.AddListener(OnBackToCategories);
            // Only the category scroller gets its delegate here; the list scroller receives it in
            // OnShowAllClicked.
            _scrollerCategories.Delegate = this;
            _loadRequestId++; // Invalidate any old loads
            // Fire-and-forget: the popup is hidden by LoadData when loading finishes or comes back
            // empty, or by OnDisable.
            _ = ShowLoadingCentreWindowPopup(true);
            // Loading waits one frame in the coroutine; the handle is kept so OnDisable can stop
            // it if the panel closes first.
            _loadDataCoroutine = StartCoroutine(DelayedLoadDataCoroutine(_loadRequestId));
            // The current avatar's detail window opens at once, before any category data has
            // arrived.
            ShowCurrentAvatarDetail();
            _interactionServiceClient.OnAvatarStatsUpdated += OnAvatarStatsUpdated;
        }

        /// <summary>
        /// Shows or hides the loading popup; when shown, it is parented to this panel's transform.
        /// </summary>
        async Task ShowLoadingCentreWindowPopup(bool isShow = true)
        {
            if (isShow)
            {
                await _popupManager.Show<Popups.LoadingPopup>(this.transform, false, null, false);
            }
            else
            {
                await _popupManager.Hide<Popups.LoadingPopup>();
            }
        }

        /// <summary>
        /// The async void wrapper lets OnDisable hide the popup without awaiting, and it discards
        /// any exception from a popup that is already gone.
        /// </summary>
        private async void DismissLoadingWhenPanelDisabled()
        {
            try
            {
                await ShowLoadingCentreWindowPopup(false);
            }
            catch (Exception)
            {
                // Ignored since UI may already be destroyed
            }
        }

        /// <summary>
        /// No-op when storage holds no current avatar; otherwise the detail window switches back to
        /// that avatar.
        /// </summary>
        private void ShowCurrentAvatarDetail()
        {
            if (_clientDataStorage.CurrentAvatar == null) return;
            ShowAvatarDetailWindow(_clientDataStorage.CurrentAvatar);   
        }
        
        /// <summary>
        /// Carries the request id into LoadData so a load scheduled before a disable is recognised
        /// as stale.
        /// </summary>
        IEnumerator DelayedLoadDataCoroutine(int requestId)
        {
            yield return null; // Wait 1 frame to let the scroller initialize its layout
            
            LoadData(requestId);
        }

        private void Awake()
        {
            // Unity calls Awake on the main thread, so this context points at that thread.
            _mainThreadSyncContext = SynchronizationContext.Current;

            _avatarPanelDataController = _mainMenuDataManager.AvatarPanelDataController;
            // Only logs when the data controller is missing; execution continues.
            if (!_avatarPanelDataController)
            {
                Debug.LogError("AvatarPanelDataController not found!");
            }
        }

        private void OnChangeExploreAvatar(bool isSelect)
        {
            // The bool is ignored; UpdateTabs reads the toggle states itself.
            UpdateTabs();
        }

        private void OnChangeMyAvatar(bool isSelect)
        {
            UpdateTabs();
        }
        
        /// <summary>
        /// Empties the category list and reloads the scroller before awaiting, so old rows
        /// disappear while the new tab's categories load. After the fetch it rebuilds the dropdown
        /// for the tab, selects the current avatar and reloads again.
        /// </summary>
        private async void UpdateTabs()
        {
            _cancellationTokenSource?.Cancel();
            // SelectAvatarByIdAsync calls started after this use the new token, while requests
            // made with the old one are cancelled.
            _cancellationTokenSource = new CancellationTokenSource();
            
            bool isExplore = _toggleExploreAvatar.isOn;
            
            _avatarCategoriesData.Clear();
            
            _scrollerCategories.ReloadData();
            if (isExplore)
            {
                // Assigning a new list does not affect OnCategoryRevalidated, because that
                // callback reads the field each time it runs rather than holding the old list.
                _avatarCategoriesData = await _avatarPanelDataController.GetExploreCategoriesAvatarsAsync(false, OnCategoryRevalidated);
            }
            else
            {
                _avatarCategoriesData = await _avatarPanelDataController.GetMyCategoriesAvatarsAsync(false, OnCategoryRevalidated);
            }
            
            // No category name is passed, so the dropdown falls back to option 0.
            InitializeDropdown();

            if (_clientDataStorage.CurrentAvatar != null)
            {
                await SelectAvatarByIdAsync(_clientDataStorage.CurrentAvatar.id);
            }
            
            _scrollerCategories.ReloadData();
        }

        /// <summary>
        /// Always loads the explore set, whatever tab was last shown. The flow is: clear old
        /// selection flags, fetch categories, select the current avatar, hide the loading popup,
        /// then reload the scroller.
        /// </summary>
        private async void LoadData(int requestId)
        {
            ResetAvatarSelections();
            // OnDisable sets the source to null; it is recreated here so the detail fallback in
            // SelectAvatarByIdAsync has a token to cancel.
            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            // SetIsOnWithoutNotify moves the toggle to explore without firing
            // OnChangeExploreAvatar, which would start a second fetch through UpdateTabs.
            _toggleExploreAvatar.SetIsOnWithoutNotify(true);
            // Load fresh data
            _avatarCategoriesData.Clear();
            _avatarCategoriesData.AddRange(await _avatarPanelDataController.GetExploreCategoriesAvatarsAsync(false, OnCategoryRevalidated));
            
            // The panel was disabled or re-enabled while awaiting, so the rest of this load is
            // abandoned.
            if (requestId != _loadRequestId) return; // Double checking after await

            // Ensure we reset before reloading data structures
            if (_avatarCategoriesData.Count == 0)
            {
                // With no categories there is nothing to select, so only the popup is hidden and
                // the scroller is not reloaded.
                _lastSelectedDataIndex = -1;
                if (requestId == _loadRequestId)
                    await ShowLoadingCentreWindowPopup(false);
                return;
            }
            
            if (_clientDataStorage.CurrentAvatar != null)
            {
                await SelectAvatarByIdAsync(_clientDataStorage.CurrentAvatar.id);
            }

            // The selection await may also span a disable, so the id is checked again before
            // touching the UI.
            if (requestId != _loadRequestId) return; // Double checking after waiting
            
            await ShowLoadingCentreWindowPopup(false);
            // The reload comes after the selection so the first drawn rows already carry the
            // Selected flags.
            _scrollerCategories.ReloadData();
            _loadingNew = false;
        }

        /// <summary>
        /// Receives fresher data for one category from the data controller. If the id sequence is
        /// unchanged, fields are copied onto the existing objects so bound cell views and scroll
        /// position stay put; otherwise the list is replaced, the selection is re-established, and
        /// the visible row is rebound.
        /// </summary>
        private void OnCategoryRevalidated(string categoryName, AvatarsPagination freshData)
        {
            if (_avatarCategoriesData == null) return;
            
            int index = _avatarCategoriesData.FindIndex(c => c.categoryName == categoryName);
            if (index >= 0)
            {
                // Unknown category names and responses without data are ignored.
                if (freshData?.data != null)
                {
                    var currentCategory = _avatarCategoriesData[index];
                    var freshList = _avatarPanelDataController.ConvertToAvatarGridDataList(freshData.data);

                    // Check if data changed (simple structural check or count check)
                    bool hasChanged = false;
                    // A null current list or a different count counts as a change without
                    // comparing ids.
                    if (currentCategory.avatars == null || currentCategory.avatars.Count != freshList.Count)
                    {
                        hasChanged = true;
                    }
                    else
                    {
                        for (int i = 0; i < freshList.Count; i++)
                        {
                            // Ids are compared position by position; for example, current [a, b,
                            // c] against fresh [a, c, b] differs at index 1 and counts as changed.
                            if (currentCategory.avatars[i]?.id != freshList[i]?.id)
                            {
                                hasChanged = true;
                                break;
                            }
                        }
                    }

                    if (!hasChanged)
                    {
                        // Data is the same. Update in place to preserve scroll position.
                        Debug.Log($"[AvatarPanel] OnCategoryRevalidated: Category '{categoryName}' data did not change. Updating in-place.");
                        // Selected is not among the copied fields, so the current selection
                        // survives an in-place update.
                        for (int i = 0; i < freshList.Count; i++)
                        {
                            var existingData = currentCategory.avatars[i];
                            var freshData_item = freshList[i];
                            if (existingData != null && freshData_item != null)
                            {
                                existingData.name = freshData_item.name;
                                existingData.description = freshData_item.description;
                                existingData.versions = freshData_item.versions;
                                existingData.userLiked = freshData_item.userLiked;
                                existingData.likedCount = freshData_item.likedCount;
                                existingData.selectedCount = freshData_item.selectedCount;
                                existingData.ownerId = freshData_item.ownerId;
                                existingData.gender = freshData_item.gender;
                                existingData.region = freshData_item.region;
                                existingData.source = freshData_item.source;
                                existingData.styles = freshData_item.styles;
                                existingData.tags = freshData_item.tags;
                                existingData.types = freshData_item.types;
                                existingData.extendInfo = freshData_item.extendInfo;
                                existingData.createdAt = freshData_item.createdAt;
                                existingData.updatedAt = freshData_item.updatedAt;
                                existingData.LikeStatus = freshData_item.LikeStatus;
                            }
                        }
                    }
                    else
                    {
                        Debug.Log($"[AvatarPanel] OnCategoryRevalidated: Category '{categoryName}' data changed. Replacing list and reloading scroller.");
                        // The new objects carry whatever Selected state the conversion gave them,
                        // so the selection is applied again below.
                        currentCategory.avatars = freshList;

                        // Re-evaluate selection index since array contents/count could have changed
                        if (SelectedAvatar != null)
                        {
                            bool stillOnSameCategoryRow = false;
                            // True only in the category view when the stored index decodes to this
                            // category; for example, stored 14 gives category 14 / 6 = 2. The
                            // decode runs against the new list, so a position beyond its length
                            // counts as not the same row.
                            if (!_isShowingCategoryList && _lastSelectedDataIndex >= 0 && 
                                CalculateIndices(_lastSelectedDataIndex, out int lastCat, out int lastWorld))
                            {
                                stillOnSameCategoryRow = (lastCat == index);
                            }

                            // When the selected avatar's id is still in this row, the new object
                            // is flagged and becomes SelectedAvatar, and the index is re-encoded
                            // from its new position.
                            int foundIndex = currentCategory.avatars.FindIndex(a => a.id == SelectedAvatar.id);
                            if (foundIndex >= 0 && stillOnSameCategoryRow)
                            {
                                var newlySelected = currentCategory.avatars[foundIndex];
                                newlySelected.Selected = true;
                                SelectedAvatar = newlySelected;
                                _lastSelectedDataIndex = index * numberOfCellsPerRow + foundIndex;
                            }
                            else if (!_isShowingCategoryList && _lastSelectedDataIndex >= 0 && stillOnSameCategoryRow)
                            {
                                // Reached when the selected avatar is no longer in this row's new
                                // list: the selection is cleared, listeners get null, and the
                                // detail window returns to the current avatar.
                                _lastSelectedDataIndex = -1;
                                SelectedAvatar = null;
                                AvatarSelected?.Invoke(null);
                                ShowCurrentAvatarDetail();
                            }
                        }

                        // Sweep visible cell views that might contain stale references!
                        if (_scrollerCategories.gameObject.activeInHierarchy)
                        {
                            // Only the cell showing this category is rebound; a row that is not
                            // visible picks up the new list through GetCellView when it next
                            // appears.
                            var cell = _scrollerCategories.GetCellViewAtDataIndex(index) as AvatarCategoriesCellView;
                            if (cell != null)
                            {
                                int firstDataIndex = index * numberOfCellsPerRow;
                                // The cell is rebound with the category row's base index, category
                                // * 6, the same base GetCellView uses.
                                cell.SetData(currentCategory, firstDataIndex, CellViewSelected);
                                cell.OnShowAllClicked = OnShowAllClicked;

                                // Re-bind listeners on row cell views
                                foreach (AvatarItemRowCellView rowCell in cell.rowCellViews)
                                {
                                    if (rowCell != null)
                                    {
                                        // Removing before adding leaves a single subscription even
                                        // when the same cell view is rebound many times.
                                        rowCell.CurrentAvatarUsed -= OnAvatarUsed;
                                        rowCell.CurrentAvatarUsed += OnAvatarUsed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies fresher data only when the full list is showing this same category. Items are
        /// matched by id and their fields overwritten; nothing is added, removed or reordered, so
        /// pages loaded so far keep their positions.
        /// </summary>
        private void OnCategoryListRevalidated(string categoryName, AvatarsPagination freshData)
        {
            if (freshData?.data == null || !_isShowingCategoryList || _currentFullCategory != categoryName) return;
            
            var freshList = _avatarPanelDataController.ConvertToAvatarGridDataList(freshData.data);
            
            // Check for linear updates
            bool hasUpdatedAny = false;
            if (_avatarCategoryListData != null)
            {
                foreach (var fresh in freshList)
                {
                    // Null entries in the fresh list are skipped; fresh items with no matching id
                    // in the active list are dropped.
                    if (fresh == null) continue;
                    
                    // Find corresponding item in the active list
                    AvatarGridData existing = null;
                    // Linear search by id for each fresh item, so the cost grows with fresh count
                    // times list length.
                    for (int i = 0; i < _avatarCategoryListData.Count; i++)
                    {
                        if (_avatarCategoryListData[i] != null && _avatarCategoryListData[i].id == fresh.id)
                        {
                            existing = _avatarCategoryListData[i];
                            break;
                        }
                    }
                    
                    if (existing != null)
                    {
                        existing.name = fresh.name;
                        existing.description = fresh.description;
                        existing.versions = fresh.versions;
                        existing.userLiked = fresh.userLiked;
                        existing.likedCount = fresh.likedCount;
                        existing.selectedCount = fresh.selectedCount;
                        existing.ownerId = fresh.ownerId;
                        existing.gender = fresh.gender;
                        existing.region = fresh.region;
                        existing.source = fresh.source;
                        existing.styles = fresh.styles;
                        existing.tags = fresh.tags;
                        existing.types = fresh.types;
                        existing.extendInfo = fresh.extendInfo;
                        existing.createdAt = fresh.createdAt;
                        existing.updatedAt = fresh.updatedAt;
                        existing.LikeStatus = fresh.LikeStatus;
                        hasUpdatedAny = true;
                    }
                }
            }
            
            if (hasUpdatedAny && _scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
            {
                // Rebinds every data row that has a live cell view; for example, 30 items give
                // ceil(30 / 6) = 5 rows, indices 0 to 4, and the loading row is left alone.
                int numberOfVisibleRows = Mathf.CeilToInt(_avatarCategoryListData.Count / (float)numberOfCellsPerRow);
                for (int dataIndex = 0; dataIndex < numberOfVisibleRows; dataIndex++)
                {
                    var cell = _scrollerCategoryList.GetCellViewAtDataIndex(dataIndex) as AvatarCategoryListCellView;
                    if (cell != null)
                    {
                        int firstDataIndex = dataIndex * numberOfCellsPerRow;
                        cell.SetData(_avatarCategoryListData, firstDataIndex, ItemCellViewSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the id up in the category data first, and the first category containing it wins:
        /// that avatar is selected and the index is encoded. Otherwise it only fetches the avatar's
        /// detail from the API and shows it, without changing any Selected flag.
        /// </summary>
        private async Task SelectAvatarByIdAsync(string avatarId)
        {
            if (string.IsNullOrEmpty(avatarId))
            {
                Debug.LogWarning("[Avatar] SelectAvatarById - avatarId is null or empty");
                return;
            }
            
            // 1. Local search in existing categories first
            for (int catIdx = 0; catIdx < _avatarCategoriesData.Count; catIdx++)
            {
                // Only the category data is searched here, not the full-list data.
                var avatarsList = _avatarCategoriesData[catIdx].avatars;
                if (avatarsList == null) continue;
                
                int worldIdx = avatarsList.FindIndex(w => w?.id == avatarId);
                if (worldIdx >= 0)
                {
                    DeselectAllAvatarsExcept(catIdx, worldIdx);
                    SetAvatarSelection(catIdx, worldIdx, true);
                    // For example, category 1, position 3 encodes to 1 * 6 + 3 = 9.
                    _lastSelectedDataIndex = catIdx * numberOfCellsPerRow + worldIdx;

                    Debug.Log($"[Avatar] SelectAvatarById - Avatar selected successfully. Last selected index: {_lastSelectedDataIndex}");
                    return;
                }
            }

            // 2. Fetch details from API as fallback (e.g. for personal/current custom user avatars that aren't templates)
            var cancellationToken = _cancellationTokenSource?.Token ?? CancellationToken.None;
            try
            {
                var avatarDetail = await _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(avatarId, cancellationToken);
                if (avatarDetail != null)
                {
                    ShowAvatarDetailWindow(avatarDetail);
                    Debug.Log($"[Avatar] Show avatar detail with api data {avatarDetail.name}");
                }
                else
                {
                    Debug.LogWarning($"[Avatar] GetAvatarDetailAsync returned null for id {avatarId}");
                }
            }
            catch (OperationCanceledException)
            {
                // Task was cancelled because panel closed/disabled
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Avatar] SelectAvatarByIdAsync failed to load detail for {avatarId}: {ex}");
            }
        }

        /// <summary>
        /// Callback from category rows. The cell's view model already holds the toggled state, so
        /// IsSelected false means the user deselected, and every flag is cleared. It returns
        /// silently when DataIndex does not decode to an existing avatar.
        /// </summary>
        private void CellViewSelected(AvatarItemRowCellView cellView)
        {
            if (cellView == null || !CalculateIndices(cellView.DataIndex, out int catIdx, out int worldIdx)) return;

            Debug.Log($"[AvatarPanel] CellViewSelected: {cellView.AvatarItemViewModel.Name}, index={cellView.DataIndex}, IsSelected={cellView.AvatarItemViewModel.IsSelected}");

            if (!cellView.AvatarItemViewModel.IsSelected)
            {
                // Passing (-1, -1) matches no position, so every avatar in both lists is
                // deselected.
                DeselectAllAvatarsExcept(-1, -1);
                _lastSelectedDataIndex = -1;
                SelectedAvatar = null;
                AvatarSelected?.Invoke(null);
                Debug.Log($"CellViewSelected {cellView.AvatarItemViewModel.Name} deselected");
                // After a deselection the detail window returns to the avatar stored as current.
                ShowCurrentAvatarDetail();
                return;
            }

            // Other flags are cleared before this one is set, keeping at most one avatar marked in
            // the grid.
            DeselectAllAvatarsExcept(catIdx, worldIdx);
            SetAvatarSelection(catIdx, worldIdx, true);
            _lastSelectedDataIndex = cellView.DataIndex;
            Debug.Log($"CellViewSelected {cellView.AvatarItemViewModel.Name} selected");
        }

        /// <summary>
        /// Clears Selected on every grid avatar except the given category and position, and on
        /// every full-list avatar without exception.
        /// </summary>
        private void DeselectAllAvatarsExcept(int categoryIndex, int worldIndex)
        {
            Debug.Log($"[AvatarPanel] DeselectAllAvatarsExcept: except categoryIndex={categoryIndex}, worldIndex={worldIndex}");
            
            // Deselect all avatars in categories - optimized nested loop
            if (_avatarCategoriesData != null)
            {
                for (int catIdx = 0; catIdx < _avatarCategoriesData.Count; catIdx++)
                {
                    var avatarsList = _avatarCategoriesData[catIdx]?.avatars;
                    if (avatarsList == null) continue;
                    
                    for (int wIdx = 0; wIdx < avatarsList.Count; wIdx++)
                    {
                        if (avatarsList[wIdx] == null) continue;
                        
                        // Skip the one we want to keep selected
                        if (catIdx == categoryIndex && wIdx == worldIndex) continue;
                        
                        if (avatarsList[wIdx].Selected)
                        {
                            Debug.Log($"[AvatarPanel] Deselecting avatar in grid: {avatarsList[wIdx].name} at cat={catIdx}, w={wIdx}");
                            avatarsList[wIdx].Selected = false;
                        }
                    }
                }
            }

            // Deselect all avatars in a category list
            if (_avatarCategoryListData != null)
            {
                foreach (AvatarGridData data in _avatarCategoryListData)
                {
                    if (data != null && data.Selected)
                    {
                        Debug.Log($"[AvatarPanel] Deselecting avatar in list: {data.name}");
                        data.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears Selected on every full-list entry except listIndex, then on all grid avatars.
        /// </summary>
        private void DeselectAllAvatarsExcept(int listIndex)
        {
            // Deselect all avatars in category list
            if (_avatarCategoryListData != null)
            {
                for (int i = 0; i < _avatarCategoryListData.Count; i++)
                {
                    if (_avatarCategoryListData[i] != null && i != listIndex)
                    {
                        _avatarCategoryListData[i].Selected = false;
                    }
                }
            }

            // Also deselect any avatars in main categories (in case user switched between views)
            ResetAvatarSelections();
        }

        /// <summary>
        /// Clears every grid avatar's Selected flag, tolerating null categories, null avatar lists
        /// and null entries.
        /// </summary>
        private void ResetAvatarSelections()
        {
            if (_avatarCategoriesData == null) return;
            
            foreach (var category in _avatarCategoriesData)
            {
                category?.avatars?.ForEach(world => {if(world != null) world.Selected = false;});
            }
        }

        /// <summary>
        /// Returns (encoded index, category index, position) for InitialSelectedAvatarId, taking
        /// the first category that contains it; when the id is empty or not found it returns (0, 0,
        /// 0) even if there are no categories.
        /// </summary>
        private (int, int, int) FindDefaultSelection()
        {
            if (string.IsNullOrEmpty(InitialSelectedAvatarId) == false)
            {
                for (int categoryIndex = 0; categoryIndex < _avatarCategoriesData.Count; categoryIndex++)
                {
                    var avatars = _avatarCategoriesData[categoryIndex]?.avatars;
                    if (avatars == null) continue;
                    
                    int index = avatars.FindIndex(w => w?.id== InitialSelectedAvatarId);
                    if (index >= 0) return (categoryIndex * numberOfCellsPerRow + index, categoryIndex, index);
                }
            }

            return (0, 0, 0);
        }
        

        /// <summary>
        /// Indexes directly with no bounds check; callers pass positions from FindIndex or a
        /// successful CalculateIndices. Selecting also opens the detail window and raises
        /// AvatarSelected; deselecting only clears the flag.
        /// </summary>
        private void SetAvatarSelection(int categoryIndex, int worldIndex, bool isSelected)
        {
            var avatar = _avatarCategoriesData[ categoryIndex].avatars[ worldIndex];
            avatar.Selected = isSelected;

            if (isSelected)
            {
                SelectedAvatar = avatar;

                ShowAvatarDetailWindow(SelectedAvatar);
                AvatarSelected?.Invoke(avatar);
            }
        }

        /// <summary>
        /// Decodes _lastSelectedDataIndex according to the view currently shown, then clears that
        /// single flag.
        /// </summary>
        private void DeselectPreviousWorld()
        {
            if (_lastSelectedDataIndex < 0) return;

            if (_isShowingCategoryList)
            {
                // In category list view
                if (_lastSelectedDataIndex < _avatarCategoryListData.Count)
                {
                    // The index is bounds-checked against the list, but the entry itself is not
                    // null-checked.
                    _avatarCategoryListData[_lastSelectedDataIndex].Selected = false;
                }
            }
            else
            {
                // In main categories view
                if (CalculateIndices(_lastSelectedDataIndex, out int catIdx, out int worldIdx))
                {
                    _avatarCategoriesData[catIdx].avatars[worldIdx].Selected = false;
                }
            }
        }

        /// <summary>
        /// Splits an encoded index into category and position; for example, 14 gives category 2 and
        /// position 2, and succeeds only if category 2 exists and has at least 3 avatars. Because
        /// the position is a remainder, it always falls between 0 and 5.
        /// </summary>
        private bool CalculateIndices(int dataIndex, out int categoryIndex, out int worldIndex)
        {
            categoryIndex = -1;
            worldIndex = -1;

            // Negative indices, including -1 for no selection, return false with both outputs set
            // to -1.
            if (dataIndex < 0 || _avatarCategoriesData == null)
                return false;

            categoryIndex = dataIndex / numberOfCellsPerRow;
            worldIndex = dataIndex % numberOfCellsPerRow;

            if (categoryIndex < _avatarCategoriesData.Count)
            {
                var category = _avatarCategoriesData[categoryIndex];
                if (category == null) return false;
                
                int? worldCount = category.avatars?.Count;
                if (worldCount != null && worldIndex < worldCount) return true;
            }

            return false;
        }

        /// <summary>
        /// Async void, so callers do not wait for it. It hides any world detail window, opens the
        /// avatar detail window on the right side under the main menu screen, initializes it with
        /// the data, and listens for its use-completed event.
        /// </summary>
        private async void ShowAvatarDetailWindow(AvatarVersionsResponse avatarData)
        {
            await _windowManager.Hide<WorldDetailWindow>();

            //Show detail window
            var config = new WindowConfig().GetBuilder()
                .WithPosition(TORREBEX.UI.Features.Common.WindowConstConfig.RightWindowTrans)
                .WithRotation(TORREBEX.UI.Features.Common.WindowConstConfig.RightWindowRotation)
                .WithParent(_screenManager.GetScreen<MainMenuScreen>().transform)
                .Build();

            var avatarDetailCtrl = (await _windowManager.Show<AvatarDetailWindow>(false, config)).GetComponent<AvatarDetailController>();
            avatarDetailCtrl.Initialize(avatarData);
            // Removing before adding avoids a duplicate handler if Show hands back a window
            // instance that was already subscribed.
            avatarDetailCtrl.AvatarUsedCompleted -= OnListenerAvatarUsedCompleted;
            avatarDetailCtrl.AvatarUsedCompleted += OnListenerAvatarUsedCompleted;
           
        }

        /// <summary>
        /// The bool is ignored; completion is handled as a use of whatever avatar storage now holds
        /// as current.
        /// </summary>
        private void OnListenerAvatarUsedCompleted(bool obj)
        {
            //Show avatar selected
            OnAvatarUsed(_clientDataStorage.CurrentAvatar);
        }

        /// <summary>
        /// The category scroller has one cell per category. The list scroller has ceil(count / 6)
        /// rows plus one loading row; for example, 30 items with more data give 5 + 1 = 6 cells.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (scroller == _scrollerCategories)
            {
                return _avatarCategoriesData.Count;
            }
            else if (scroller == _scrollerCategoryList)
            {
                int rows = Mathf.CeilToInt(_avatarCategoryListData.Count / (float)numberOfCellsPerRow);
                if (_hasMoreData) rows += 1;
                return rows;
            }
            return 0;
        }

        /// <summary>
        /// Every cell in both scrollers gets the same size.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            //calculate size for each cellview ( width or height ), 
            //size depends on the axis of a scroller, 
            //for example: for a verticle scroller, you need to calculate height
            return _cellViewSize;
        }

        public EnhancedScrollerCellView GetCellView(
            EnhancedScroller scroller,
            int dataIndex,
            int cellIndex)
        {
            if (scroller == _scrollerCategories)
            {
                // The row's base index is dataIndex * 6; for example, category row 2 starts at 12,
                // matching the encoding CalculateIndices decodes.
                AvatarCategoriesCellView cellView = scroller.GetCellView(_categoriesCellViewPrefab) as AvatarCategoriesCellView;
                
                int firstDataIndex = dataIndex * numberOfCellsPerRow;
                cellView.SetData(_avatarCategoriesData[dataIndex], firstDataIndex, CellViewSelected);
                cellView.OnShowAllClicked = OnShowAllClicked;

                foreach (var row in cellView.rowCellViews)
                {
                    if (row != null)
                    {
                        row.CurrentAvatarUsed -= OnAvatarUsed;
                        row.CurrentAvatarUsed += OnAvatarUsed;
                    }
                }

                return cellView;
            }
            else if (scroller == _scrollerCategoryList)
            {
                // The loading row sits at the index just after the last data row; with 24 items
                // that is row 4.
                if (_hasMoreData && dataIndex == Mathf.CeilToInt(_avatarCategoryListData.Count / (float)numberOfCellsPerRow))
                {
                    return scroller.GetCellView(loadingCellViewPrefab);
                }
                
                AvatarCategoryListCellView cellView = scroller.GetCellView(_categoryListCellViewPrefab) as AvatarCategoryListCellView;
                
                int firstDataIndex = dataIndex * numberOfCellsPerRow;
                // The whole list is passed in with the row's base index, so the row cell reads its
                // six entries starting there.
                cellView.SetData(_avatarCategoryListData, firstDataIndex, ItemCellViewSelected);

                foreach (var row in cellView.rowCellViews)
                {
                    // Handlers are removed before being added so recycled cell views keep one
                    // subscription each.
                    row.CurrentAvatarUsed -= OnAvatarUsed;
                    row.CurrentAvatarUsed += OnAvatarUsed;
                }
                
                return cellView;
            }

            return null;
        }

        /// <summary>
        /// Handles an avatar being used: it is moved to the front of "Recently Avatars" in the
        /// loaded data, the scrollers are reloaded, and then it is selected by id.
        /// </summary>
        private void OnAvatarUsed(AvatarVersionsResponse avatarVersions)
        {
            if (avatarVersions == null) return;
            
            Debug.Log($"[Avatar] OnAvatarUsed {avatarVersions.name}");
            string avatarId = avatarVersions.id;
            
            var avatarGridData = FindAvatarGridData(avatarId);
            if (avatarGridData == null)
            {
                // If the avatar is not in either loaded list, the response is converted on its own
                // so it can still be inserted.
                avatarGridData = _avatarPanelDataController.ConvertToAvatarGridDataList(new List<AvatarVersionsResponse> { avatarVersions })[0];
            }

            // For "Recently Avatars" an existing entry is removed and a clone is inserted at
            // position 0, so the avatar moves to the front instead of being duplicated.
            if (OptimisticUpdateCategoryList("Recently Avatars", avatarId, true, avatarGridData))
            {
                ReloadScrollers();
            }

            // Not awaited; selection runs after the debounced reload has been queued.
            _ = SelectAvatarByIdAsync(avatarId);
        }
        
        /// <summary>
        /// Callback from full-list rows. A null cell only clears the list's flags; otherwise
        /// DataIndex is used as a position in _avatarCategoryListData, and the avatar is selected
        /// or the selection cleared depending on the view model's toggled state.
        /// </summary>
        private void ItemCellViewSelected(AvatarItemRowCellView cellView)
        {
            if (cellView == null)
            {
                if (_avatarCategoryListData != null)
                {
                    _avatarCategoryListData.ForEach(data => {if(data != null) data.Selected = false;});
                }
                return;
            }
            
            int index = cellView.DataIndex;

            if (!cellView.AvatarItemViewModel.IsSelected)
            {
                // Deselect all
                if (_avatarCategoryListData != null)
                {
                    _avatarCategoryListData.ForEach(data => {if(data != null) data.Selected = false;});
                }
                _lastSelectedDataIndex = -1;
                SelectedAvatar = null;
                AvatarSelected?.Invoke(null);
                ShowCurrentAvatarDetail();
                return;
            }

            // This overload also clears all grid flags, so no category row keeps a stale selection
            // while the list view is shown.
            DeselectAllAvatarsExcept(index);

            // Out-of-range or null entries leave everything deselected but do not raise
            // AvatarSelected.
            if (index >= 0 && index < _avatarCategoryListData.Count)
            {
                var avatarData = _avatarCategoryListData[index];
                if (avatarData != null)
                {
                    avatarData.Selected = true;
                    SelectedAvatar = avatarData;
                    _lastSelectedDataIndex = index;
                
                    ShowAvatarDetailWindow(SelectedAvatar);
                    AvatarSelected?.Invoke(SelectedAvatar);
                }
            }
        }
               
        /// <summary>
        /// State is reset before the await, then page 1 of 24 is fetched. More pages are assumed
        /// only when the page came back full; for example, 24 items keep the loading row, while 17
        /// remove it. Afterwards it syncs the dropdown, swaps containers, reloads, hooks paging,
        /// and selects the current avatar.
        /// </summary>
        private async void OnShowAllClicked(string categoryItem)
        {
            if (string.IsNullOrEmpty(categoryItem) || _scrollerCategoryList == null) return;
            
            _currentFullCategory = categoryItem;
            _currentPage = 1;
            _loadingNew = false;
            _hasMoreData = true;
            _avatarCategoryListData.Clear();
            
            var data = await _avatarPanelDataController.GetAvatarTemplatesForCategoryAsync(categoryItem, 1, 24, OnCategoryListRevalidated);
            
            if (data == null || data.Count == 0)
            {
                _hasMoreData = false;
            }
            else
            {
                _avatarCategoryListData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(data));
                if (data.Count < 24) _hasMoreData = false;
            }

            InitializeDropdown(categoryItem);
            // The listener is removed before it is added, so repeated "show all" clicks leave
            // exactly one subscription.
            _dropdownCategoryList.onValueChanged.RemoveListener(OnListenerDropdownCategoryChanged);
            _dropdownCategoryList.onValueChanged.AddListener(OnListenerDropdownCategoryChanged);
            
            _isShowingCategoryList = true;
            _containerCategories.SetActive(false);
            _containerCategoriesList.SetActive(true);
            _scrollerCategoryList.Delegate = this;
            _scrollerCategoryList.ReloadData();
            // Paging is driven by this scroll callback, which OnDisable clears.
            _scrollerCategoryList.scrollerScrolled = ScrollerScrolled;
            
            if (_clientDataStorage.CurrentAvatar != null)
            {
                await SelectAvatarByIdAsync(_clientDataStorage.CurrentAvatar.id);
            }
        }
        
        /// <summary>
        /// Refetches page 1 of the current full category in place, without switching views; it does
        /// nothing when no category is open.
        /// </summary>
        private async void ReloadScrollerCategoryList()
        {
            if (string.IsNullOrEmpty(_currentFullCategory)) return;
            
            _currentPage = 1;
            _loadingNew = false;
            _hasMoreData = true;
            _avatarCategoryListData.Clear();
            
            var data = await _avatarPanelDataController.GetAvatarTemplatesForCategoryAsync(_currentFullCategory, 1, 24, OnCategoryListRevalidated);
            
            if (data == null || data.Count == 0)
            {
                _hasMoreData = false;
            }
            else
            {
                _avatarCategoryListData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(data));
                if (data.Count < 24) _hasMoreData = false;
            }
            
            if (_clientDataStorage.CurrentAvatar != null)
            {
                await SelectAvatarByIdAsync(_clientDataStorage.CurrentAvatar.id);
            }
            // The reload comes after the selection await so the redrawn rows reflect the
            // selection.
            _scrollerCategoryList.ReloadData(); 
        }

        /// <summary>
        /// Requests the next page once the list is scrolled to 98 percent or more, only while the
        /// list view is open, a category is set, more data may exist and no page is loading.
        /// </summary>
        private async void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            if (!_isShowingCategoryList || string.IsNullOrEmpty(_currentFullCategory) || !_hasMoreData) return;          
            
            if (scroller.NormalizedScrollPosition >= 0.98f && !_loadingNew)
            {
                _loadingNew = true;
                // The page is incremented before the request, so the second trigger asks for page
                // 2.
                _currentPage++;
                await LoadMoreDataAsync();
            }
        }
        
        private async void OnListenerDropdownCategoryChanged(int index)
        {
            // The option text becomes the category name, so the dropdown entries must match the
            // names the data controller expects.
            string categoryItem = _dropdownCategoryList.options[index].text;
            _currentFullCategory = categoryItem;
            _currentPage = 1;
            _loadingNew = false;
            _hasMoreData = true;
            var data = await _avatarPanelDataController.GetAvatarTemplatesForCategoryAsync(categoryItem, 1, 24, OnCategoryListRevalidated);
            
            // Clearing happens after the await, so old rows stay on screen until the new page has
            // arrived.
            _avatarCategoryListData.Clear();
            if (data == null || data.Count == 0)
            {
                _hasMoreData = false;
            }
            else
            {
                _avatarCategoryListData.AddRange(_avatarPanelDataController.ConvertToAvatarGridDataList(data));
                if (data.Count < 24) _hasMoreData = false;
            }
            _scrollerCategoryList.ReloadData();
        }

        /// <summary>
        /// Appends the next page, then reloads the scroller and restores the previous scroll offset
        /// one frame later so the view does not jump back.
        /// </summary>
        private async Task LoadMoreDataAsync()
        {
            var data = await _avatarPanelDataController.GetAvatarTemplatesForCategoryAsync(_currentFullCategory, _currentPage, 24, OnCategoryListRevalidated);
            
            if (data == null || data.Count == 0)
            {
                _hasMoreData = false;
            }
            else
            {
                var newAvatars = _avatarPanelDataController.ConvertToAvatarGridDataList(data);
                _avatarCategoryListData.AddRange(newAvatars);
                // A short page, or an empty or null result, ends paging and removes the loading
                // row.
                if (data.Count < 24) _hasMoreData = false;
            }

            float previousScrollPosition = _scrollerCategoryList.ScrollPosition;

            _scrollerCategoryList.ReloadData();
            StartCoroutine(AdjustScrollPosition(previousScrollPosition));
            // Cleared before the coroutine restores the offset, so a new scroll event can trigger
            // the next page right away.
            _loadingNew = false;
            
        }
        
        /// <summary>
        /// ReloadData needs a frame to lay out the new rows before the old offset can be applied.
        /// </summary>
        IEnumerator AdjustScrollPosition(float previousPosition)
        {
            yield return null; // Wait 1 frame for the UI to update
            _scrollerCategoryList.ScrollPosition = previousPosition;
        }

        /// <summary>
        /// The explore tab offers five category names and the "my" tab two. A name that is missing
        /// or empty selects option 0.
        /// </summary>
        private void InitializeDropdown(string categoryName = "")
        {
            _dropdownCategoryList.ClearOptions();
            
            List<string> options = _toggleExploreAvatar.isOn 
                ? new List<string> { "Top Trending",  "Populars", "Newest Avatars", "Recently Avatars", "Favorite Avatars" }
                : new List<string> { "Favorite Avatars", "Recently Avatars"};
            
            _dropdownCategoryList.AddOptions(options);
            var index = _dropdownCategoryList.options.FindIndex(option => option.text == categoryName);
            if (index >= 0)
            {
                _dropdownCategoryList.value = index;
            }
            else
            {
                _dropdownCategoryList.value = 0;
            }

        }

        /// <summary>
        /// Leaves the full list: its data is discarded, the category container is shown again and
        /// the category scroller is redrawn with its existing data.
        /// </summary>
        public void OnBackToCategories()
        {
            if (_scrollerCategoryList == null)
                return;

            _isShowingCategoryList = false;
            _avatarCategoryListData.Clear();

            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            _scrollerCategories.ReloadData();
        }

        private void OnDisable()
        {
            // Incrementing the id first makes any LoadData still awaiting treat its result as
            // stale.
            _loadRequestId++; // Invalidate async callbacks before nullification
            DismissLoadingWhenPanelDisabled();

            if (_loadDataCoroutine != null)
            {
                StopCoroutine(_loadDataCoroutine);
                _loadDataCoroutine = null;
            }
            
            // Cancels pending detail requests; the source is set to null so OnEnable and LoadData
            // create a new one.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            
            _toggleExploreAvatar.onValueChanged.RemoveListener(OnChangeExploreAvatar);
            _toggleMyAvatar.onValueChanged.RemoveListener(OnChangeMyAvatar);
            _btnBackContainerCategories.onClick.RemoveListener(OnBackToCategories);
            // All dropdown listeners are removed, including the one added in OnShowAllClicked.
            _dropdownCategoryList.onValueChanged.RemoveAllListeners();
            _interactionServiceClient.OnAvatarStatsUpdated -= OnAvatarStatsUpdated;
            
            if (_scrollerCategories != null)
            {
                _scrollerCategories.Delegate = null;
                _scrollerCategories.ClearAll();
            }
            
            if (_scrollerCategoryList != null)
            {
                _scrollerCategoryList.Delegate = null;
                // Clearing the scroll callback stops further page requests while the panel is
                // inactive.
                _scrollerCategoryList.scrollerScrolled = null;
                _scrollerCategoryList.ClearAll();
            }
            
            _avatarCategoriesData.Clear();
            _avatarCategoryListData.Clear();
            _isShowingCategoryList = false;
            _loadingNew = false;
            _hasMoreData = false;
            _currentFullCategory = string.Empty;
            _currentPage = 1;
            _lastSelectedDataIndex = -1;
            SelectedAvatar = null;

            // Asks the data controller to drop its data as well, alongside the panel's own lists.
            _avatarPanelDataController.ClearAllData();
        }
        
        private void OnDestroy()
        {
            // Scrollers are cleared again on destroy; the token source is disposed if OnDisable
            // left one behind.
            _scrollerCategories?.ClearAll();
            _scrollerCategoryList?.ClearAll();
            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Handles a like-state change from the interaction service. It only acts if the avatar is
        /// already in a loaded list: a like adds a clone carrying the new counts to "Favorite
        /// Avatars", and an unlike removes it.
        /// </summary>
        private void OnAvatarStatsUpdated(Elrenex.Service.Interaction.AvatarStats stats)
        {
            if (stats == null) return;

            string avatarId = stats.Id;
            bool isLiked = stats.IsLiked;

            AvatarGridData avatarGridData = FindAvatarGridData(avatarId);

            if (avatarGridData == null) return;

            if (OptimisticUpdateCategoryList("Favorite Avatars", avatarId, isLiked, avatarGridData, stats))
            {
                ReloadScrollers();
            }
        }

        /// <summary>
        /// Searches category data first, then the full list, and returns the first object with a
        /// matching id, or null.
        /// </summary>
        private AvatarGridData FindAvatarGridData(string avatarId)
        {
            if (_avatarCategoriesData != null)
            {
                foreach (var category in _avatarCategoriesData)
                {
                    if (category.avatars != null)
                    {
                        for (int i = 0; i < category.avatars.Count; i++)
                        {
                            var avatar = category.avatars[i];
                            if (avatar != null && avatar.id == avatarId)
                            {
                                return avatar;
                            }
                        }
                    }
                }
            }

            if (_avatarCategoryListData != null)
            {
                for (int i = 0; i < _avatarCategoryListData.Count; i++)
                {
                    var avatar = _avatarCategoryListData[i];
                    if (avatar != null && avatar.id == avatarId)
                    {
                        return avatar;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies an add or remove to the named category in the grid data and, if that category is
        /// open, to the full list too. Adds insert sourceAvatarData.Clone() at position 0, with
        /// counts taken from statsForClone when given. Outside "Recently Avatars" an existing id is
        /// left alone, so liking an avatar already in "Favorite Avatars" returns false. Returns
        /// true only if something changed.
        /// </summary>
        private bool OptimisticUpdateCategoryList(string targetCategoryName, string avatarId, bool isAdd, AvatarGridData sourceAvatarData, Elrenex.Service.Interaction.AvatarStats statsForClone = null)
        {
            bool updated = false;

            // 1. Update _avatarCategoriesData
            AvatarCategoryGridData targetCategory = null;
            if (_avatarCategoriesData != null)
            {
                for (int i = 0; i < _avatarCategoriesData.Count; i++)
                {
                    // Categories are matched by exact name; if none matches, only the full list
                    // can be updated.
                    if (_avatarCategoriesData[i].categoryName == targetCategoryName)
                    {
                        targetCategory = _avatarCategoriesData[i];
                        break;
                    }
                }
            }

            if (targetCategory != null)
            {
                // A null avatar list is replaced by an empty one so the clone can be inserted.
                if (targetCategory.avatars == null) targetCategory.avatars = new List<AvatarGridData>();
                
                AvatarGridData existing = null;
                for (int i = 0; i < targetCategory.avatars.Count; i++)
                {
                    if (targetCategory.avatars[i] != null && targetCategory.avatars[i].id == avatarId)
                    {
                        existing = targetCategory.avatars[i];
                        break;
                    }
                }

                if (isAdd)
                {
                    if (existing == null || targetCategoryName == "Recently Avatars")
                    {
                        if (existing != null) targetCategory.avatars.Remove(existing);
                        var clone = sourceAvatarData.Clone();
                        if (statsForClone != null)
                        {
                            clone.likedCount = statsForClone.TotalLikes;
                            clone.selectedCount = statsForClone.UniqueUsersCount;
                            clone.userLiked = statsForClone.IsLiked;
                        }
                        targetCategory.avatars.Insert(0, clone);
                        updated = true;
                    }
                }
                else
                {
                    if (existing != null)
                    {
                        // A remove with no existing entry leaves the category unchanged.
                        targetCategory.avatars.Remove(existing);
                        updated = true;
                    }
                }
            }

            // 2. Update _avatarCategoryListData if showing this full category
            if (_isShowingCategoryList && _currentFullCategory == targetCategoryName && _avatarCategoryListData != null)
            {
                AvatarGridData existingInList = null;
                for (int i = 0; i < _avatarCategoryListData.Count; i++)
                {
                    if (_avatarCategoryListData[i] != null && _avatarCategoryListData[i].id == avatarId)
                    {
                        existingInList = _avatarCategoryListData[i];
                        break;
                    }
                }

                if (isAdd)
                {
                    if (existingInList == null || targetCategoryName == "Recently Avatars")
                    {
                        if (existingInList != null) _avatarCategoryListData.Remove(existingInList);
                        var clone = sourceAvatarData.Clone();
                        if (statsForClone != null)
                        {
                            clone.likedCount = statsForClone.TotalLikes;
                            clone.selectedCount = statsForClone.UniqueUsersCount;
                            clone.userLiked = statsForClone.IsLiked;
                        }
                        _avatarCategoryListData.Insert(0, clone);
                        updated = true;
                    }
                }
                else
                {
                    if (existingInList != null)
                    {
                        _avatarCategoryListData.Remove(existingInList);
                        updated = true;
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Debounces reloads: the first call queues one reload and later calls return until it has
        /// run. The coroutine is started through the captured main-thread context, or directly when
        /// none was captured.
        /// </summary>
        private void ReloadScrollers()
        {
            if (_isReloadPending) return;
            _isReloadPending = true;

            Action reloadAction = () => {
                StartCoroutine(DebouncedReloadCoroutine());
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

        private IEnumerator DebouncedReloadCoroutine()
        {
            // Wait for end of frame to absorb frequent optimistic updates in the same frame/burst
            yield return new WaitForEndOfFrame();
            // The flag is reset after the wait, so calls made in the same frame are covered by
            // this one reload.
            _isReloadPending = false;

            if (_isShowingCategoryList)
            {
                if (_scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
                {
                    // Keep normalized scroll position to preserve viewport
                    float normalized = _scrollerCategoryList.ScrollSize > 0 ? _scrollerCategoryList.ScrollPosition / _scrollerCategoryList.ScrollSize : 0;
                    _scrollerCategoryList.ReloadData(normalized);
                }
            }
            else
            {
                // Only the scroller of the view currently shown is refreshed; the other is rebuilt
                // when it next becomes visible.
                if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                {
                    // Keep normalized scroll position to preserve viewport
                    float normalized = _scrollerCategories.ScrollSize > 0 ? _scrollerCategories.ScrollPosition / _scrollerCategories.ScrollSize : 0;
                    _scrollerCategories.ReloadData(normalized);
                }
            }
        }
    }
}
