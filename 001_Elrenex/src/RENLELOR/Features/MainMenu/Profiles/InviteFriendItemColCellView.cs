/*
 * Shows one friend in an invite grid. SetData stores the selection callback, shows or hides the
 * container depending on whether data is present, and fills in the name and network thumbnail. A
 * button click passes this cell back through the stored callback.
 */
using Elrenex._App.Core.UI.Loader;
using Elrenex._App.Shared.Datas.ProfileAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class InviteFriendItemColCellView : MonoBehaviour
    {
        public ProfileData FriendDataSelect => _currentFriendData;
        
        [SerializeField] private GameObject _container;
        [SerializeField] private TextMeshProUGUI _txtName;
        [SerializeField] private NetworkImageLoader _netWorkThumbLoader;
        [SerializeField] private Button _btnSelected;
        
        private ProfileData _currentFriendData;
        public InviteFriendSelectedDelegate selected;

        private void Awake()
        {
            _btnSelected.onClick.AddListener(OnClickSelected);
        }

        private void OnClickSelected()
        {
            selected?.Invoke(this);
        }

        /// <summary>
        /// For null data only the container is hidden. _currentFriendData keeps the previous
        /// friend, so FriendDataSelect still returns it on a recycled, hidden cell.
        /// </summary>
        public void SetData(int dataIndex, ProfileData gridData, InviteFriendSelectedDelegate selected)
        {
            this.selected = selected;
            _container.SetActive(gridData != null);
            if (gridData != null)
            {
                _currentFriendData = gridData;
                _txtName.text = gridData.NickName;
                 _netWorkThumbLoader.Url = gridData.Thumbnail;
            }
        }
    }
}
