/*
 * Bindable view model for one avatar entry, built from an avatar versions response. The
 * constructor keeps the response as the item's data and flags whether it is the current avatar. It
 * takes the prefab and thumbnail URLs from the first version only, appending "?size=300" to the
 * thumbnail. The bound use-click handler raises OnClickUseItem with the item itself, which the
 * owning category passes outward.
 */
using Elrenex.Service.Avatar.Types;
using System;
using UnityWeld.Binding;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class UIAvatarItemViewModel : BaseItemViewModel<AvatarVersionsResponse>
    {
        private bool _isCurrentAvatar;
        private string _prefabUrl;
        private string _name;
        private string _thumbnailUrl;

        /// <summary>
        /// Subscribed by the category that creates the item and raised only by
        /// HandlerPointerClickUseItem.
        /// </summary>
        public event Action<UIAvatarItemViewModel> OnClickUseItem;

        [Binding]
        public bool IsCurrentAvatar
        {
            get { return _isCurrentAvatar; }
            set
            {
                if (Equals(_isCurrentAvatar, value)) return;
                _isCurrentAvatar = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string PrefabUrl
        {
            get { return _prefabUrl; }
            set
            {
                if (Equals(_prefabUrl, value)) return;
                _prefabUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Name
        {
            get { return _name; }
            set
            {
                if (Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get { return _thumbnailUrl; }
            set
            {
                if (Equals(_thumbnailUrl, value)) return;
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// versions must hold at least one entry, since index 0 is read without a check. Example: a
        /// thumbnail base U becomes U?size=300, while later versions are ignored.
        /// </summary>
        public UIAvatarItemViewModel(AvatarVersionsResponse avatarSelections, bool isCurrentAvatar = false)
        {
            // Stored in the base data field, so handlers that receive the item can reach the full
            // response.
            currentDataTemplate = avatarSelections;
            IsCurrentAvatar = isCurrentAvatar;
            PrefabUrl = avatarSelections.versions[0].prefabUrl;
            Name = avatarSelections.name;
            ThumbnailUrl = avatarSelections.versions[0].thumbnailUrl + "?size=300";
        }

        [Binding]
        public void HandlerPointerClickUseItem()
        {
            // Passes this item so a single category handler can tell which entry was used.
            OnClickUseItem?.Invoke(this);
            return;
        }
    }
}
