/*
 * Binds one world slot in a category row. SetData stores the owner's callback, shows the slot only
 * when a world is given, passes the world and sprites to the item view model, and keeps the flat
 * data index that the callback hands back on a click.
 */
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Panels
{
    public class HomeCategoriesRowCellView : MonoBehaviour
    {
        
        [SerializeField] private GameObject _container;
        [SerializeField] private HomeItemViewModel homeItemViewModel;
        
        [SerializeField] private Sprite _spriteItemHover;
        [SerializeField] private Sprite _spriteItemSelected;
        [SerializeField] private Sprite _spriteItemNormal;

        public int DataIndex { get; private set; }
        
        public SelectedDelegate selected;

        public void SetData(int dataIndex, WorldGridData gridData, SelectedDelegate selected)
        {
            this.selected = selected;
            _container.SetActive(gridData != null);
            if (gridData != null)
                homeItemViewModel.Init(gridData, _spriteItemSelected, _spriteItemNormal,_spriteItemHover, OnViewModelSelected);
            
            DataIndex = dataIndex;
        }


        /// <summary>
        /// The bool is ignored; the owner reads DataIndex from this cell to find which world was
        /// picked.
        /// </summary>
        private void OnViewModelSelected(bool isSelected)
        {
            if (selected != null)
                selected(this);
        }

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
