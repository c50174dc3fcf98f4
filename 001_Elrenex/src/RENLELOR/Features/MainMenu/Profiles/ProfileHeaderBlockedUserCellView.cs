/*
 * Scroller cell for a blocked user with an unblock button. SetData stores the profile and fills in
 * the nickname and thumbnail. A click raises OnActionTriggered with that stored profile and
 * FriendActionType.UnBlock, leaving the handling to subscribers.
 */
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Core.UI.Loader;
using Elrenex._App.Shared.Datas.ProfileAPI;
using TORREBEX.UI.Features.Common;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class ProfileHeaderBlockedUserCellView : EnhancedScrollerCellView
    {
        [SerializeField] private TextMeshProUGUI _nickname;

        [SerializeField] private NetworkImageLoader _networkImageAvatarThumb;

        [SerializeField] private Button _btnUnBlock;

        private ProfileData _profileData;

        public event Action<ProfileData, FriendActionType> OnActionTriggered;

        /// <summary>
        /// Pairing the listener with OnEnable and OnDisable keeps a recycled cell from stacking
        /// duplicate click handlers and stops a disabled cell from reacting.
        /// </summary>
        private void OnEnable()
        {
            _btnUnBlock.onClick.AddListener(HandleOnClickUnBlock);
        }

        private void OnDisable()
        {
            _btnUnBlock.onClick.RemoveListener(HandleOnClickUnBlock);
        }

        public void SetData(ProfileData profileData)
        {
            _profileData = profileData;
            _nickname.text = profileData.NickName;
            _networkImageAvatarThumb.Url = profileData.Thumbnail;
        }

        public void HandleOnClickUnBlock()
        {
            // Until SetData has run, _profileData still holds its default value, and that is what
            // gets passed.
            OnActionTriggered?.Invoke(_profileData, FriendActionType.UnBlock);
        }
    }
}
