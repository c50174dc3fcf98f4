/*
 * Drives the home panel of the main menu: it fetches five fixed world categories from the world
 * service, converts them to WorldGridData and feeds two EnhancedScrollers, one with a row per
 * category and one with a grid for a single expanded category. Both views use flat data indices,
 * and in the main view an index is category times numberOfCellsPerRow plus position. Clicks return
 * through CellViewSelected or ItemCellViewSelected, which mark the chosen world, store it in
 * SelectedWorld and raise WorldSelected; main-view selections also open a world detail window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORREBEX.UI;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Elrenex.Core.Ioc;
using Elrenex.Shared.Datas;
using EnhancedUI.EnhancedScroller;
using Elrenex.Core.Settings;
using Elrenex.Service.Worlds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using UnityWeld.Binding;
using Object = UnityEngine.Object;

namespace RENLELOR.Features.MainMenu.Panels
{
    /// <summary>
    /// Registered for injection at the client root scope; the [Inject] fields below are filled by
    /// the container, not the Inspector.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class HomePanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        // Serialized
        [SerializeField] private EnhancedScroller _scrollerCategories;
        [SerializeField] private EnhancedScroller _scrollerCategoryList;
        [SerializeField] private EnhancedScrollerCellView _categoriesCellViewPrefab;
        [SerializeField] private EnhancedScrollerCellView _categoryListCellViewPrefab;

        [SerializeField] private GameObject _containerCategories;
        [SerializeField] private GameObject _containerCategoriesList;

        [SerializeField] private Button _btnBackContainerCategories;

        [Inject] protected WorldServiceClient _worldServiceClient;

        [Inject] private ScreenManager _screenManager;
        [Inject] private WindowManager _windowManager;

        // Data
        public WorldGridData SelectedWorld { get; private set; }

        /// <summary>
        /// One entry per category, in the order SetupWorldCategoriesData adds them; the main
        /// scroller shows one cell per entry.
        /// </summary>
        List<WorldCategoryGridData> _worldCategoriesData = new List<WorldCategoryGridData>();
        /// <summary>
        /// Flat list for the expanded view; rows are sliced from it in groups of
        /// numberOfCellsPerRow.
        /// </summary>
        private List<WorldGridData> _worldCategoryListData = new List<WorldGridData>(); // for list view  

        public event Action<WorldGridData> WorldSelected;

        // Configuration
        private int numberOfCellsPerRow = 6;
        private float _cellViewSize = 287f;

        /// <summary>
        /// Flat index of the current selection, or -1 for none; 14 means category 2, world 2 in the
        /// main view, or item 14 in the expanded list.
        /// </summary>
        private int _lastSelectedDataIndex = -1;
        private bool _isShowingCategoryList;

        /// <summary>
        /// Optional world id to preselect on load; if it is empty or not found, the first world of
        /// the first category is tried.
        /// </summary>
        public string InitialSelectedWorldId { get; set; }

        private void OnEnable()
        {
            // Set before loading so the scroller can query this controller; LoadData sets it again
            // before reloading.
            _scrollerCategories.Delegate = this;

            // Paired with RemoveListener in OnDisable so repeated enables do not stack handlers.
            _btnBackContainerCategories.onClick.AddListener(OnBackToCategories);

            // LoadData is async void, so OnEnable returns before any data arrives and the scroller
            // fills in later.
            LoadData();
        }

        private void Start()
        {
        }

        private async void LoadData()
        {
            // Clear and reset state
            ResetWorldSelections();
            // Selection flags on the old grid data are cleared first, then the lists are replaced
            // with freshly fetched objects that all start unselected.
            await SetupWorldCategoriesData();

            // Handle no data scenario
            if (_worldCategoriesData.Count == 0)
            {
                _lastSelectedDataIndex = -1;
                _scrollerCategories.ReloadData();
                return;
            }

            // Find default selection or use first world
            (int defaultIndex, int categoryIndex, int worldIndex) = FindDefaultSelection();
            
            // The category and world indices from FindDefaultSelection are recomputed from the
            // flat index here. This fails when the target slot is empty, for example the default
            // (0, 0) when the first category returned no worlds, and then nothing is selected.
            if (!CalculateIndices(defaultIndex, out categoryIndex, out worldIndex))
            {
                _lastSelectedDataIndex = -1;
                _scrollerCategories.ReloadData();
                return;
            }
            
            // Set and notify selection
            SetWorldSelection(categoryIndex, worldIndex, true);
            _lastSelectedDataIndex = defaultIndex;

            // Update scroller
            _scrollerCategories.Delegate = this;
            // Reloading after the selection is set lets the cells built now bind to grid data that
            // already has Selected = true.
            _scrollerCategories.ReloadData();
        }

        public virtual async Task SetupWorldCategoriesData()
        {
            // Categories are fetched one after another and added in a fixed order that sets their
            // row order and flat index range: with each fetch asking for at most 6 worlds, Top
            // trending covers 0–5, Popular Worlds 6–11, and so on.
            _worldCategoriesData.Clear();

            var trendingCatData = await GetWorldTemplatesForCategory("Top trending");
            _worldCategoriesData.Add(new WorldCategoryGridData("Top trending", ConvertToWorldGridDataList(trendingCatData)));

            var popularCatData = await GetWorldTemplatesForCategory("Popular Worlds");
            _worldCategoriesData.Add(new WorldCategoryGridData("Popular Worlds", ConvertToWorldGridDataList(popularCatData)));

            var favoriteCatData = await GetWorldTemplatesForCategory("Favorite Worlds");
            _worldCategoriesData.Add(new WorldCategoryGridData("Favorite Worlds", ConvertToWorldGridDataList(favoriteCatData)));

            var recommendCatData = await GetWorldTemplatesForCategory("Recommended For You");
            _worldCategoriesData.Add(new WorldCategoryGridData("Recommended For You", ConvertToWorldGridDataList(recommendCatData)));

            var recentCatData = await GetWorldTemplatesForCategory("Recently Join Worlds");
            _worldCategoriesData.Add(new WorldCategoryGridData("Recently Join Worlds", ConvertToWorldGridDataList(recentCatData)));
        }

        /// <summary>
        /// Retrieves a list of world templates based on the specified category name.
        /// The method supports multiple predefined categories and fetches the corresponding
        /// data asynchronously using the world service client.
        /// </summary>
        /// <param name="categoryName">The name of the category to retrieve worlds for (e.g., "Top trending", "Recommended For You").</param>
        /// <param name="limit">The maximum number of world templates to fetch (default is 6).</param>
        /// <param name="offset">The offset for pagination in fetching world templates (default is 0).</param>
        /// <returns>A task containing a list of <see cref="WorldData"/> objects that match the specified category.</returns>
        protected virtual async Task<List<WorldData>> GetWorldTemplatesForCategory(string categoryName,int limit= 6, int offset = 0)
        {
            // Starts empty so an unknown category name returns an empty list, not null.
            var data = new List<WorldData>();
            switch (categoryName)
            {
                
                case "Top trending":
                    var trendingWorlds = await _worldServiceClient.GetCreatedWorldsAsync(limit, offset);
                    data = trendingWorlds.Items;
                    break;
                case "Recommended For You":
                    var recommendWorlds = await _worldServiceClient.GetRecommendWorldsAsync(limit, offset);
                    data = recommendWorlds.Items;
                    break;
                
                case "Recently Join Worlds":
                    var recentlyWorlds = await _worldServiceClient.GetRecentlyWorldsAsync(limit, offset);
                    data = recentlyWorlds.Items;

                    break;
                
                case "Popular Worlds":
                    var popularWorlds = await _worldServiceClient.GetPopularWorldsAsync(limit, offset);
                    data = popularWorlds.Items;
                    break;
                    
                case "Favorite Worlds":
                    var favoriteWorlds = await _worldServiceClient.GetFavoriteWorldsAsync(limit, offset);
                    data = favoriteWorlds.Items;
                    break;
            }

            return data;
        }

        private async void SetupWorldCategoryListData()
        {
            _worldCategoryListData.Clear();

            var trendingCatData = await GetWorldTemplatesForCategory("Top trending",6);
            _worldCategoryListData = ConvertToWorldGridDataList(trendingCatData);
            
            var popularCatData = await GetWorldTemplatesForCategory("Popular Worlds",6);
            _worldCategoryListData = ConvertToWorldGridDataList(popularCatData);

            var favoriteCatData = await GetWorldTemplatesForCategory("Favorite Worlds",6);
            _worldCategoryListData = ConvertToWorldGridDataList(favoriteCatData);

            var recommendCatData = await GetWorldTemplatesForCategory("Recommended For You",6);
            _worldCategoryListData = ConvertToWorldGridDataList(recommendCatData);

            var recentCatData = await GetWorldTemplatesForCategory("Recently Join Worlds",6);
            _worldCategoryListData = ConvertToWorldGridDataList(recentCatData);
        }
        
        /// <summary>
        /// Converts a list of WorldData objects to a list of WorldGridData objects for UI display purposes.
        /// </summary>
        /// <param name="worldDataList">The list of WorldData objects to be converted.</param>
        /// <returns>A list of WorldGridData objects constructed from the input WorldData list.</returns>
        public List<WorldGridData> ConvertToWorldGridDataList(List<WorldData> worldDataList)
        {
            // Null input yields an empty list that callers can count and index without checks.
            if (worldDataList == null)
            {
                return new List<WorldGridData>();
            }

            // New WorldGridData objects are built on every call, all unselected and with no
            // selectedChanged handler; item view models attach their handler later in Init.
            return worldDataList.Select(world => new WorldGridData()
            {
                WorldId = world.WorldId,
                TemplateKey = world.TemplateKey,
                TemplateId = world.TemplateId,
                TemplateVersion = world.TemplateVersion,
                OwnerId = world.OwnerId,
                Metadata = world.Metadata,
                Status = world.Status,
                PublishStatus = world.PublishStatus,
                Thumbnail = world.Thumbnail,
                Likes = world.Likes,
                Joins = world.Joins,
                TotalDuration = world.TotalDuration,
                Trending = world.Trending,
                CreatedAt = world.CreatedAt,
                UpdatedAt = world.UpdatedAt,
                Selected = false,
                selectedChanged = null
            }).ToList();
        }


        /// <summary>
        /// Checks the view flag first because DataIndex is a list position in the expanded view but
        /// a category-times-six index in the main view.
        /// </summary>
        private void CellViewSelected(HomeCategoriesRowCellView cellView)
        {
            if (cellView == null) return;

            // Handle category list view selection
            if (_isShowingCategoryList)
            {
                if (cellView.DataIndex >= 0 && cellView.DataIndex < _worldCategoryListData.Count)
                {
                    // The old world is cleared before the new one is marked, so at most one entry
                    // stays selected.
                    DeselectPreviousWorld();
                    var selectedWorldData = _worldCategoryListData[cellView.DataIndex];
                    selectedWorldData.Selected = true;
                    SelectedWorld = selectedWorldData;
                    WorldSelected?.Invoke(selectedWorldData);
                    _lastSelectedDataIndex = cellView.DataIndex;
                }

                return;
            }

            // Handle main categories view selection
            if (!CalculateIndices(cellView.DataIndex, out var categoryIndex, out var worldIndex))
                return;

            // Unlike the list branch, this path also opens the detail window through
            // SetWorldSelection.
            DeselectPreviousWorld();
            SetWorldSelection(categoryIndex, worldIndex, true);
            _lastSelectedDataIndex = cellView.DataIndex;
        }

        #region Helper Methods

        private void ResetWorldSelections()
        {
            if (_worldCategoriesData == null) return;
            
            foreach (var category in _worldCategoriesData)
            {
                category?.worlds?.ForEach(world => world.Selected = false);
            }
        }
        
        /// <summary>
        /// Returns the flat index with the category and world positions; a match at category 1,
        /// world 3 gives (9, 1, 3). The first match in category order wins.
        /// </summary>
        private (int defaultIndex, int categoryIndex, int worldIndex) FindDefaultSelection()
        {
            if (string.IsNullOrEmpty(InitialSelectedWorldId))
            {
                return (0, 0, 0);
            }

            // Find world with matching ID
            for (int catIdx = 0; catIdx < _worldCategoriesData.Count; catIdx++)
            {
                var worlds = _worldCategoriesData[catIdx]?.worlds;
                if (worlds == null) continue;

                int worldIdx = worlds.FindIndex(w => w?.WorldId == InitialSelectedWorldId);
                if (worldIdx >= 0)
                {
                    return (catIdx * numberOfCellsPerRow + worldIdx, catIdx, worldIdx);
                }
            }

            return (0, 0, 0);
        }

        private void SetWorldSelection(int categoryIndex, int worldIndex, bool isSelected)
        {
            // Callers must check the indices first, as they do through CalculateIndices; nothing
            // is bounds-checked here.
            var worldData = _worldCategoriesData[categoryIndex].worlds[worldIndex];
            worldData.Selected = isSelected;
                
            // Passing false only clears the flag; SelectedWorld and the listeners keep the
            // previous world.
            if (isSelected)
            {
                SelectedWorld = worldData;
                ShowWorldDetailWindow(SelectedWorld);
                WorldSelected?.Invoke(worldData);
            }
        }

        private void DeselectPreviousWorld()
        {
            // The view flag decides how the stored index is read, so changing views between two
            // selections changes which world is cleared.
            if (_lastSelectedDataIndex < 0) return;

            if (_isShowingCategoryList)
            {
                if (_lastSelectedDataIndex < _worldCategoryListData.Count)
                {
                    _worldCategoryListData[_lastSelectedDataIndex].Selected = false;
                }
                return;
            }

            if (CalculateIndices(_lastSelectedDataIndex, out var prevCategoryIdx, out var prevWorldIdx))
            {
                _worldCategoriesData[prevCategoryIdx].worlds[prevWorldIdx].Selected = false;
            }
        }

        /// <summary>
        /// Splits a flat index with numberOfCellsPerRow: 14 gives category 14 / 6 = 2 and world 14
        /// % 6 = 2. Returns false for a negative index, a missing category, or a slot past that
        /// category's world count; after the early return both outs are -1.
        /// </summary>
        private bool CalculateIndices(int dataIndex, out int categoryIndex, out int worldIndex)
        {
            categoryIndex = -1;
            worldIndex = -1;

            if (dataIndex < 0 || _worldCategoriesData == null)
                return false;

            categoryIndex = dataIndex / numberOfCellsPerRow;
            worldIndex = dataIndex % numberOfCellsPerRow;

            // The null-conditional comparison is false when the category or its world list is
            // null.
            return categoryIndex < _worldCategoriesData.Count &&
                   _worldCategoriesData[categoryIndex]?.worlds?.Count > worldIndex;
        }

        /// <summary>
        /// Looks up the main menu screen up to three times, waiting 100 ms between tries, then
        /// opens the detail window under that screen and hands the world to its controller. It is
        /// async void, so the caller continues at once.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData)
        {
            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
    
            // Wait for the screen to be ready
            const int maxRetries = 3;
            const float retryDelaySeconds = 0.1f;
    
            for (int i = 0; i < maxRetries; i++)
            {
                mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen != null)
                    break;
                
                Debug.LogWarning($"[WorldCategories] MainMenuScreen not found, retrying... ({i + 1}/{maxRetries})");
                await Task.Delay((int)(retryDelaySeconds * 1000));
            }
    
            if (mainMenuScreen == null)
            {
                Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                return;
            }
            
            var windowConfig = new WindowConfig();
            var builder = windowConfig.GetBuilder();
                    
            builder.WithPosition(new Vector3(978,0,-118));
            builder.WithRotation(Quaternion.Euler(0,30f,0f));
            builder.WithParent(_screenManager.GetScreen<MainMenuScreen>().transform);
            // The window is shown asynchronously; the null-conditional calls skip SetData when no
            // window or no WorldDetailController comes back.
            var window = await _windowManager.Show<WorldDetailWindow>(false, builder.Build());
            window?.GetComponent<WorldDetailController>()?.SetData(worldData);
        }
        
        #endregion Helper Methods

        #region EnhancedScrollerDelegate

        /// <summary>
        /// The main scroller shows one cell per category; the expanded view shows rows of
        /// numberOfCellsPerRow, rounded up, so 50 worlds give ceil(50 / 6) = 9 rows with 2 items in
        /// the last.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            if (scroller == _scrollerCategories)
            {
                return _worldCategoriesData.Count;
            }
            else if (scroller == _scrollerCategoryList)
            {
                return Mathf.CeilToInt((float)_worldCategoryListData.Count / numberOfCellsPerRow);
            }

            return 0;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _cellViewSize;
        }

        /// <summary>
        /// Cells come from the scroller's pool and are rebound on every call, so the data and
        /// callbacks are assigned each time.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Main categories view
            if (scroller == _scrollerCategories)
            {
                var cellView = scroller.GetCellView(_categoriesCellViewPrefab) as HomeCategoriesCellView;
                // startingIndex is the flat index of the row's first slot: category 3 starts at
                // 18.
                var startingIndex = dataIndex * numberOfCellsPerRow;
                
                cellView.SetData(_worldCategoriesData[dataIndex], startingIndex, CellViewSelected);
                // Assigned on every bind so a recycled cell always calls back into this
                // controller.
                cellView.OnShowAllClicked = OnShowAllClicked;

                return cellView;
            }
            // Category list view
            else if (scroller == _scrollerCategoryList)
            {
                var cellView = scroller.GetCellView(_categoryListCellViewPrefab) as HomeCategoryListCellView;
                // Row 2 of the expanded grid starts at 12; the row cells hide slots past the end
                // of the list.
                var startingIndex = dataIndex * numberOfCellsPerRow;

                cellView.SetData(_worldCategoryListData, startingIndex, ItemCellViewSelected);

                return cellView;
            }

            return null;
        }
        
        /// <summary>
        /// Marks only the clicked item by rewriting the flag on every entry, so no previous index
        /// is needed here. The detail window is not opened from this view.
        /// </summary>
        private void ItemCellViewSelected(HomeCategoryListRowCellView cellView)
        {
            if (cellView == null) return;

            int selectedIndex = cellView.DataIndex;

            for (int i = 0; i < _worldCategoryListData.Count; i++)
            {
                _worldCategoryListData[i].Selected = selectedIndex == i;
            }

            if (selectedIndex >= 0 && selectedIndex < _worldCategoryListData.Count)
            {
                SelectedWorld = _worldCategoryListData[selectedIndex];
                WorldSelected?.Invoke(SelectedWorld);
                _lastSelectedDataIndex = selectedIndex;
            }
        }

        #endregion

        #region Category List Handling

        /// <summary>
        /// Fetches up to 50 worlds of the clicked category, replaces the expanded list and swaps
        /// the visible container. Because it is async void, the main view stays visible until the
        /// fetch completes.
        /// </summary>
        private async void OnShowAllClicked(string categoryItem)
        {
            if (string.IsNullOrEmpty(categoryItem) || _scrollerCategoryList == null) return;

            List<WorldData> filteredList = await GetWorldTemplatesForCategory(categoryItem ,50);

            _worldCategoryListData = ConvertToWorldGridDataList(filteredList);

            // Update view state
            _isShowingCategoryList = true;
            // The flag set just above makes later selection handlers read DataIndex as a list
            // position.
            _containerCategories.gameObject.SetActive(false);
            _containerCategoriesList.gameObject.SetActive(true);

            // Configure and update scroller
            _scrollerCategoryList.Delegate = this;
            _scrollerCategoryList.ReloadData();
        }

        /// <summary>
        /// Returns to the category rows; _lastSelectedDataIndex is left unchanged and is read as a
        /// main-view index from now on.
        /// </summary>
        public void OnBackToCategories()
        {
            if (_scrollerCategoryList == null) return;

            _isShowingCategoryList = false;
            _worldCategoryListData.Clear();

            _containerCategoriesList.gameObject.SetActive(false);
            _containerCategories.gameObject.SetActive(true);

            // Reloading rebinds the category rows from the existing grid data without fetching
            // again.
            _scrollerCategories.ReloadData();
        }

        #endregion Category List Handling

        /// <summary>
        /// Undoes OnEnable and releases both scrollers. WorldSelected is set to null, so every
        /// subscriber must subscribe again after the panel is re-enabled; the data lists are
        /// cleared and refilled by the next LoadData.
        /// </summary>
        private void OnDisable()
        {
            if (_btnBackContainerCategories != null)
            {
                _btnBackContainerCategories.onClick.RemoveListener(OnBackToCategories);
            }

            if (_scrollerCategories != null)
            {
                _scrollerCategories.Delegate = null;
                _scrollerCategories.ClearAll();
            }

            if (_scrollerCategoryList != null)
            {
                _scrollerCategoryList.Delegate = null;
                _scrollerCategoryList.ClearAll();
            }
            
            WorldSelected = null;
            _worldCategoriesData?.Clear();
            _worldCategoryListData?.Clear();
        }
        
        private void OnDestroy()
        {
        }

    }
}
