/*
 * Fills one scroller cell for a single avatar category. Each SetData overload runs the same steps
 * for its own data type. It sets the title text and a localization key chosen from the category
 * name. It shows the empty-state container and disables Show All when the category has no avatars.
 * It then gives each row view one avatar or null. The category name is stored so that a Show All
 * click can report it through OnShowAllClicked.
 */
using EnhancedUI.EnhancedScroller;
using Elrenex.Core.Localization.Runtime;
using TORREBEX.UI.Features.MainMenu.Datas;
using RENLELOR.Features.MainMenu.Panels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Avatars
{
    public class AvatarCategoriesCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _textTitle;
        [SerializeField] private LocalizedTextMeshPro _localizedTitle;
        [SerializeField] private Button _btnShowAll;
        private AvatarCategoryGridData _categoryData;
        /// <summary>
        /// Raised with the stored category name when Show All is clicked, and skipped when no
        /// handler is assigned.
        /// </summary>
        public ShowAllDelegate OnShowAllClicked;
        [SerializeField] private GameObject _containerNoData;
        public AvatarItemRowCellView[] rowCellViews;
        /// <summary>
        /// Set on every SetData call so that the click handler reports the category most recently
        /// bound to this reused cell.
        /// </summary>
        private string _categoryName;

        /// <summary>
        /// Row i gets the category's i-th avatar, and startingIndex + i is passed only as its
        /// index. For example, with three row views, two avatars and startingIndex 6, rows get (6,
        /// avatar 0), (7, avatar 1) and (8, null).
        /// </summary>
        public void SetData(AvatarCategoryGridData data, int startingIndex, AvatarSelectedDelegate selected)
        {
            var hasData = data.avatars.Count > 0;


            _containerNoData.SetActive(!hasData);
            _btnShowAll.interactable = hasData;

            _textTitle.text = data.categoryName;
            _categoryName = data.categoryName;
            // The key comes from SetupLocalizedAvatarTitle and is null for any category name it
            // does not recognize.
            _localizedTitle.UseCustomKey = true;
            _localizedTitle.LocalizationKey = SetupLocalizedAvatarTitle(data.categoryName);

            if (_btnShowAll != null)
            {
                // Cells are reused by the scroller, so clearing listeners first keeps repeated
                // SetData calls from stacking handlers and firing the callback several times per
                // click.
                _btnShowAll.onClick.RemoveAllListeners();
                _btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
            }


            for (var i = 0; i < rowCellViews.Length; i++)
            {
                var dataIndex = startingIndex + i;
                rowCellViews[i].SetData(dataIndex,
                    i < data.avatars.Count ? data.avatars[i] : null, selected);
            }
        }

        public void SetData(ProfileAvatarGridData data, int startingIndex, AvatarSelectedDelegate selected)
        {
            var hasData = data.avatars.Count > 0;


            _containerNoData.SetActive(!hasData);
            _btnShowAll.interactable = hasData;


            _textTitle.text = data.categoryName;
            _categoryName = data.categoryName;
            _localizedTitle.UseCustomKey = true;
            _localizedTitle.LocalizationKey = SetupLocalizedAvatarTitle(data.categoryName);
            if (_btnShowAll != null)
            {
                _btnShowAll.onClick.RemoveAllListeners();
                _btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
            }

            for (var i = 0; i < rowCellViews.Length; i++)
            {
                var dataIndex = startingIndex + i;
                rowCellViews[i].SetData(dataIndex,
                    i < data.avatars.Count ? data.avatars[i] : null, selected);
            }

        }

        private void OnShowAllButtonClicked()
        {
            OnShowAllClicked?.Invoke(_categoryName);
        }

        /// <summary>
        /// Matches the exact, case-sensitive English titles to localization keys. Any other name,
        /// including an empty one, returns null.
        /// </summary>
        private string SetupLocalizedAvatarTitle(string categoryName)
        {
            switch (categoryName)
            {
                case "Top Trending":
                    return "AVATARTOPTREND";
                case "Populars":
                    return "AVATARPOPULAR";
                case "Newest Avatars":
                    return "AVATARNEWST";
                case "Favorite Avatars":
                    return "AVATARFAVORITE";
                case "Recently Avatars":
                    return "AVATARRECENTLY";
                default:
                    return null;
            }

        }

    }
}
