/*
 * Fills one scroller row from a flat avatar list. Row view i gets the item at startingIndex + i,
 * or null past the list end. For example, startingIndex 6 with three views and seven items gives
 * item 6, null, null.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using System.Collections.Generic;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Avatars
{
    public class AvatarCategoryListCellView : EnhancedScrollerCellView
    {
        public AvatarItemRowCellView[] rowCellViews;

        public void SetData(List<AvatarGridData> data, int startingIndex, AvatarSelectedDelegate selected)
        {
            for (var i = 0; i < rowCellViews.Length; i++)
            {
                var dataIndex = startingIndex + i;
                rowCellViews[i].SetData(dataIndex,
                    dataIndex < data.Count ? data[dataIndex] : null, selected);
            }
        }
    }
}
