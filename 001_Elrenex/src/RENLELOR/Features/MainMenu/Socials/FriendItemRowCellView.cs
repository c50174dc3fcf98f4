/*
 * Presents one friend slot in a grid row. SetData shows or hides the container depending on
 * whether data is present, initialises the serialized view model with the row's item and popup
 * sprites, and keeps the selection delegate. When the view model reports a selection, the row
 * passes itself to that delegate so the owner can react across rows.
 */
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Socials
{
    using TORREBEX.UI.Features.Common;
    using UnityEngine;

    public class FriendItemRowCellView : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private FriendItemViewModel _friendItemViewModel;
        public FriendItemViewModel FriendItemViewModel => _friendItemViewModel;
        public FriendSelectedDelegate selected;

        [SerializeField] private UIItemAnimateController _uiItemAnimate;
        public UIItemAnimateController UIITemAnimate => _uiItemAnimate;

        public int DataIndex { get; private set; }

        [SerializeField] private Sprite _spriteItemHover;
        [SerializeField] private Sprite _spriteItemSelected;
        [SerializeField] private Sprite _spriteItemNormal;

        [SerializeField] private Sprite _spritePopupBlock;
        [SerializeField] private Sprite _spritePopupUnFriend;
        [SerializeField] private Sprite _spritePopupResponse;
        
        public void SetData(int dataIndex, FriendGridData gridData, FriendSelectedDelegate selected)
        {
            this.selected = selected;
            // For null data only the container is hidden; the view model keeps whatever it held
            // before, and DataIndex is still updated.
            _container.SetActive(gridData != null);
            if (gridData != null)
            {
                _friendItemViewModel.Init(gridData, _spriteItemSelected,_spriteItemNormal, _spriteItemHover, OnViewModelSelected);
                _friendItemViewModel.SpritePopupUnFriend = _spritePopupUnFriend;
                _friendItemViewModel.SpritePopupResponse = _spritePopupResponse;
                _friendItemViewModel.SpritePopupBlock = _spritePopupBlock;
            }
                
            DataIndex = dataIndex;
        }
        
        // Callback dari ViewModel
        private void OnViewModelSelected(bool isSelected)
        {
            // Notifikasi baris lain bahwa item ini dipilih
            if (selected != null)
            {
                // The isSelected flag is not passed on; receivers get the row itself and can read
                // its DataIndex and FriendItemViewModel.
                selected(this);
            }
        }
        
    }
}
