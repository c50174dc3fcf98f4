/*
 * Holds the bindable state of an avatar detail view and raises PropertyChanged for each property
 * it changes, so UnityWeld bindings can refresh the UI. SetData is the entry point: it first
 * compares the given avatar's id with the current avatar in the injected ClientDataStorage. From
 * that result it derives the label, the use-button sprite and the use-button flag. Like and
 * selection counts are shortened into K, M and B strings before they are bound. Most setters skip
 * unchanged values, but IsLikeStatus and LikeStatusColor raise a change on every assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using Elrenex.Shared.DataStorage;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Avatars
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class AvatarDetailViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies CurrentAvatar for the id comparison in CheckCurrentAvatar; it is filled by
        /// VContainer injection, so SetData depends on injection having run.
        /// </summary>
        [Inject] private ClientDataStorage _clientDataStorage;

        private Color LikeColor = new Color(255f, 0, 0);
        private Color UnLikeColor = new Color(255f, 255f, 255);

        /// <summary>
        /// Assigned in the Inspector; SetData picks spriteButtonUseSelected when the shown avatar
        /// is the current one and spriteButtonUseNormal otherwise.
        /// </summary>
        public Sprite spriteButtonUseNormal;
        public Sprite spriteButtonUseSelected;

        private bool _isLikeStatus;

        private Color32 _likeStatusColor;

        [Binding]
        public bool IsLikeStatus
        {
            get => _isLikeStatus;
            // Has no equality check, so every assignment raises two notifications: first
            // LikeStatusColor from that property's own setter, then IsLikeStatus.
            set
            {
                _isLikeStatus = value;

                if (value)
                    this.LikeStatusColor = LikeColor;
                else
                    this.LikeStatusColor = UnLikeColor;

                OnPropertyChanged();
            }
        }

        [Binding]
        public Color LikeStatusColor
        {
            get => _likeStatusColor;
            set
            {
                this._likeStatusColor = value;
                OnPropertyChanged();
            }
        }

        private string _name;

        [Binding]
        public string Name
        {
            get => _name;
            set
            {
                // Skips the notification when the value is unchanged; object.Equals also treats
                // two nulls as equal, so clearing an already empty name raises nothing.
                if (object.Equals(this._name, value))
                    return;

                this._name = value;
                OnPropertyChanged();
            }
        }

        private string _description;

        [Binding]
        public string Description
        {
            get => _description;
            set
            {
                if (object.Equals(this._description, value))
                    return;

                this._description = value;
                OnPropertyChanged();
            }
        }

        private bool _isCurrentAvatar;

        [Binding]
        public bool IsCurrentAvatar
        {
            get => _isCurrentAvatar;
            set
            {
                if (object.Equals(this._isCurrentAvatar, value))
                    return;

                this._isCurrentAvatar = value;
                OnPropertyChanged();
            }
        }

        private string _label;

        [Binding]
        public string Label
        {
            get => _label;
            set
            {
                if (object.Equals(this._label, value))
                    return;

                this._label = value;
                OnPropertyChanged();
            }
        }

        private string _likeCount;

        [Binding]
        public string LikeCount
        {
            get => _likeCount;
            set
            {
                if (object.Equals(this._likeCount, value))
                    return;

                this._likeCount = value;
                OnPropertyChanged();
            }
        }

        private string _selectedCount;

        [Binding]
        public string SelectedCount
        {
            get => _selectedCount;
            set
            {
                if (object.Equals(this._selectedCount, value))
                    return;

                this._selectedCount = value;
                OnPropertyChanged();
            }
        }

        private Sprite _spriteUseButtonState;

        [Binding]
        public Sprite SpriteUseButtonState
        {
            get => _spriteUseButtonState;
            set
            {
                if (object.Equals(this._spriteUseButtonState, value))
                    return;

                this._spriteUseButtonState = value;
                OnPropertyChanged();
            }
        }

        private bool _isUseButton;

        [Binding]
        public bool IsUseButton
        {
            get => _isUseButton;
            set
            {
                if (object.Equals(this._isUseButton, value))
                    return;

                this._isUseButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CheckCurrentAvatar must run before the other assignments, because Label,
        /// SpriteUseButtonState and IsUseButton all read IsCurrentAvatar. The current avatar gets
        /// the label "Current Avatar", the selected sprite and IsUseButton false. Any other avatar
        /// gets the preview label, the normal sprite and IsUseButton true.
        /// </summary>
        public void SetData(AvatarVersionsResponse avatarData)
        {
            CheckCurrentAvatar(avatarData);

            this.Label = IsCurrentAvatar
                ? "Current Avatar"
                : "Selected Avatar Preview";

            this.Name = avatarData.name;
            this.Description = avatarData.description;
            this.LikeCount = ConvertNumber(avatarData.likedCount);
            this.SelectedCount = ConvertNumber(avatarData.selectedCount);

            this.SpriteUseButtonState = IsCurrentAvatar ? spriteButtonUseSelected : spriteButtonUseNormal;
            this.IsUseButton = !IsCurrentAvatar;
        }

        /// <summary>
        /// Resets IsCurrentAvatar to false first, so a true left from an earlier avatar does not
        /// carry over when the data is null, no current avatar is stored, or the ids differ; only a
        /// matching id sets it back to true.
        /// </summary>
        private void CheckCurrentAvatar(AvatarVersionsResponse avatarData)
        {
            IsCurrentAvatar = false;
            
            if (avatarData == null)
                return;

            if (_clientDataStorage.CurrentAvatar == null)
                return;

            if (avatarData.id.Equals(_clientDataStorage.CurrentAvatar.id))
            {
                IsCurrentAvatar = true;
            }
        }

        /// <summary>
        /// Shortens a count to one decimal with a B, M or K suffix, checking the largest threshold
        /// first. For example 1500 gives "1.5K", 2000000000 gives "2.0B", 999 gives "999" and null
        /// gives "0". Both ToString calls use the current culture, so the decimal separator can
        /// differ by locale.
        /// </summary>
        private string ConvertNumber(double? num = null)
        {
            if (!num.HasValue)
                return "0";

            var n = num.Value;
            if (n >= 1_000_000_000)
                return (n / 1_000_000_000).ToString("F1") + "B";
            if (n >= 1_000_000)
                return (n / 1_000_000).ToString("F1") + "M";
            if (n >= 1_000)
                return (n / 1_000).ToString("F1") + "K";
            return n.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setter pattern: when the value equals the field under
        /// EqualityComparer&lt;T&gt;.Default it returns false and raises nothing; otherwise it
        /// stores the value, raises PropertyChanged and returns true.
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
