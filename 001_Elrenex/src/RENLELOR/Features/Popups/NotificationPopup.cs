/*
 * Data-bound popup that shows the config's message through a bindable Message property. A bound
 * ClosePopup asks the popup manager to destroy the NotificationPopup. PropertyChanged is raised
 * only when the message text actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;
using UnityWeld.Binding;

namespace RENLELOR.Features.Popups
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationPopup : Popup, INotifyPropertyChanged
    {
        private string _message;

        [Binding]
        public string Message
        {
            get => _message;
            set
            {
                // Equal text, including null to null, skips the notification, so reapplying the
                // same config does not refresh bindings.
                if (Equals(_message, value)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        
        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);

            Message = config.Message;
        }
        
        /// <summary>
        /// Exposed to UnityWeld so a view button can call it; as async void, it gives the caller
        /// nothing to await.
        /// </summary>
        [Binding]
        public async void ClosePopup()
        {
            await _popupManager.Destroy<NotificationPopup>();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
