using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Panels
{
    /// <summary>
    /// One category row in the main scroller: a title, an optional show-all button and a fixed set
    /// of row slots, one per world.
    /// </summary>
    public class HomeCategoriesCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _textTitle;
        [SerializeField] private Button _btnShowAll;
        
        private WorldCategoryGridData _categoryData;
        public ShowAllDelegate OnShowAllClicked;
        
        
        public HomeCategoriesRowCellView[] rowCellViews;
        

        private WorldCategoryGridData _worldCategoryData;
        
        /// <summary>
        /// startingIndex is the flat index of this category's first slot, so slot i reports
        /// startingIndex + i back to the controller.
        /// </summary>
        public void SetData(WorldCategoryGridData data, int startingIndex, SelectedDelegate selected)
        {
            _worldCategoryData = data;
            _textTitle.text = data.categoryName;
            
            // setting show all buttons
            if (_btnShowAll != null)
            {
                // Cell views are recycled by the scroller, so old listeners are removed first;
                // otherwise one click would fire once per reuse.
                _btnShowAll.onClick.RemoveAllListeners();
                _btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
            }
            
            // fill in row array data
            for (int i = 0; i < rowCellViews.Length;  i++)
            {
                int dataIndex = startingIndex + i;
                //if there are worlds left and worlds are added to the row then we add them to the cell,otherwise it is left empty
                rowCellViews[i].SetData(dataIndex, i < data.worlds.Count ? data.worlds[i] : null, selected);
            }
                
            
        }
        
        
        
        private void OnShowAllButtonClicked()
        {
            OnShowAllClicked?.Invoke(_worldCategoryData.categoryName);
        }
    }
}
