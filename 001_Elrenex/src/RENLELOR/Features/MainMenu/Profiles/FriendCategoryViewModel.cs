/*
 * Groups the users of one friend category under a display name and builds a selectable item view
 * model for each user, hooking each item's click and friend-action events. Items are built in the
 * constructors, so a category keeps the sprites it held when it was constructed. The friend-action
 * handlers show a five-second alert through PopupManager under PopupParent. Those properties are
 * read only when an action fires, so they can be set after construction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityWeld.Binding;
using Elrenex._App.Shared.Datas.ProfileAPI;
using RENLELOR.Example;
using TORREBEX.UI.Management;
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class FriendCategoryViewModel : BaseCategoryViewModel<UIFriendItemViewModel, UserShortData>
    {
        public Sprite TickSprite { get; set; }
        public Sprite WarningSprite { get; set; }
        public GameObject PopupParent { get; set; }
        public PopupManager PopupManager { get; set; }
        
        /// <summary>
        /// Assigns no item sprites before building, so the items take whatever the sprite fields
        /// hold at that point; UIFriendCategoriesController rebuilds categories through the
        /// five-argument constructor to give them sprites.
        /// </summary>
        public FriendCategoryViewModel(string typeName, List<UserShortData> friendTemplatesData)
        {
            TypeName = typeName;
            Template = friendTemplatesData;
            SetupFriendCategoryList(friendTemplatesData);
        }
        
        public FriendCategoryViewModel(string typeName, List<UserShortData> friendTemplatesData, Sprite spriteSelected, Sprite spriteNormal, Sprite spriteHover)
        {
            TypeName = typeName;
            Template = friendTemplatesData;
            // The sprites must be stored before SetupFriendCategoryList runs, because each item
            // copies them when it is created.
            _spriteItemSelected = spriteSelected;
            _spriteItemNormal = spriteNormal;
            _spriteItemHover = spriteHover;
            SetupFriendCategoryList(friendTemplatesData);
        }
        
        private void SetupFriendCategoryList(List<UserShortData> friendTemplatesData)
        {
            // Clearing first means a null or empty input leaves the category with no items rather
            // than stale ones from an earlier build.
            CleanupListenerItemClickEntered();
            CategoryListItems.Clear();
            if (friendTemplatesData == null || friendTemplatesData.Count == 0)
            {
                Debug.LogWarning("Friend templates data is null or empty.");
                return;
            }

            foreach (var friendTemplateData in friendTemplatesData)
            {
                // One item per user: three users give three items, each wired to six handlers and
                // showing the normal sprite until a hover or a selection changes it.
                var friendCategoryViewModel = new UIFriendItemViewModel(friendTemplateData);
                //For button select category
                friendCategoryViewModel.SpriteSelected = _spriteItemNormal;
                friendCategoryViewModel.spriteHover = _spriteItemHover;
                friendCategoryViewModel.spriteNormal = _spriteItemNormal;
                
                friendCategoryViewModel.OnClickEntered += OnListenerItemClickEntered;
                friendCategoryViewModel.OnClickBlock += OnListenerFriendItemBlock;
                // Block and unblock share one handler, which takes the base item type, so both
                // actions show the same combined message.
                friendCategoryViewModel.OnClickUnBlock += OnListenerFriendItemBlock;
                friendCategoryViewModel.OnClickAccept += OnListenerFriendItemAccept;
                friendCategoryViewModel.OnClickReject += OnListenerFriendItemReject;
                friendCategoryViewModel.OnClickUnFriend += OnListenerFriendItemUnfriend;
                CategoryListItems.Add(friendCategoryViewModel);
            }
        }

        private async void OnListenerFriendItemUnfriend(UIFriendItemViewModel obj)
        {
            try
            {
                // Unfriend and block alerts use the same blue and the warning icon; reject uses
                // red with the warning icon, and accept uses green with TickSprite.
                var config = new PopupConfig
                {
                    Message = "You are no longer friends",
                    Duration = 5f,
                    Color = new Color32(39, 117, 255, 255),
                    Icon = WarningSprite
                };
                
                // The returned popup is not used further; the alert stays for Duration seconds
                // under PopupParent.
                var alertPopup = await PopupManager.ShowWithDuration<AlertPopup>(PopupParent.transform,true,config);
            }
            catch (Exception e)
            {
            }
        }

        private async void OnListenerFriendItemReject(UIFriendItemViewModel obj)
        {
            try
            {
                var config = new PopupConfig
                {
                    Message = "Friend request rejected",
                    Duration = 5f,
                    Color = new Color32(226, 55, 56, 255),
                    Icon = WarningSprite
                };
                var alertPopup = await PopupManager.ShowWithDuration<AlertPopup>(PopupParent.transform,true,config);
            }
            catch (Exception e)
            {
            }
        }

        private async void OnListenerFriendItemAccept(UIFriendItemViewModel obj)
        {
            try
            {
                var config = new PopupConfig
                {
                    Message = "Friend request accepted",
                    Duration = 5f,
                    Color = new Color32(0, 171, 85, 255),
                    Icon = TickSprite
                };
                var alertPopup = await PopupManager.ShowWithDuration<AlertPopup>(PopupParent.transform,true,config);
            }
            catch (Exception e)
            {
            }
        }

        private async void OnListenerFriendItemBlock(BaseItemViewModel<UserShortData> friendItemViewModel)
        {
            try
            {
                var config = new PopupConfig
                {
                    Message = "User has been blocked/unblocked",
                    Duration = 5f,
                    Color = new Color32(39, 117, 255, 255),
                    Icon = WarningSprite
                };
                var alertPopup = await PopupManager.ShowWithDuration<AlertPopup>(PopupParent.transform,true,config);
            }
            catch (Exception e)
            {
            }
        }
    }
}
