/*
 * Same slot binding as the category row cell, but for the expanded grid of one category. A null
 * world hides the slot; otherwise the item view model is initialised and clicks are forwarded to
 * the owner together with this cell.
 */
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class HomeCategoryListRowCellView : MonoBehaviour
    {
        
        [SerializeField] private GameObject _container;
        [SerializeField] private HomeItemViewModel homeItemViewModel;
        
        [SerializeField] private Sprite _spriteItemHover;
        [SerializeField] private Sprite _spriteItemSelected;
        [SerializeField] private Sprite _spriteItemNormal;

        public int DataIndex { get; private set; }
        
        public HomeItemSelectedDelegate selected;

        /// <summary>
        /// dataIndex is the world's position in the owner's flat list, not the slot's position
        /// inside this row.
        /// </summary>
        public void SetData(int dataIndex, WorldGridData gridData, HomeItemSelectedDelegate selected)
        {
            this.selected = selected;
            _container.SetActive(gridData != null);
            if (gridData != null)
                homeItemViewModel.Init(gridData, _spriteItemSelected, _spriteItemNormal,_spriteItemHover, OnViewModelSelected);
            
            DataIndex = dataIndex;
        }


        private void OnViewModelSelected(bool isSelected)
        {
            if (selected != null)
                selected(this);
        }

        /// <summary>
        /// Clearing the callback on disable stops a disabled slot from reporting clicks; the next
        /// SetData reassigns it.
        /// </summary>
        private void OnDisable()
        {
           selected = null;
        }
        
        private void OnDestroy()
        {
           selected = null;
        }
   
    }    
}
