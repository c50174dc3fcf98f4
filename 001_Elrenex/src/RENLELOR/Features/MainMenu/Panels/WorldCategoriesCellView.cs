/*
 * Shows one titled category of worlds in a scroller cell. It sets the title and its localization
 * key, switches an empty-state placeholder, wires a Show All button, and spreads the category's
 * worlds over a fixed array of row views. The two SetData overloads do the same work for category
 * grid data and profile grid data. Clicking Show All raises OnShowAllClicked with the stored
 * category name.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using Elrenex.Core.Localization.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class WorldCategoriesCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _textTitle;
        [SerializeField] private LocalizedTextMeshPro _localizedTitle;
        [SerializeField] private Button _btnShowAll;
        [SerializeField] private GameObject _containerNoData;

        private WorldCategoryGridData _categoryData;
        /// <summary>
        /// Raised with the category name stored by the last SetData call.
        /// </summary>
        public ShowAllDelegate OnShowAllClicked;

        public WorldItemRowCellView[] rowCellViews;

        private string _categoryName;
        public void SetData(WorldCategoryGridData data, int startingIndex, WorldSelectedDelegate selected)
        {
            // An empty worlds list shows the no-data placeholder and disables Show All.
            bool hasData = data.worlds.Count > 0;
            _containerNoData.SetActive(!hasData);
            _btnShowAll.interactable = hasData;
            
            _textTitle.text = data.categoryName;
            _categoryName = data.categoryName;
            _localizedTitle.UseCustomKey = true;
            _localizedTitle.LocalizationKey = SetupLocalizedAvatarTitle(data.categoryName);
            if (_btnShowAll != null)
            {
                // The scroller reuses cells, so existing listeners are cleared first; otherwise
                // each SetData would add another one.
                _btnShowAll.onClick.RemoveAllListeners();
                _btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
            }

            // Row i receives index startingIndex + i and world i of this category, or null once
            // the list runs out. For example, with four rows, two worlds and startingIndex 10, the
            // rows get indices 10 to 13, and the last two receive null, which hides them.
            for (int i = 0; i < rowCellViews.Length; i++)
            {
                var cellIndex = startingIndex + i;
                rowCellViews[i].SetData(cellIndex,
                    i < data.worlds.Count
                        ? data.worlds[i]
                        : null, selected);
            }
        }
        
        public void SetData(ProfileWorldGridData data, int startingIndex, WorldSelectedDelegate selected)
        {
            bool hasData = data.worlds.Count > 0;
            _containerNoData.SetActive(!hasData);
            _btnShowAll.interactable = hasData;
            _categoryName = data.categoryName;
            _textTitle.text = data.categoryName;
            _localizedTitle.UseCustomKey = true;
            _localizedTitle.LocalizationKey = SetupLocalizedAvatarTitle(data.categoryName);
            
            if (_btnShowAll != null)
            {
                _btnShowAll.onClick.RemoveAllListeners();
                _btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
            }

            for (int i = 0; i < rowCellViews.Length; i++)
            {
                var cellIndex = startingIndex + i;
                rowCellViews[i].SetData(cellIndex,
                    i < data.worlds.Count
                        ? data.worlds[i]
                        : null, selected);
            }
        }

        private void OnShowAllButtonClicked()
        {
            OnShowAllClicked?.Invoke(_categoryName);
        }
        
        /// <summary>
        /// Maps exact, case-sensitive English category names to localization keys. Any other name
        /// returns null as the key.
        /// </summary>
        private string SetupLocalizedAvatarTitle(string categoryName)
        {
            switch (categoryName)
            {
                case "Recommended For You":
                    return "RECOMMENDED_WORLD";
                case "Recently Join Worlds":
                    return "RECENTLY_WORLD";
                case "Top trending":
                    return "TOPTRENDING_WORLD";
                case "Popular Worlds":
                    return "POPULAR_WORLD";
                case "Favorite Worlds":
                    return "FAVORITE_WORLD";
            }
            return null;
        }
    }

}
