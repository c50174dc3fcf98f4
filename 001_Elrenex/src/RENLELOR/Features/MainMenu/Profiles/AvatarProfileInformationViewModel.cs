/*
 * Exposes one avatar's display data to UnityWeld bindings and turns pointer input into events for
 * its owner. SetData, and the matching constructor, copy the name, the first version's prefab and
 * thumbnail URLs, and compact like and selection counts into bound properties. Each of those
 * properties raises PropertyChanged only when its value changes. Hover and exit swap
 * SpriteSelected between the hover and normal sprites only while the item is unselected. A click
 * marks the item selected before raising OnClickEntered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class AvatarProfileInformationViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with this view model after a click has set IsSelected. OnClickUseItem below
        /// carries no state change.
        /// </summary>
        public event Action<AvatarProfileInformationViewModel> OnClickEntered;
        public event Action<AvatarProfileInformationViewModel> OnClickUseItem;

        /// <summary>
        /// Last response passed to SetData or the constructor; event handlers can reach it through
        /// the sender.
        /// </summary>
        public AvatarVersionsResponse currentAvatarSelection;
        public Sprite spriteSelected;
        public Sprite spriteHover;
        public Sprite spriteNormal;

        private bool _isSelected;
        private bool _isCurrentAvatar;
        private string _likeCount;
        private string _selectedCount;
        private string _prefabUrl;
        private string _name;
        private string _thumbnailUrl;
        private Sprite _spriteSelected;

        /// <summary>
        /// Every bound setter in this class follows the same pattern. An equal value returns early;
        /// otherwise the field is stored and OnPropertyChanged reports the property's own name
        /// through CallerMemberName, so bindings refresh only on real changes.
        /// </summary>
        [Binding]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (Equals(_isSelected, value)) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsCurrentAvatar
        {
            get => _isCurrentAvatar;
            set
            {
                if (Equals(_isCurrentAvatar, value)) return;
                _isCurrentAvatar = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string LikeCount
        {
            get => _likeCount;
            set
            {
                if (Equals(_likeCount, value)) return;
                _likeCount = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string SelectedCount
        {
            get => _selectedCount;
            set
            {
                if (Equals(_selectedCount, value)) return;
                _selectedCount = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string PrefabUrl
        {
            get => _prefabUrl;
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
            get => _name;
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
            get => _thumbnailUrl;
            set
            {
                if (Equals(_thumbnailUrl, value)) return;
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public Sprite SpriteSelected
        {
            get => _spriteSelected;
            set
            {
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Performs the same assignments as SetData.
        /// </summary>
        public AvatarProfileInformationViewModel(AvatarVersionsResponse avatarSelections, bool isCurrentAvatar = false)
        {
            currentAvatarSelection = avatarSelections;
            IsCurrentAvatar = isCurrentAvatar;
            PrefabUrl = avatarSelections.versions[0].prefabUrl;
            Name = avatarSelections.name;
            ThumbnailUrl = avatarSelections.versions[0].thumbnailUrl + "?size=300";
            LikeCount = ConvertNumber(avatarSelections.likedCount);
            SelectedCount = ConvertNumber(avatarSelections.selectedCount);
        }

        /// <summary>
        /// Requires versions to hold at least one entry, since both URLs come from versions[0]; an
        /// empty list throws before the counts are set. The thumbnail gets "?size=300" appended.
        /// Omitting isCurrentAvatar sets IsCurrentAvatar back to false.
        /// </summary>
        public void SetData(AvatarVersionsResponse avatarSelections, bool isCurrentAvatar = false)
        {
            currentAvatarSelection = avatarSelections;
            IsCurrentAvatar = isCurrentAvatar;
            PrefabUrl = avatarSelections.versions[0].prefabUrl;
            Name = avatarSelections.name;
            ThumbnailUrl = avatarSelections.versions[0].thumbnailUrl + "?size=300";
            LikeCount = ConvertNumber(avatarSelections.likedCount);
            SelectedCount = ConvertNumber(avatarSelections.selectedCount);
        }

        /// <summary>
        /// Formats a count with one decimal and a B, M or K suffix, checking the billion, million
        /// and thousand thresholds largest first. For example, 1500 gives "1.5K", 2,345,678 gives
        /// "2.3M", 999 stays "999", and null gives "0". F1 uses the current culture, so the decimal
        /// separator can be a comma.
        /// </summary>
        private string ConvertNumber(double? num = null)
        {
            if (num == null) return "0";
            double number = (double)num;

            if (number >= 1_000_000_000)
                return (number / 1_000_000_000).ToString("F1") + "B";
            if (number >= 1_000_000)
                return (number / 1_000_000).ToString("F1") + "M";
            if (number >= 1_000)
                return (number / 1_000).ToString("F1") + "K";

            return number.ToString();
        }
        
        /// <summary>
        /// Sets IsSelected before invoking, so handlers see the item as selected; from then on,
        /// hover and exit stop changing the sprite.
        /// </summary>
        [Binding]
        public void HandleOnClickEntered()
        {
            IsSelected = true;
            OnClickEntered?.Invoke(this);
        }
        
        [Binding]
        public void HandlerPointerClickUseItem()
        {
            OnClickUseItem?.Invoke(this);
        }
        
        /// <summary>
        /// Skipped while selected, so hovering cannot overwrite the selected look.
        /// </summary>
        [Binding]
        public void HandlerPointerHover()
        {
            if (!IsSelected)
            {
                SpriteSelected = spriteHover;
            }
        }

        [Binding]
        public void HandlerPointerExit()
        {
            if (!IsSelected)
            {
                SpriteSelected = spriteNormal;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setter pattern: returns false and raises nothing when the default
        /// comparer finds the values equal, and returns true after storing and notifying.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
