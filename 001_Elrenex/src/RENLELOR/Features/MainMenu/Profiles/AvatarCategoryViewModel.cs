/*
 * Builds the list of avatar item view models for one avatar category and passes their clicks
 * outward. Either constructor stores the category name and the raw template list, and may also
 * store the three item sprites, then rebuilds CategoryListItems. Each entry gets the shared
 * sprites and is flagged as current when its id equals the current avatar's id. Each entry is
 * wired so that a plain click reaches the base ItemSelected callback and a use click reaches
 * ItemUsed.
 */
using Elrenex.Service.Avatar.Types;
using System;
using System.Collections.Generic;
using UnityWeld.Binding;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class AvatarCategoryViewModel : BaseCategoryViewModel<UIAvatarItemViewModel, AvatarVersionsResponse>
    {
        /// <summary>
        /// Called with the item whose use button was clicked. Callers assign it after construction,
        /// and a use click while it is unassigned does nothing.
        /// </summary>
        public Action<UIAvatarItemViewModel> ItemUsed;

        /// <summary>
        /// The sprites are not set here, so items built through this constructor get null sprites
        /// unless the base fields are filled elsewhere.
        /// </summary>
        public AvatarCategoryViewModel(string typeName, List<AvatarVersionsResponse> templateData, AvatarVersionsResponse currentAvatar)
        {
            TypeName = typeName;
            Template = templateData;
            SetupAvatarCategoryList(templateData, currentAvatar);
        }

        public AvatarCategoryViewModel(string typeName, List<AvatarVersionsResponse> templateData, Sprite spriteSelected, Sprite spriteNormal, Sprite spriteHover, AvatarVersionsResponse currentAvatar)
        {
            TypeName = typeName;
            Template = templateData;
            _spriteItemSelected = spriteSelected;
            _spriteItemNormal = spriteNormal;
            _spriteItemHover = spriteHover;
            SetupAvatarCategoryList(templateData, currentAvatar);
        }

        /// <summary>
        /// Detaches the old click-entered handlers before clearing, so discarded items stop raising
        /// ItemSelected. currentAvatar must not be null because its id is read for each entry. An
        /// empty list leaves the category with no items.
        /// </summary>
        private void SetupAvatarCategoryList(List<AvatarVersionsResponse> avatarTemplatesData, AvatarVersionsResponse currentAvatar)
        {
            // clean listener itemviewmodel
            CleanupListenerItemClickEntered();

            // clean
            CategoryListItems.Clear();

            // loop data
            foreach (var avatarTemplateData in avatarTemplatesData)
            {
                UIAvatarItemViewModel uiItemViewModel;
                // Items are matched by id, not by reference. The entry whose id equals
                // currentAvatar.id is built with the current flag set.
                if (currentAvatar.id.Equals(avatarTemplateData.id))
                {
                    uiItemViewModel = new UIAvatarItemViewModel(avatarTemplateData, true);
                }
                else
                {
                    uiItemViewModel = new UIAvatarItemViewModel(avatarTemplateData);
                }

                uiItemViewModel.SpriteSelected = _spriteItemSelected;
                uiItemViewModel.spriteHover = _spriteItemHover;
                uiItemViewModel.spriteNormal = _spriteItemNormal;
                // register item
                uiItemViewModel.OnClickEntered += OnListenerItemClickEntered;
                uiItemViewModel.OnClickUseItem += OnListenerUseItem;
                // add item
                CategoryListItems.Add(uiItemViewModel);
            }
        }

        private void OnListenerUseItem(UIAvatarItemViewModel itemViewModel)
        {
            ItemUsed?.Invoke(itemViewModel);
            return;
        }
    }
}
