/*
 * A scroller cell for one event category. It declares a title in plain and localized text, a
 * show-all button with a ShowAllDelegate callback, the category's grid data and name, and the row
 * cell views it holds.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using Elrenex.Core.Localization.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class EventCategoriesCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _textTitle;
        [SerializeField] private LocalizedTextMeshPro _localizedTitle;
        [SerializeField] private Button _btnShowAll;
        public ShowAllDelegate OnShowAllClicked;
        private EventCategoryGridData _categoryData;
        public EventItemRowCellView[] rowCellViews;
        private string _categoryName;
    }
}
