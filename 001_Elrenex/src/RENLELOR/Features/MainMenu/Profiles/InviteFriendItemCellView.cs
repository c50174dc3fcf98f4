/*
 * Fills one scroller row of column cells from a shared list. Column i shows item startingIndex +
 * i, and columns past the end of the list get null, which hides them. For example, three columns
 * at startingIndex 6 with 7 items show item 6 and two hidden cells.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Shared.Datas.ProfileAPI;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class InviteFriendItemCellView : EnhancedScrollerCellView
    {
        public InviteFriendItemColCellView[] colCellViews;

        public void SetData(List<ProfileData> data, int startingIndex, InviteFriendSelectedDelegate selected)
        {
            for (var i = 0; i < colCellViews.Length; i++)
            {
                var dataIndex = startingIndex + i;
                colCellViews[i].SetData(dataIndex, dataIndex < data.Count ? data[dataIndex] : null, selected);
            }
        }
    }
}
