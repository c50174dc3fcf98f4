/*
 * Scroller cell that shows a profile's nickname and avatar thumbnail. SetData copies both values
 * from the given ProfileData, keeps no reference to it, and the cell has no buttons or events.
 */
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Core.UI.Loader;
using Elrenex._App.Shared.Datas.ProfileAPI;
using TORREBEX.UI.Features.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class ProfileHeaderBlockedCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _nickname;

        [SerializeField] private NetworkImageLoader _networkImageAvatarThumb;

        public void SetData(ProfileData profileData)
        {
            _nickname.text = profileData.NickName;
            _networkImageAvatarThumb.Url = profileData.Thumbnail;
        }
    }
}
