/*
 * Drives a world browser with two views: a home scroller with one row per fixed category, each
 * holding up to CellsPerRow worlds, and a show-all grid that pages one category in batches of 20
 * as the user scrolls. OnEnable fetches every category at once through WorldPanelDataController.
 * Revalidation callbacks, like/join stats events and optimistic favorite edits then change the
 * same two lists before repainting cells. A home selection is tracked as a flat index
 * row*6+column, raised through WorldSelected and shown in a WorldDetailWindow. Async paths drop
 * stale replies using request counters, cancellation tokens that OnDisable cancels, and checks
 * that the panel is still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EnhancedUI.EnhancedScroller;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.Popups;
using TORREBEX.UI;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Features.Commonn;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Service.Interaction;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Panels
{
    /// <summary>
    /// Serves as the delegate for both scrollers. GetNumberOfCells and GetCellView tell the two
    /// apart by reference, so any other scroller assigned to this delegate gets zero cells and a
    /// null view.
    /// </summary>
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    [Binding]
    public class WorldPanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        /// <summary>
        /// Home view: one cell per entry of _worldCategoriesData, and each cell lays out that
        /// category's worlds.
        /// </summary>
        [SerializeField] EnhancedScroller _scrollerCategories;
        /// <summary>
        /// Show-all grid: each cell renders CellsPerRow consecutive items of
        /// _worldCategoryListData. While _hasMoreData is set, one extra loading cell follows the
        /// data rows.
        /// </summary>
        [SerializeField] EnhancedScroller _scrollerCategoryList;
        [SerializeField] EnhancedScrollerCellView _categoriesCellViewPrefab;
        [SerializeField] EnhancedScrollerCellView _categoryListCellViewPrefab;
        /// <summary>
        /// Only one of these two containers is active at a time. OnShowAllClicked swaps to the list
        /// container, and OnBackToCategories and OnEnable swap back.
        /// </summary>
        [SerializeField] GameObject _containerCategories;
        [SerializeField] GameObject _containerCategoriesList;
        [SerializeField] Button _btnBackContainerCategories;
        /// <summary>
        /// Its option texts double as the category keys sent to the data controller. They must stay
        /// identical to the keys in LoadData and to the "Favorite Worlds" and "Recently Join
        /// Worlds" string checks further down.
        /// </summary>
        [SerializeField] TMP_Dropdown _dropdownCategories;
        
        [Inject] ScreenManager _screenManager;
        [Inject] WindowManager _windowManager;
        [Inject] PopupManager _popupManager;
        [Inject] MainMenuDataManager _mainMenuDataManager;
        [Inject] ClientDataStorage _clientDataStorage;
        [Inject] WorldServiceClient _worldServiceClient;
        [Inject] InteractionServiceClient _interactionServiceClient;
        
        /// <summary>
        /// True only while the show-all grid is visible. Revalidation, stats updates and infinite
        /// scrolling read it to decide whether _worldCategoryListData is live.
        /// </summary>
        bool _isShowingCategoryList = false;
        /// <summary>
        /// Holds the home-view item whose Selected flag is set, or null. Grid taps never assign it.
        /// OnCategoryRevalidated re-points it at the fresh object when a replaced category still
        /// contains the world.
        /// </summary>
        public WorldGridData SelectedWorld { get; private set; }
        /// <summary>
        /// Used both as the fetch size for each home category and as the column count of the flat
        /// index scheme. dataIndex = categoryIndex * 6 + worldIndex, so (2, 4) maps to 16, and 16
        /// decodes back to (2, 4).
        /// </summary>
        const int CellsPerRow = 6;
        
        /// <summary>
        /// Raised with the world when a home selection is made, and with null when the user clears
        /// a selection or a revalidation removes the selected world.
        /// </summary>
        public event Action<WorldGridData> WorldSelected;
        /// <summary>
        /// Only FindDefaultSelection reads this. The detail window's close callback sets it back to
        /// null.
        /// </summary>
        public string InitialSelectedWorldId { get; set; }
        
        /// <summary>
        /// Home view model with one entry per category in a fixed order, so a category's position
        /// here is also its scroller row.
        /// </summary>
        readonly List<WorldCategoryGridData> _worldCategoriesData = new();
        /// <summary>
        /// Flat list behind the show-all grid. Row r shows items r*6 through r*6+5.
        /// </summary>
        readonly List<WorldGridData> _worldCategoryListData = new();
        
        WorldPanelDataController _worldPanelDataController;
        Coroutine _loadDataCoroutine;
        /// <summary>
        /// Flat index of the selected home world, or -1 for none. CalculateIndices decodes it.
        /// </summary>
        int _lastSelectedDataIndex = -1;
        
        /// <summary>
        /// Resets to the home view and starts a fresh load. The previous panel token is cancelled
        /// before a new one is made, and _loadRequestId is bumped, so a load still running from an
        /// earlier enable drops its results at its next guard. _isReloadPending is cleared because
        /// a reload coroutine stopped before it ran would never clear it.
        /// </summary>
        void OnEnable()
        {
            _isReloadPending = false;
            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            // ClearAll comes before the delegate is assigned, so cell views left over from a
            // previous enable are discarded before LoadData reloads the scroller.
            _scrollerCategories.ClearAll();
            _scrollerCategories.Delegate = this;
            
            // Listeners are added here and removed in OnDisable, which keeps exactly one
            // subscription per enable.
            _dropdownCategories.onValueChanged.AddListener(OnDropdownValueChanged);
            _btnBackContainerCategories.onClick.AddListener(OnBackToCategories);

            if (_panelCts != null)
            {
                _panelCts.Cancel();
                _panelCts.Dispose();
            }
            _panelCts = new CancellationTokenSource();
            _loadRequestId++;
            LoadData(_loadRequestId, _panelCts.Token);
            
            // Runs alongside LoadData without awaiting it. The detail window for the current world
            // or the user home can therefore open while categories are still loading.
            ShowCurrentWorldDetail();
            
            _interactionServiceClient.OnWorldStatsUpdated += OnWorldStatsUpdated;
        }

        /// <summary>
        /// Fire-and-forget. When IsInUserHome is set, the home world is fetched or taken from the
        /// cache first. Otherwise the stored current world is shown. ShowWorldDetailWindow ignores
        /// a null world.
        /// </summary>
        async void ShowCurrentWorldDetail()
        {
            if (_clientDataStorage.IsInUserHome)
            {
                var userHomeWorld = await GetUserHomeWorldDataAsync();
                ShowWorldDetailWindow(userHomeWorld);
            }
            else
            {
                var currentWorld = _clientDataStorage.GetCurrentWorld();
                ShowWorldDetailWindow(currentWorld);
            }
        }

        /// <summary>
        /// Calls SetCurrentWorld(null) first on every call, including cache hits. The result is
        /// cached in _userHomeWorldData, which OnDisable does not reset, so later enables skip the
        /// service request. An empty UserHomeId returns null and caches nothing.
        /// </summary>
        async Task<WorldData> GetUserHomeWorldDataAsync()
        {
            _clientDataStorage.SetCurrentWorld(null);
            if (_userHomeWorldData != null) return _userHomeWorldData;
            var userHomeId = _clientDataStorage.PlayerProfile.UserHomeId;
            if (string.IsNullOrEmpty(userHomeId)) return null;
            var worldData = await _worldServiceClient.GetWorldByID(userHomeId, false);
            _userHomeWorldData = worldData;
            return worldData;
        }

        /// <summary>
        /// Unity calls Awake on the main thread before the first OnEnable. The captured context is
        /// what ReloadScrollers posts to, and the dropdown is built before OnEnable attaches its
        /// listener.
        /// </summary>
        void Awake()
        {
            _mainThreadSyncContext = SynchronizationContext.Current;
            _worldPanelDataController = _mainMenuDataManager.WorldPanelDataController;
            if (_worldPanelDataController == null)
            {
                Debug.LogError("WorldPanelDataController not found!");
            }
            InitializeDropdown();
        }

        /// <summary>
        /// Switches the show-all grid to another category. It resets paging, clears the list and
        /// fetches the first 20 items. The request counter and a token linked to _panelCts make an
        /// older switch discard its reply; that token is cancelled by the next switch, by a
        /// show-all click or by OnDisable. This method neither toggles containers nor assigns the
        /// list scroller's delegate.
        /// </summary>
        private async void OnDropdownValueChanged(int index)
        {
            _dropdownRequestId++;
            int requestId = _dropdownRequestId;

            string fullCategory = _dropdownCategories.options[index].text;
            _currentFullCategory = fullCategory;
            
            _currentPage = 0;
            _loadingNew = false;
            _hasMoreData = true;
            _worldCategoryListData.Clear();

            _dropdownCts?.Cancel();
            _dropdownCts?.Dispose();
            
            // _panelCts is null while the panel is disabled. In that case the state above is
            // already reset, but no request is started.
            if (_panelCts == null) return;
            _dropdownCts = CancellationTokenSource.CreateLinkedTokenSource(_panelCts.Token);
            var ct = _dropdownCts.Token;

            try
            {
                // Passes _currentPage, which was just set to 0, as the page argument. Fresher data
                // for this category arrives later through OnCategoryListRevalidated.
                var templates = await _worldPanelDataController.GetWorldTemplatesForCategory(
                    fullCategory, 
                    20, 
                    _currentPage, 
                    OnCategoryListRevalidated,
                    ct);
                
                // this == null uses Unity's overloaded equality, so it is true once the component
                // is destroyed even though the C# reference still exists.
                if (ct.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || requestId != _dropdownRequestId) return;

                // A batch shorter than 20 marks the category as exhausted. For example, 13 items
                // give ceil(13/6) = 3 data rows and no trailing loading row.
                if (templates == null || templates.Count == 0)
                {
                    _hasMoreData = false;
                }
                else
                {
                    _worldCategoryListData.AddRange(_worldPanelDataController.ConvertToWorldGridDataList(templates));
                    if (templates.Count < 20)
                    {
                        _hasMoreData = false;
                    }
                }
                
                _scrollerCategoryList.ReloadData();
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception e)
            {
                Debug.LogError($"[WorldPanel] OnDropdownValueChanged exception: {e.Message}");
            }
        }

        /// <summary>
        /// Undoes what OnEnable and the show-all view set up. It cancels and disposes all three
        /// token sources, setting each to null so later handlers see the panel as inactive. It also
        /// removes listeners and the stats subscription, detaches both scrollers, and clears the
        /// data and paging state, so the next OnEnable starts from an empty home view.
        /// </summary>
        void OnDisable()
        {
            // Invalidate any in-flight data load so stale callbacks don't
            // overwrite data or indices when the panel is later re-enabled.
            _loadRequestId++;
            
            // Hides the loading popup in case LoadData was still waiting on fetches. LoadData's
            // own guards return before reaching its hide call.
            DismissLoadingWhenPanelDisabled();
            
            if (_panelCts != null)
            {
                _panelCts.Cancel();
                _panelCts.Dispose();
                _panelCts = null;
            }
            
            if (_dropdownCts != null)
            {
                _dropdownCts.Cancel();
                _dropdownCts.Dispose();
                _dropdownCts = null;
            }
            
            if (_worldDetailCts != null)
            {
                _worldDetailCts.Cancel();
                _worldDetailCts.Dispose();
                _worldDetailCts = null;
            }
            
            _dropdownCategories.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _btnBackContainerCategories.onClick.RemoveListener(OnBackToCategories);
            
            if (_interactionServiceClient != null)
            {
                _interactionServiceClient.OnWorldStatsUpdated -= OnWorldStatsUpdated;
            }
            
            if (_scrollerCategories != null)
            {
                _scrollerCategories.Delegate = null;
                _scrollerCategories.ClearAll();
            }

            if (_scrollerCategoryList != null)
            {
                _scrollerCategoryList.Delegate = null;
                _scrollerCategoryList.scrollerScrolled = null;
                _scrollerCategoryList.ClearAll();
            }

            _worldCategoriesData.Clear();
            _worldCategoryListData.Clear();

            _isShowingCategoryList = false;
            _loadingNew = false;
            _hasMoreData = false;
            _currentPage = 0;
            _currentFullCategory = string.Empty;
            _lastSelectedDataIndex = -1;
            SelectedWorld = null;
        }

        /// <summary>
        /// async void wrapper, because OnDisable cannot await. Any exception from hiding the popup
        /// is swallowed here.
        /// </summary>
        private async void DismissLoadingWhenPanelDisabled()
        {
            try
            {
                await ShowLoadingCentreWindowPopup(false);
            }
            catch (Exception)
            {}
        }

        void OnDestroy()
        {
            _scrollerCategories?.ClearAll();
            _scrollerCategoryList?.ClearAll();
        }

        /// <summary>
        /// Rebuilds the five options and selects the one whose text equals categoryName. An empty
        /// or unknown name falls back to index 0. SetValueWithoutNotify keeps this from invoking
        /// OnDropdownValueChanged, which would otherwise start a second fetch when OnShowAllClicked
        /// syncs the dropdown.
        /// </summary>
        private void InitializeDropdown(string categoryName = "")
        {
            _dropdownCategories.ClearOptions();
            _dropdownCategories.AddOptions(new List<string>
            {
                "Top trending",
                "Popular Worlds",
                "Favorite Worlds",
                "Recommended For You",
                "Recently Join Worlds"
            });
            
            int selectedIndex = _dropdownCategories.options.FindIndex(o => o.text == categoryName);
            int safeIndex = selectedIndex >= 0 ? selectedIndex : 0;
            
            _dropdownCategories.SetValueWithoutNotify(safeIndex);
            _dropdownCategories.RefreshShownValue();
        }

        /// <summary>
        /// Shows the loading popup parented to this panel's transform, or hides it. LoadData pairs
        /// each show with a hide on its normal exits.
        /// </summary>
        private async Task ShowLoadingCentreWindowPopup(bool isShow = true)
        {
            if (isShow)
            {
                await _popupManager.Show<LoadingPopup>(transform);
            }
            else
            {
                await _popupManager.Hide<LoadingPopup>();
            }
        }

        /// <summary>
        /// Searches the home categories in order and selects the first match through
        /// SetWorldSelection, which opens its detail window and raises WorldSelected. A match at
        /// category 2, position 4 stores the flat index 2*6+4 = 16. An id that is not found leaves
        /// the current selection untouched.
        /// </summary>
        private void SelectWorldById(string worldId)
        {
            if (string.IsNullOrEmpty(worldId)) return;
            
            for (var i = 0; i < _worldCategoriesData.Count; i++)
            {
                var categoryWorlds = _worldCategoriesData[i]?.worlds;
                if (categoryWorlds == null) continue;
                
                // Find world index in category
                var worldIndexInCategory = categoryWorlds.FindIndex(w => w?.WorldId == worldId);
                
                if (worldIndexInCategory >= 0)
                {
                    DeselectPreviousWorld();
                    SetWorldSelection(i, worldIndexInCategory, true);
                    _lastSelectedDataIndex = i * CellsPerRow + worldIndexInCategory;
                    return;
                }
            }
        }

        /// <summary>
        /// Each async entry point has its own counter. Every call bumps its counter and compares it
        /// after each await, so only the newest call of that kind applies its results.
        /// </summary>
        private int _loadRequestId;
        private int _dropdownRequestId;
        private int _showAllRequestId;
        
        SynchronizationContext _mainThreadSyncContext;
        /// <summary>
        /// Set while a debounced reload is queued, so a burst of stats updates schedules only one
        /// reload.
        /// </summary>
        bool _isReloadPending = false;
        /// <summary>
        /// Lives from OnEnable to OnDisable. _dropdownCts is linked to it, so disabling the panel
        /// also cancels list requests.
        /// </summary>
        CancellationTokenSource _panelCts;
        CancellationTokenSource _dropdownCts;
        WorldData _userHomeWorldData;
        string _currentWorldId;
        /// <summary>
        /// Owned by ShowWorldDetailWindow. Each call cancels the previous one, so only the latest
        /// detail request opens a window.
        /// </summary>
        CancellationTokenSource _worldDetailCts;
        string _currentRequestWorldId;
        
        /// <summary>
        /// Loads the home view. Every category is first seeded with an empty list, then all five
        /// fetches start at once with page 0 and size CellsPerRow. The loading popup is shown only
        /// if some task is not already complete when checked. It is hidden on the success paths and
        /// in the general catch.
        /// </summary>
        private async void LoadData(int requestId, CancellationToken cancellationToken)
        {
            try
            {
                // Closes any avatar detail window first. The guard after the await drops this load
                // if OnDisable or a newer OnEnable ran in the meantime.
                await _windowManager.Hide<AvatarDetailWindow>();

                if (cancellationToken.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || requestId != _loadRequestId) return;

                ResetWorldSelections();
                
                string[] worldCategoryKeys = { 
                    "Top trending", 
                    "Popular Worlds", 
                    "Favorite Worlds", 
                    "Recommended For You", 
                    "Recently Join Worlds" 
                };
                
                // Seeding in a fixed order gives OnCategoryRevalidated an entry to find by name,
                // even if it fires before Task.WhenAll returns.
                _worldCategoriesData.Clear();
                foreach (var category in worldCategoryKeys)
                {
                    _worldCategoriesData.Add(new WorldCategoryGridData(category, new List<WorldGridData>()));
                }

                // Fetch every category at once. Categories that are not ready yet
                // are covered by the loading popup below; fresher data arrives
                // later through OnCategoryRevalidated.
                var fetchTasks = new Task<List<WorldData>>[worldCategoryKeys.Length];
                for (int i = 0; i < worldCategoryKeys.Length; i++)
                {
                    var category = worldCategoryKeys[i];
                    fetchTasks[i] = _worldPanelDataController.GetWorldTemplatesForCategory(
                        category,
                        CellsPerRow,
                        0,
                        OnCategoryRevalidated,
                        cancellationToken);
                }
                
                bool allCompleted = true;
                for (int i = 0; i < fetchTasks.Length; i++)
                {
                    if (!fetchTasks[i].IsCompleted)
                    {
                        allCompleted = false;
                        break;
                    }
                }
                
                bool showedLoading = false;
                if (!allCompleted)
                {
                    showedLoading = true;
                    await ShowLoadingCentreWindowPopup(true);
                    if (cancellationToken.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || requestId != _loadRequestId) return;
                }
                
                // Task.WhenAll throws if any fetch faults or is cancelled. A cancellation goes to
                // the empty catch, leaving the popup to DismissLoadingWhenPanelDisabled. Other
                // errors hide the popup in the general catch.
                var results = await Task.WhenAll(fetchTasks);

                if (cancellationToken.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || requestId != _loadRequestId) return;

                for (int i = 0; i < worldCategoryKeys.Length; i++)
                {
                    var convertedData = _worldPanelDataController.ConvertToWorldGridDataList(results[i]);
                    // A category that OnCategoryRevalidated has already filled keeps that list.
                    // Only entries that are still empty take the fetched result.
                    if (_worldCategoriesData[i].worlds == null || _worldCategoriesData[i].worlds.Count == 0)
                    {
                        _worldCategoriesData[i].worlds = convertedData;
                    }
                }

                if (_worldCategoriesData.Count == 0)
                {
                    _lastSelectedDataIndex = -1;
                    if (showedLoading)
                    {
                        await ShowLoadingCentreWindowPopup(false);
                    }
                    return;
                }

                // Highlights the world the client is in, if it appears in any category, before the
                // scroller builds its cells.
                var currentWorld = _clientDataStorage.GetCurrentWorld();
                if (currentWorld != null)
                {
                    _currentWorldId = currentWorld.WorldId;
                    SelectWorldById(_currentWorldId);
                }

                _scrollerCategories.ReloadData();
                
                if (showedLoading)
                {
                    await ShowLoadingCentreWindowPopup(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Panel disabled/re-entered mid-load — ignore so stale state
                // never overwrites a fresh OnEnable load.
            }
            catch (Exception e)
            {
                Debug.LogError($"[WorldPanel] LoadData exception: {e.Message}");
                try
                {
                    await ShowLoadingCentreWindowPopup(false);
                }
                catch { /* ignore */ }
            }
        }

        /// <summary>
        /// Handles taps in the home view. cellView.DataIndex is the flat index row*6+column; it is
        /// decoded by CalculateIndices, and out-of-range values are ignored. If the view model
        /// reports the world as not selected, the tap counts as a deselection: the flag and
        /// SelectedWorld are cleared, listeners receive null, and the current world's detail comes
        /// back. Otherwise the previous highlight is cleared and the tapped world is selected.
        /// </summary>
        void CellViewSelected(WorldItemRowCellView cellView)
        {
            if (cellView == null || !CalculateIndices(cellView.DataIndex, out int categoryIndex, out int worldIndex))
                return;

            if (!cellView.WorldItemViewModel.IsSelected)
            {
                DeselectPreviousWorld();
                SetWorldSelection(categoryIndex, worldIndex, false);
                
                // Clear selection state and zero out the SelectedWorld object so 
                // external systems don't read a stale "selected" world.
                _lastSelectedDataIndex = -1;
                SelectedWorld = null;

                WorldSelected?.Invoke(null);
                ShowCurrentWorldDetail();
                return;
            }
            
            DeselectPreviousWorld();
            SetWorldSelection(categoryIndex, worldIndex, true);
            _lastSelectedDataIndex = cellView.DataIndex;
        }

        /// <summary>
        /// Grid counterpart of CellViewSelected. Here DataIndex indexes _worldCategoryListData
        /// directly, and only that item keeps Selected = true. It opens the detail window without
        /// touching SelectedWorld, _lastSelectedDataIndex or WorldSelected, which belong to the
        /// home view.
        /// </summary>
        void ItemCellViewSelected(WorldItemRowCellView cellView)
        {
            if (cellView == null)
            {
                _worldCategoryListData.ForEach(data => data.Selected = false);
                return;
            }

            int selectedItemIndex = cellView.DataIndex;
            if (!cellView.WorldItemViewModel.IsSelected)
            {
                _worldCategoryListData.ForEach(data => data.Selected = false);
                ShowCurrentWorldDetail();
                return;
            }

            for (int i = 0; i < _worldCategoryListData.Count; i++)
            {
                _worldCategoryListData[i].Selected = (selectedItemIndex == i);
            }
            
            ShowWorldDetailWindow(cellView.WorldItemViewModel.WorldData, _currentFullCategory);
        }
        
        /// <summary>
        /// Clears every Selected flag in the home categories and skips null categories or lists. It
        /// leaves SelectedWorld and _lastSelectedDataIndex to the caller.
        /// </summary>
        void ResetWorldSelections()
        {
            foreach (var category in _worldCategoriesData)
            {
                category?.worlds?.ForEach(world => world.Selected = false);
            }
        }

        (int lastSelectedDataIndex, int categoryIndex, int worldIndex) FindDefaultSelection()
        {
            // Returns (flat index, category, position) for InitialSelectedWorldId. A match at
            // category 1, position 3 yields (9, 1, 3). An empty id or no match yields (0, 0, 0),
            // the first world of the first category.
            if (string.IsNullOrEmpty(InitialSelectedWorldId))
                return (0, 0, 0);
    
            for (int i = 0; i < _worldCategoriesData.Count; i++)
            {
                var categoryWorlds = _worldCategoriesData[i]?.worlds;
                if (categoryWorlds == null) continue;
        
                // Find world index in category
                var worldIndex = categoryWorlds.FindIndex(w => w?.WorldId == InitialSelectedWorldId);
                if (worldIndex >= 0)
                {
                    int lastIndex = i * CellsPerRow + worldIndex;
                    return (lastIndex, i, worldIndex);
                }
            }
    
            return (0, 0, 0);
        }

        /// <summary>
        /// Set world selection state and trigger selection event
        /// </summary>
        void SetWorldSelection(int categoryIndex, int worldIndex, bool isSelected)
        {
            // Indexes without bounds checks, so callers pass indices already checked by
            // CalculateIndices or FindIndex. Selecting stores SelectedWorld, opens the detail
            // window with the category name and raises WorldSelected. Deselecting only clears
            // SelectedWorld and raises nothing.
            var currentCategory = _worldCategoriesData[categoryIndex];
            var selectedWorld = currentCategory.worlds[worldIndex];
            selectedWorld.Selected = isSelected;
            
            if (isSelected)
            {
                SelectedWorld = selectedWorld;
                ShowWorldDetailWindow(SelectedWorld, currentCategory.categoryName);
                WorldSelected?.Invoke(selectedWorld);
            }
            else
            {
                SelectedWorld = null; 
            }
        }

        void DeselectPreviousWorld()
        {
            // Clears the flag of the world at _lastSelectedDataIndex, but only if that index still
            // decodes to an existing item. The index itself is left for the caller to overwrite.
            if (_lastSelectedDataIndex < 0 
                || !CalculateIndices(_lastSelectedDataIndex, out int prevCategoryIndex, out int prevWorldIndex)) return;
                
            _worldCategoriesData[prevCategoryIndex].worlds[prevWorldIndex].Selected = false;
        }

        /// <summary>
        /// Decodes a flat index with CellsPerRow = 6. For example, 14 gives category 14/6 = 2 and
        /// world 14%6 = 2. It returns false for a negative index, a category past the end, or a
        /// category whose list is null or has no item at worldIndex; the lifted int? comparison
        /// evaluates to false for null.
        /// </summary>
        bool CalculateIndices(int dataIndex, out int categoryIndex, out int worldIndex)
        {
            categoryIndex = -1;
            worldIndex = -1;
            
            if (dataIndex < 0 || _worldCategoriesData == null) return false;
            
            categoryIndex = dataIndex / CellsPerRow;
            worldIndex = dataIndex % CellsPerRow;
            
            return categoryIndex < _worldCategoriesData.Count &&
                   _worldCategoriesData[categoryIndex]?.worlds?.Count > worldIndex;
        }

        /// <summary>
        /// Fire-and-forget. Each call cancels the previous call's token, then closes the avatar
        /// detail window, looks up the main menu screen, and opens a WorldDetailWindow parented to
        /// it at the right-hand position and rotation. A cancellation at any await silently
        /// abandons the older request.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData, string categoryType = null)
        {
            if (worldData == null) return;
            
            if (_worldDetailCts != null)
            {
                _worldDetailCts.Cancel();
                _worldDetailCts.Dispose();
            }
            _worldDetailCts = new CancellationTokenSource();
            var ct = _worldDetailCts.Token;
            
            var requestedWorldId = worldData.WorldId;
            _currentRequestWorldId = requestedWorldId;
            
            try
            {
                await _windowManager.Hide<AvatarDetailWindow>();

                if (ct.IsCancellationRequested || this == null) return;

                MainMenuScreen tranMainmenuScreen = null;
                int retryCount = 0;
                const int maxRetries = 3;

                // The screen may not be registered yet, so it is looked up up to three times with
                // 100 ms waits. The delay observes the token, so a newer request ends this wait
                // early.
                while (retryCount < maxRetries)
                {
                    tranMainmenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                    if (tranMainmenuScreen != null) break;
                    
                    Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({retryCount + 1}/{maxRetries})");
                    await Task.Delay(100, ct);
                    retryCount++;
                }

                if (ct.IsCancellationRequested || this == null) return;

                if (tranMainmenuScreen == null)
                {
                    Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                    return;
                }

                var transform = tranMainmenuScreen.transform;
                var config = new WindowConfig().GetBuilder()
                    .WithPosition(WindowConstConfig.RightWindowTrans)
                    .WithRotation(WindowConstConfig.RightWindowRotation)
                    .WithParent(transform)
                    .Build();
                    
                var rootWindowDetail = await _windowManager.Show<WorldDetailWindow>(false, config);

                if (ct.IsCancellationRequested || this == null) return;

                if (rootWindowDetail == null) return;
                    
                var worldDetailController = rootWindowDetail.GetComponent<WorldDetailController>();
                if (worldDetailController == null) return;
                
                // The callback passed to SetData clears every home selection and the initial
                // selection id, then repaints the categories scroller when it is active. It does
                // not raise WorldSelected.
                worldDetailController.SetData(worldData, (vm) => 
                {
                    InitialSelectedWorldId = null;
                    _lastSelectedDataIndex = -1;
                    SelectedWorld = null;
                    
                    ResetWorldSelections();

                    if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                    {
                        _scrollerCategories.ReloadData();
                    }
                });
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception e)
            {
                Debug.LogError($"[WorldCategories] Error showing world detail: {e.Message}");
            }
        }

        #region Enhanced Scroller Delegate Methods
        /// <summary>
        /// Home view: one row per category. Grid: the data rows plus one loading row while more
        /// pages remain. For example, 20 items give ceil(20/6) = 4 rows, plus 1 = 5.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (scroller == _scrollerCategories)
            {
                return _worldCategoriesData.Count;
            }
            if (scroller == _scrollerCategoryList)
            {
                var count = Mathf.CeilToInt(_worldCategoryListData.Count / (float)CellsPerRow);
                if (_hasMoreData) count++;
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Every row in both scrollers has the same fixed height of 287.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return 287f;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            if (scroller == _scrollerCategories)
            {
                var cellView = scroller.GetCellView(_categoriesCellViewPrefab) as WorldCategoriesCellView;
                // Each home row receives its category and its base flat index dataIndex*6, which
                // is how a tapped cell's DataIndex encodes row*6+column for CellViewSelected.
                var currentDataIndex = dataIndex * CellsPerRow;
                cellView.SetData(_worldCategoriesData[dataIndex], currentDataIndex, CellViewSelected);
                cellView.OnShowAllClicked = OnShowAllClicked;
                return cellView;
            }

            if (scroller == _scrollerCategoryList)
            {
                // The row just past the data rows is the loading row. With 20 items, rows 0 to 3
                // show worlds and row 4 shows loadingCellViewPrefab.
                if (_hasMoreData && dataIndex == Mathf.CeilToInt(_worldCategoryListData.Count / (float)CellsPerRow))
                {
                    return scroller.GetCellView(loadingCellViewPrefab);
                }
                
                var cellView = scroller.GetCellView(_categoryListCellViewPrefab) as WorldCategoryListCellView;
                var currentDataIndex = dataIndex * CellsPerRow;
                // The grid cell gets the whole list and its start offset dataIndex*6; row 3, for
                // example, starts at item 18.
                cellView.SetData(_worldCategoryListData, currentDataIndex, ItemCellViewSelected);
                return cellView;
            }

            return null;
        }
        #endregion
        
        /// <summary>
        /// _loadingNew blocks overlapping page requests. _hasMoreData adds the loading row and
        /// allows infinite scroll. _currentPage counts the pages requested after the first.
        /// </summary>
        [SerializeField] LoadingCellView loadingCellViewPrefab;
        bool _loadingNew;
        bool _hasMoreData;
        int _currentPage;

        /// <summary>
        /// Opens the show-all grid for one category. It uses the same reset, token linking and
        /// first-page fetch as OnDropdownValueChanged. After a current reply it also swaps
        /// containers, syncs the dropdown, sets this object as the grid delegate and hooks
        /// ScrollerScrolled for paging. If the fetch fails or is superseded, the home view stays
        /// visible.
        /// </summary>
        private async void OnShowAllClicked(string categoryItem)
        {
            if (string.IsNullOrEmpty(categoryItem) || _scrollerCategoryList == null) return;
            
            _showAllRequestId++;
            int requestId = _showAllRequestId;

            _currentFullCategory = categoryItem;
            _currentPage = 0;
            _loadingNew = false;
            _hasMoreData = true;
            _worldCategoryListData.Clear();
            
            _dropdownCts?.Cancel();
            _dropdownCts?.Dispose();
            
            if (_panelCts == null) return;
            _dropdownCts = CancellationTokenSource.CreateLinkedTokenSource(_panelCts.Token);
            var ct = _dropdownCts.Token;

            try
            {
                var templates = await _worldPanelDataController.GetWorldTemplatesForCategory(
                    categoryItem, 
                    20, 
                    _currentPage, 
                    OnCategoryListRevalidated,
                    ct);
                
                if (ct.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || requestId != _showAllRequestId) return;

                if (templates == null || templates.Count == 0)
                {
                    _hasMoreData = false;
                }
                else
                {
                    _worldCategoryListData.AddRange(_worldPanelDataController.ConvertToWorldGridDataList(templates));
                    if (templates.Count < 20)
                    {
                        _hasMoreData = false;
                    }
                }

                _isShowingCategoryList = true;
                InitializeDropdown(categoryItem);
                _containerCategories.gameObject.SetActive(false);
                _containerCategoriesList.gameObject.SetActive(true);
                _scrollerCategoryList.Delegate = this;
                _scrollerCategoryList.ReloadData();
                // Hooked after ReloadData. OnBackToCategories and OnDisable unhook it.
                _scrollerCategoryList.scrollerScrolled = ScrollerScrolled;
                
                // Restore the currently playing world highlight.
                var currentWorld = _clientDataStorage.GetCurrentWorld();
                if (currentWorld != null)
                {
                    // The search runs over _worldCategoriesData, not the grid list. A matching
                    // home item is selected, its detail window is shown and WorldSelected is
                    // raised, while grid items keep their own flags.
                    _currentWorldId = currentWorld.WorldId;
                    SelectWorldById(_currentWorldId);
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception e)
            {
                Debug.LogError($"[WorldPanel] OnShowAllClicked exception: {e.Message}");
            }
        }

        /// <summary>
        /// Returns to the home view without fetching. The grid data is dropped and paging stops,
        /// but the grid's delegate stays assigned until OnDisable.
        /// </summary>
        private void OnBackToCategories()
        {
            if (_scrollerCategoryList == null) return;
            
            _isShowingCategoryList = false;
            _worldCategoryListData.Clear();
            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);
            _scrollerCategories.ReloadData();
            _scrollerCategoryList.scrollerScrolled = null;
        }

        /// <summary>
        /// Infinite scroll: once the grid is scrolled to at least 98% and no page is in flight, the
        /// next page is requested. _currentPage is incremented before the request, and
        /// LoadMoreDataAsync compares it after the await. Without a dropdown token the request uses
        /// default, which is never cancelled.
        /// </summary>
        private async void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            if (!_isShowingCategoryList || string.IsNullOrEmpty(_currentFullCategory) || !_hasMoreData) return;
            if (scroller.NormalizedScrollPosition >= 0.98f && !_loadingNew)
            {
                _loadingNew = true;
                _currentPage++;
                var ct = _dropdownCts?.Token ?? default;
                await LoadMoreDataAsync(ct);
            }
        }

        /// <summary>
        /// The offset argument is _currentPage * 20, so the first extra page passes 20 and the
        /// second passes 40. A reply whose page no longer matches is dropped. For example,
        /// pageAtRequest is 1 but a dropdown change has reset _currentPage to 0.
        /// </summary>
        private async Task LoadMoreDataAsync(CancellationToken cancellationToken)
        {
            int pageAtRequest = _currentPage;
            try
            {
                var moreData = await _worldPanelDataController.GetWorldTemplatesForCategory(
                    _currentFullCategory,
                    20, 
                    _currentPage * 20, 
                    OnCategoryListRevalidated,
                    cancellationToken);
                
                if (cancellationToken.IsCancellationRequested || this == null || !gameObject.activeInHierarchy || !_isShowingCategoryList || pageAtRequest != _currentPage) return;

                if (moreData != null && moreData.Count > 0)
                {
                    _worldCategoryListData.AddRange(_worldPanelDataController.ConvertToWorldGridDataList(moreData));
                    if (moreData.Count < 20)
                    {
                        _hasMoreData = false;
                    }
                }
                else
                {
                    _hasMoreData = false;
                }
                
                // ReloadData is called without a position argument, so the offset saved here is
                // written back one frame later by AdjustScrollPosition.
                var previousPosition = _scrollerCategoryList.ScrollPosition;
                _scrollerCategoryList.ReloadData();
                StartCoroutine(AdjustScrollPosition(previousPosition));
            }
            catch (OperationCanceledException)
            {
                // Ignore panel cancellation
            }
            catch (Exception e)
            {
                Debug.LogError($"[WorldPanel] LoadMoreDataAsync exception: {e.Message}");
            }
            finally
            {
                // Clears the in-flight flag on every exit, including dropped replies, so scrolling
                // can request again. It is skipped only when the component has been destroyed.
                if (this != null)
                {
                    _loadingNew = false;
                }
            }
        }

        private System.Collections.IEnumerator AdjustScrollPosition(float previousPosition)
        {
            // Waits one frame after the reload before restoring the saved offset.
            yield return null;
            _scrollerCategoryList.ScrollPosition = previousPosition;
        }
        
        // ------------------------------------------------------------------
        // Revalidation callbacks: these fire with a fresh list for a category
        // that was already loaded.
        // ------------------------------------------------------------------
        
        /// <summary>
        /// A home-screen category resolved with fresh data. Update it in place
        /// when its worlds are unchanged, otherwise replace it, keep the selection
        /// if the selected world is still present, and refresh the visible cells.
        /// </summary>
        private void OnCategoryRevalidated(string categoryName, List<WorldData> freshData)
        {
            if (_worldCategoriesData == null) return;
            
            // Matches by name against the fixed category keys. A name that is not found (index -1)
            // or null data is ignored.
            int index = _worldCategoriesData.FindIndex(c => c.categoryName == categoryName);

            if (index >= 0 && freshData != null)
            {
                var category = _worldCategoriesData[index];
                var freshConverted = _worldPanelDataController.ConvertToWorldGridDataList(freshData);

                // Unchanged means the same count and the same WorldId at every position. For
                // example, [a,b,c] against [a,c,b] counts as changed.
                bool dataChanged = false;
                if (category.worlds == null || category.worlds.Count != freshConverted.Count)
                {
                    dataChanged = true;
                }
                else
                {
                    for (int i = 0; i < freshConverted.Count; i++)
                    {
                        if (category.worlds[i]?.WorldId != freshConverted[i]?.WorldId)
                        {
                            dataChanged = true;
                            break;
                        }
                    }
                }
                
                if (!dataChanged)
                {
                    // Update in-place to preserve UI bindings
                    Debug.Log($"[WorldPanel] OnCategoryRevalidated: Category '{categoryName}' data did not change. Updating in-place.");
                    // Copies the eight stat and display fields onto the existing objects, keeping
                    // their identity and Selected flags. SelectedWorld and _lastSelectedDataIndex
                    // therefore stay valid.
                    for (int i = 0; i < freshConverted.Count; i++)
                    {
                        var existing = category.worlds[i];
                        var fresh = freshConverted[i];
                        if (existing != null && fresh != null)
                        {
                            existing.Likes = fresh.Likes;
                            existing.IsLikes = fresh.IsLikes;
                            existing.Joins = fresh.Joins;
                            existing.TotalDuration = fresh.TotalDuration;
                            existing.Status = fresh.Status;
                            existing.PublishStatus = fresh.PublishStatus;
                            existing.Thumbnail = fresh.Thumbnail;
                            existing.Metadata = fresh.Metadata;
                        }
                    }
                    
                    if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                    {
                        // Only a row that currently has a category cell view is repainted;
                        // anything else fails the type test and is skipped.
                        if (_scrollerCategories.GetCellViewAtDataIndex(index) is WorldCategoriesCellView catCell)
                        {
                            int baseIndex = index * CellsPerRow;
                            catCell.SetData(category, baseIndex, CellViewSelected);
                            catCell.OnShowAllClicked = OnShowAllClicked;
                        }
                    }
                    
                    // When this category is open in the grid, items matched by WorldId anywhere in
                    // the list get the same fields. Items with no match in the fresh set stay as
                    // they were.
                    if (_isShowingCategoryList && _currentFullCategory == categoryName)
                    {
                        bool anyUpdated = false;
                        if (_worldCategoryListData != null)
                        {
                            for (int i = 0; i < _worldCategoryListData.Count; i++)
                            {
                                var existing = _worldCategoryListData[i];
                                if (existing != null)
                                {
                                    WorldGridData fresh = null;
                                    for (int j = 0; j < freshConverted.Count; j++)
                                    {
                                        if (freshConverted[j] != null && freshConverted[j].WorldId == existing.WorldId)
                                        {
                                            fresh = freshConverted[j];
                                            break;
                                        }
                                    }
                                    
                                    if (fresh != null)
                                    {
                                        existing.Likes = fresh.Likes;
                                        existing.IsLikes = fresh.IsLikes;
                                        existing.Joins = fresh.Joins;
                                        existing.TotalDuration = fresh.TotalDuration;
                                        existing.Status = fresh.Status;
                                        existing.PublishStatus = fresh.PublishStatus;
                                        existing.Thumbnail = fresh.Thumbnail;
                                        existing.Metadata = fresh.Metadata;
                                        anyUpdated = true;
                                    }
                                }
                            }
                        }
                        
                        if (anyUpdated && _scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
                        {
                            // Repaints every data row that has a grid cell view. For example, 14
                            // items means rows 0 to 2.
                            var totalRows = Mathf.CeilToInt(_worldCategoryListData.Count / (float)CellsPerRow);
                            for (int r = 0; r < totalRows; r++)
                            {
                                if (_scrollerCategoryList.GetCellViewAtDataIndex(r) is WorldCategoryListCellView listCell)
                                {
                                    int baseIndex = r * CellsPerRow;
                                    listCell.SetData(_worldCategoryListData, baseIndex, ItemCellViewSelected);
                                }
                            }
                        }
                    }

                    return;
                }

                Debug.Log($"[WorldPanel] OnCategoryRevalidated: Category '{categoryName}' data changed. Replacing list and reloading scroller.");
                // The fresh list replaces the old one, so existing Selected flags are lost unless
                // they are reapplied below.
                category.worlds = freshConverted;

                if (SelectedWorld != null)
                {
                    bool wasSelectedInThisCategory = false;
                    // The selection counts only if it was made in the home view and its flat index
                    // still decodes to this category's row. Decoding checks against the new list,
                    // so a selection past the end of a shorter fresh list does not count.
                    if (!_isShowingCategoryList && _lastSelectedDataIndex >= 0 && CalculateIndices(_lastSelectedDataIndex, out int prevCategoryIndex, out int _))
                    {
                        wasSelectedInThisCategory = (prevCategoryIndex == index);
                    }
                    
                    int newSelectedIndex = category.worlds.FindIndex(w => w.WorldId == SelectedWorld.WorldId);
                    
                    // If the world is still present, its fresh object is marked and the flat index
                    // follows its new position. A move to position 1 in category 3, for example,
                    // gives 19.
                    if (newSelectedIndex >= 0 && wasSelectedInThisCategory)
                    {
                        var newSelectedWorld = category.worlds[newSelectedIndex];
                        newSelectedWorld.Selected = true;
                        SelectedWorld = newSelectedWorld;
                        _lastSelectedDataIndex = index * CellsPerRow + newSelectedIndex;
                        
                        // SelectedWorld updated with fresh data.
                        // Do NOT call ShowWorldDetailWindow or WorldSelected?.Invoke here
                        // to avoid opening popups or overwriting active nav selection state.
                    }
                    else
                    {
                        // If the selected world disappeared from this category, the selection is
                        // dropped and the detail falls back to the current world. Selections in
                        // other categories, or made in the grid, are left alone.
                        if (!_isShowingCategoryList && _lastSelectedDataIndex >= 0 && wasSelectedInThisCategory)
                        {
                            _lastSelectedDataIndex = -1;
                            // Clear SelectedWorld object so upstream panels aren't stuck on a stale selection
                            SelectedWorld = null;
                            WorldSelected?.Invoke(null);
                            ShowCurrentWorldDetail();
                        }
                    }
                }
                
                if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                {
                    if (_scrollerCategories.GetCellViewAtDataIndex(index) is WorldCategoriesCellView catCell)
                    {
                        int baseIndex = index * CellsPerRow;
                        catCell.SetData(category, baseIndex, CellViewSelected);
                        catCell.OnShowAllClicked = OnShowAllClicked;
                    }
                }
                
                // In the grid, the list is replaced with this fresh set, which discards pages
                // appended earlier. Its items are the same objects the category now holds.
                if (_isShowingCategoryList && _currentFullCategory == categoryName)
                {
                    _worldCategoryListData.Clear();
                    _worldCategoryListData.AddRange(freshConverted);
                    if (_scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
                    {
                        _scrollerCategoryList.ReloadData();
                    }
                }
            }
        }
        
        /// <summary>
        /// The active "Show All" grid resolved with fresh data — update matching
        /// worlds in place and repaint the visible rows.
        /// </summary>
        private void OnCategoryListRevalidated(string categoryName, List<WorldData> freshData)
        {
            // Ignored unless the grid is showing this exact category, so data for a category the
            // user has already left changes nothing.
            if (freshData == null || !_isShowingCategoryList || _currentFullCategory != categoryName) return;

            var freshConverted = _worldPanelDataController.ConvertToWorldGridDataList(freshData);
            
            bool anyUpdated = false;
            if (_worldCategoryListData != null)
            {
                // Each fresh item is matched by WorldId with a linear search. Fresh items absent
                // from the grid are not added, and the grid order is untouched.
                foreach (var fresh in freshConverted)
                {
                    if (fresh != null)
                    {
                        WorldGridData existing = null;
                        for (int i = 0; i < _worldCategoryListData.Count; i++)
                        {
                            var item = _worldCategoryListData[i];
                            if (item != null && item.WorldId == fresh.WorldId)
                            {
                                existing = item;
                                break;
                            }
                        }

                        if (existing != null)
                        {
                            existing.Likes = fresh.Likes;
                            existing.IsLikes = fresh.IsLikes;
                            existing.Joins = fresh.Joins;
                            existing.TotalDuration = fresh.TotalDuration;
                            existing.Status = fresh.Status;
                            existing.PublishStatus = fresh.PublishStatus;
                            existing.Thumbnail = fresh.Thumbnail;
                            existing.Metadata = fresh.Metadata;
                            anyUpdated = true;
                        }
                    }
                }
            }
            
            if (anyUpdated && _scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
            {
                var totalRows = Mathf.CeilToInt(_worldCategoryListData.Count / (float)CellsPerRow);
                for (int r = 0; r < totalRows; r++)
                {
                    if (_scrollerCategoryList.GetCellViewAtDataIndex(r) is WorldCategoryListCellView listCell)
                    {
                        int baseIndex = r * CellsPerRow;
                        listCell.SetData(_worldCategoryListData, baseIndex, ItemCellViewSelected);
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies updated like/join stats in place, keeps the favorites
        /// category in sync and schedules a debounced scroller reload.
        /// </summary>
        private void OnWorldStatsUpdated(WorldStats stats)
        {
            // stats.IsLiked decides whether the world is added to or removed from the favorites
            // category, and from the favorites grid if it is open. Every other category, and a
            // grid showing another category, only get IsLikes, Likes and Joins copied.
            if (stats == null) return;
            
            string worldId = stats.Id;
            bool isAdd = stats.IsLiked;
            
            bool anyChanged = OptimisticUpdateCategoryList("Favorite Worlds", worldId, isAdd, stats);
            
            if (_worldCategoriesData != null)
            {
                foreach (var category in _worldCategoriesData)
                {
                    // Favorites were already handled by OptimisticUpdateCategoryList, whose
                    // inserted clone carries the same stats.
                    if (category.categoryName == "Favorite Worlds") continue;
                    
                    WorldGridData target = null;
                    if (category.worlds != null)
                    {
                        for (int i = 0; i < category.worlds.Count; i++)
                        {
                            var item = category.worlds[i];
                            if (item != null && item.WorldId == worldId)
                            {
                                target = item;
                                break;
                            }
                        }
                    }
                    
                    if (target != null)
                    {
                        target.IsLikes = stats.IsLiked;
                        target.Likes = stats.TotalLikes;
                        target.Joins = stats.TotalJoined;
                        anyChanged = true;
                    }
                }
            }
            
            if (_isShowingCategoryList && _currentFullCategory != "Favorite Worlds")
            {
                WorldGridData target = null;
                if (_worldCategoryListData != null)
                {
                    for (int i = 0; i < _worldCategoryListData.Count; i++)
                    {
                        var item = _worldCategoryListData[i];
                        if (item != null && item.WorldId == worldId)
                        {
                            target = item;
                            break;
                        }
                    }
                }
                if (target != null)
                {
                    target.IsLikes = stats.IsLiked;
                    target.Likes = stats.TotalLikes;
                    target.Joins = stats.TotalJoined;
                    anyChanged = true;
                }
            }
            
            // All edits above are in memory. One debounced reload repaints whichever view is
            // visible.
            if (anyChanged)
            {
                ReloadScrollers();
            }
        }

        /// <summary>
        /// Adds or removes one world in a named category and, when that category is open, in the
        /// grid. An add needs a source object: the first WorldId match in any home category,
        /// otherwise in the grid. With no match it returns false and changes nothing. Returns true
        /// if either list changed.
        /// </summary>
        bool OptimisticUpdateCategoryList(string targetCategoryName, string worldId, bool isAdd, WorldStats statsForClone)
        {
            bool updated = false;
            WorldGridData clonedData = null;
            if (isAdd)
            {
                if (_worldCategoriesData != null)
                {
                    foreach (var cat in _worldCategoriesData)
                    {
                        if (cat.worlds != null)
                        {
                            for (int i = 0; i < cat.worlds.Count; i++)
                            {
                                var world = cat.worlds[i];
                                if (world != null && world.WorldId == worldId)
                                {
                                    clonedData = world;
                                    break;
                                }
                            }
                        }
                        if (clonedData != null) break;
                    }
                }
                
                if (clonedData == null && _worldCategoryListData != null)
                {
                    for (int i = 0; i < _worldCategoryListData.Count; i++)
                    {
                        var item = _worldCategoryListData[i];
                        if (item != null && item.WorldId == worldId)
                        {
                            clonedData = item;
                            break;
                        }
                    }
                }
                
                if (clonedData == null) return false;
            }

            WorldCategoryGridData targetCategory = null;
            if (_worldCategoriesData != null)
            {
                for (int i = 0; i < _worldCategoriesData.Count; i++)
                {
                    if (_worldCategoriesData[i].categoryName == targetCategoryName)
                    {
                        targetCategory = _worldCategoriesData[i];
                        break;
                    }
                }
            }
            
            if (targetCategory != null)
            {
                if (targetCategory.worlds == null)
                    targetCategory.worlds = new List<WorldGridData>();

                WorldGridData existing = null;
                for (int i = 0; i < targetCategory.worlds.Count; i++)
                {
                    var item = targetCategory.worlds[i];
                    if (item != null && item.WorldId == worldId)
                    {
                        existing = item;
                        break;
                    }
                }
                
                if (isAdd)
                {
                    // An add inserts a clone carrying the new stats at the front, but skips worlds
                    // already present. The exception is "Recently Join Worlds", where the old
                    // entry is removed and the world moves to the front. The list is then trimmed
                    // to CellsPerRow: a full row of 6 plus one new world drops the last, leaving
                    // 6.
                    if (existing == null || targetCategoryName == "Recently Join Worlds")
                    {
                        if (existing != null)
                            targetCategory.worlds.Remove(existing);
                            
                        var newClone = clonedData.Clone();
                        newClone.Likes = statsForClone.TotalLikes;
                        newClone.IsLikes = statsForClone.IsLiked;
                        newClone.Joins = statsForClone.TotalJoined;
                        
                        targetCategory.worlds.Insert(0, newClone);
                        if (targetCategory.worlds.Count > CellsPerRow)
                            targetCategory.worlds.RemoveRange(CellsPerRow, targetCategory.worlds.Count - CellsPerRow);
                        updated = true;
                    }
                }
                else
                {
                    // A removal only deletes an existing entry. Removing a world that is not in
                    // the list leaves updated false for this part.
                    if (existing != null)
                    {
                        targetCategory.worlds.Remove(existing);
                        updated = true;
                    }
                }
            }
            
            if (_isShowingCategoryList && _currentFullCategory == targetCategoryName && _worldCategoryListData != null)
            {
                WorldGridData existingInList = null;
                for (int i = 0; i < _worldCategoryListData.Count; i++)
                {
                    var item = _worldCategoryListData[i];
                    if (item != null && item.WorldId == worldId)
                    {
                        existingInList = item;
                        break;
                    }
                }
                
                if (isAdd)
                {
                    // The grid gets the same front insertion but no trim, since it pages past a
                    // single row.
                    if (existingInList == null || targetCategoryName == "Recently Join Worlds")
                    {
                        if (existingInList != null)
                            _worldCategoryListData.Remove(existingInList);
                            
                        var newClonedList = clonedData.Clone();
                        newClonedList.Likes = statsForClone.TotalLikes;
                        newClonedList.IsLikes = statsForClone.IsLiked;
                        newClonedList.Joins = statsForClone.TotalJoined;
                        
                        _worldCategoryListData.Insert(0, newClonedList);
                        updated = true;
                    }
                }
                else
                {
                    if (existingInList != null)
                    {
                        _worldCategoryListData.Remove(existingInList);
                        updated = true;
                    }
                }
            }
            
            return updated;
        }

        /// <summary>
        /// Debounces repaints. The first call sets _isReloadPending, and later calls return until
        /// the coroutine clears it. When a context was captured in Awake, the start is posted there
        /// rather than run inline. A destroyed or inactive panel only clears the flag.
        /// </summary>
        void ReloadScrollers()
        {
            if (_isReloadPending) return;
            _isReloadPending = true;
            
            Action reloadAction = () =>
            {
                if (this != null && gameObject.activeInHierarchy)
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

        System.Collections.IEnumerator DebouncedReloadCoroutine()
        {
            // Waiting for the end of the frame folds every update posted in that frame into one
            // reload. Only the visible view is reloaded, at its previous relative offset: a
            // position of 500 in a scroll size of 2000 reloads at 0.25. A zero size reloads at the
            // top.
            yield return new WaitForEndOfFrame();
            _isReloadPending = false;
            
            if (_isShowingCategoryList)
            {
                if (_scrollerCategoryList != null && _scrollerCategoryList.gameObject.activeInHierarchy)
                {
                    float prevNormPos = _scrollerCategoryList.ScrollSize > 0f
                        ? _scrollerCategoryList.ScrollPosition / _scrollerCategoryList.ScrollSize
                        : 0f;
                    _scrollerCategoryList.ReloadData(prevNormPos);
                }
            }
            else
            {
                if (_scrollerCategories != null && _scrollerCategories.gameObject.activeInHierarchy)
                {
                    float prevNormPos = _scrollerCategories.ScrollSize > 0f
                        ? _scrollerCategories.ScrollPosition / _scrollerCategories.ScrollSize
                        : 0f;
                    _scrollerCategories.ReloadData(prevNormPos);
                }
            }
        }
        
        /// <summary>
        /// Name of the category open in the grid, which also matches the dropdown text; empty when
        /// no grid category is set. It is compared by string in the revalidation callbacks and the
        /// favorites checks.
        /// </summary>
        string _currentFullCategory = string.Empty;
    }
}
