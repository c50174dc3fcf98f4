/*
 * View model for one default-avatar list item, bound to the UI through UnityWeld. The constructor
 * fills it from an AvatarData by writing the backing fields directly, so no change notifications
 * fire during construction. Each property setter raises PropertyChanged with its own name only
 * when the new value differs. HandleOnClicked passes this instance to OnClicked subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace RENLELOR.Features.Login.Avatar
{
    [Binding]
    public class SelectAvatarDefaultItemViewModel: INotifyPropertyChanged
    {
        private string _avatarName;
        private string _fileUrl;
        private string _thumbnail;
        public event Action<SelectAvatarDefaultItemViewModel> OnClicked;
        
        [Binding]
        public string AvatarName
        {
            get => _avatarName;
            set
            {
                // object.Equals compares string contents and treats two nulls as equal, so
                // assigning the same text raises no event.
                if (Equals(_avatarName, value)) return;
                _avatarName = value;
                OnPropertyChanged();
            }
        }
        [Binding]
        public string FileURL
        {
            get => _fileUrl;
            set
            {
                if (Equals(_fileUrl, value)) return;
                _fileUrl = value;
                OnPropertyChanged();
            }
        }
        [Binding]
        public string Thumbnail
        {
            get => _thumbnail;
            set
            {
                if (Equals(_thumbnail, value)) return;
                _thumbnail = value;
                OnPropertyChanged();
            }
        }

        public SelectAvatarDefaultItemViewModel(AvatarData avatarData)
        {
            _avatarName = avatarData.avatar_name;
            _fileUrl = avatarData.file_url;
            _thumbnail = avatarData.thumbnail_url;
        }
        [Binding]
        public void HandleOnClicked()
        {
            OnClicked?.Invoke(this);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setter pattern: returns false and raises nothing when the value is
        /// equal under the type's default comparer, otherwise stores it, notifies with the caller's
        /// member name and returns true.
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
