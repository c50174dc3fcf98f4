/*
 * View model for one row of an online-friends list, bound to views through UnityWeld. The
 * constructor copies the name and thumbnail URL out of an Avatar. The property setters raise
 * PropertyChanged only when a value actually changes, so bound views refresh. A bound click is
 * forwarded to OnClickEntered with the row itself as the argument, so a list owner can tell which
 * friend was chosen.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Api.User.Types;
using UnityWeld.Binding;

namespace CLIENT.RENLELOR_Navigation.MainMenu {
    [Binding]
    public class OnlineFriendItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Carries this instance, so one handler shared by many rows can identify the clicked
        /// friend.
        /// </summary>
        public event Action<OnlineFriendItemViewModel> OnClickEntered;
        
        private string _friendName;
        private string _friendThumbnailUrl;
        
        [Binding]
        public string FriendName
        {
            get => _friendName;
            set
            {
                // String equality compares content, and null to null also returns early, so
                // assigning the same name twice sends no notification.
                if (Equals(_friendName, value)) return;
                _friendName = value;
                OnPropertyChanged(nameof(FriendName));
            }
        }
        
        [Binding]
        public string FriendThumbnailUrl {
            get => _friendThumbnailUrl;
            set
            {
                if (Equals(_friendThumbnailUrl, value)) return;
                _friendThumbnailUrl = value;
                OnPropertyChanged(nameof(FriendThumbnailUrl));
            }
        }

        /// <summary>
        /// Setting through the properties raises PropertyChanged, but nothing can have subscribed
        /// yet inside the constructor, so no listener runs here.
        /// </summary>
        public OnlineFriendItemViewModel(Avatar friend) {
            this.FriendName = friend.name;
            this.FriendThumbnailUrl = friend.thumbnailUrl;
        }

        [Binding]
        public void HandleOnClickEntered()
        {
            OnClickEntered?.Invoke(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value differed under the default comparer and the
        /// notification was sent.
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
