/*
 * Fills a fixed set of row views from a flat friend list, row i taking item startingIndex + i.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using System.Collections.Generic;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Socials
{
    public class FriendCategoryListCellView : EnhancedScrollerCellView
    {
        public FriendItemRowCellView[] rowCellViews;

        /// <summary>
        /// Slots past the end of the list get null and hide themselves; startingIndex 6 with three
        /// rows and eight items gives items 6 and 7 plus one empty slot.
        /// </summary>
        public void SetData(List<FriendGridData> data, int startingIndex, FriendSelectedDelegate selected)
        {
            for (var i = 0; i < rowCellViews.Length; i++)
            {
                var dataIndex = startingIndex + i;
                rowCellViews[i].SetData(
                    dataIndex, 
                    dataIndex < data.Count ? data[dataIndex] : null, 
                    selected);
            }
        }
        
    }
}
