/*
 * Fills a row of world item views from one shared list, each cell showing the slice that begins at
 * startingIndex. For example, with three rows, startingIndex 6 and seven worlds, the first row
 * view gets world 6 and the other two get null.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using System.Collections.Generic;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class WorldCategoryListCellView : EnhancedScrollerCellView
    {
        public WorldItemRowCellView[] rowCellViews;

        public void SetData(List<WorldGridData> data, int startingIndex, WorldSelectedDelegate selected)
        {
            for (int i = 0; i < rowCellViews.Length; i++)
            {
                var cellIndex = startingIndex + i;
             
                rowCellViews[i].SetData(cellIndex, cellIndex < data.Count ? data[cellIndex] : null, selected);
            }
        }
    }
}
