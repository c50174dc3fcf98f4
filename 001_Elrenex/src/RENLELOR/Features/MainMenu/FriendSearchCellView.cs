/*
 * One scroller cell holding a fixed set of friend row views. SetData fills each row from a flat
 * data list, starting at an offset, and shows a no-data placeholder when the list is empty.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using RENLELOR.Features.MainMenu.Socials;
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;

namespace RENLELOR.Features.MainMenu
{
    public class FriendSearchCellView : EnhancedScrollerCellView
    {
        [SerializeField] private GameObject _containerNoData;
        [SerializeField] private FriendItemRowCellView[] _rowCellViews;

        private string _categoryName;
        
        public FriendItemRowCellView[] RowCellViews { get => _rowCellViews; }
        
        public void SetData(List<FriendGridData> data, int startingIndex, FriendSelectedDelegate selected)
        {
            var hasData = data.Count > 0;
            _containerNoData.SetActive(!hasData);

            for (int i = 0; i < _rowCellViews.Length; ++i)
            {
                // For example, with 3 rows, startingIndex 6 and a list of 7 items, the rows get
                // indices 6, 7 and 8, with data[6], null and null.
                var rowIndex = startingIndex + i;
                _rowCellViews[i].SetData(rowIndex, rowIndex < data.Count ? data[rowIndex] : null, selected);
            }
        }
    }
}
