using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;

namespace RENLELOR.Features.MainMenu.Panels
{
    /// <summary>
    /// One row of the show-all list; unlike the category cell it indexes straight into the shared
    /// flat list.
    /// </summary>
    public class HomeCategoryListCellView: EnhancedScrollerCellView
    {
        public HomeCategoryListRowCellView[] rowCellViews;
        
        public void SetData(List<WorldGridData> data, int startingIndex, HomeItemSelectedDelegate selected)
        {
            // fill in row array data
            for (int i = 0; i < rowCellViews.Length; i++)
            {
                int dataIndex = startingIndex + i;
                //if there are worlds left and worlds are added to the row then we add them to the cell,otherwise it is left empty
                rowCellViews[i].SetData(dataIndex, dataIndex < data.Count ? data[dataIndex] : null, selected);
            }
        }
    }
}
