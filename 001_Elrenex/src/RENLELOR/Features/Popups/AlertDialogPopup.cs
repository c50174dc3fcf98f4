/*
 * Data-bound alert popup whose icon and default title follow an AlertType. ApplyConfig copies
 * title, type and message from an AlertDialogConfig. Setting Type picks the matching sprite and
 * fills in "Success", "Warning" or "Error" only while the title is null or empty. Setters raise
 * PropertyChanged for UnityWeld views, and the OK button, wired in Awake, awaits the popup
 * manager's Destroy for this popup.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DG.Tweening;
using Elrenex.Core.Ioc;
using TORREBEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace RENLELOR.Features.Popups
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class AlertDialogPopup : Popup, INotifyPropertyChanged
    {
        [SerializeField] private Sprite _iconSuccess;
        [SerializeField] private Sprite _iconWarning;
        [SerializeField] private Sprite _iconError;
        [SerializeField] private Button _btnOk;
        
        private AlertType _alertType;
        private Sprite _icon;
        private string _title = "";
        private string _message = "";
        
        private void Awake()
        {
            _btnOk.onClick.AddListener(OnClickOkButton);
        }

        [Binding]
        public AlertType Type
        {
            get => _alertType;
            set
            {
                // No equality check here, so assigning the same type again still re-runs
                // UpdateIconAndTitle and notifies.
                _alertType = value;
                UpdateIconAndTitle();
                OnPropertyChanged(nameof(Type));
            }
        }

        [Binding]
        public Sprite Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        [Binding]
        public string Title
        {
            get => _title;
            // Private setter: other code changes the title through SetCustomTitle or the config.
            private set => SetField(ref _title, value, nameof(Title));
        }
        
        [Binding]
        public string Message
        {
            get => _message;
            set => SetField(ref _message, value, nameof(Message));
        }
        
        public override void ApplyConfig(PopupConfig config)
        {
            base.ApplyConfig(config);
            
            // A config of any other type leaves title, type and message at their current values.
            if (config is AlertDialogConfig alertConfig)
            {
                // Title is set before Type, so a config without a title gets the type's default.
                Title = alertConfig.Title;
                Type = alertConfig.Type;
                Message = alertConfig.Message;
            }
        }

        /// <summary>
        /// The current Title is read before it is reassigned, so a non-empty title is kept. For
        /// example, Warning with "Low funds" keeps that text, while Warning with "" becomes
        /// "Warning". A value outside the three cases changes neither icon nor title.
        /// </summary>
        private void UpdateIconAndTitle()
        {
            switch (_alertType)
            {
                case AlertType.Success:
                    Icon = _iconSuccess;
                    Title = string.IsNullOrEmpty(Title) ? "Success" : Title;
                    break;
                case AlertType.Warning:
                    Icon = _iconWarning;
                    Title = string.IsNullOrEmpty(Title) ? "Warning" : Title;
                    break;
                case AlertType.Error:
                    Icon = _iconError;
                    Title = string.IsNullOrEmpty(Title) ? "Error" : Title;
                    break;
            }
        }
        
        /// <summary>
        /// A later Type change keeps this title unless it is empty.
        /// </summary>
        public void SetCustomTitle(string customTitle)
        {
            Title = customTitle;
        }

        public async void OnClickOkButton()
        {
            await _popupManager.Destroy<AlertDialogPopup>();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and sends nothing when the value is equal under the default comparer, e.g.
        /// assigning the same message twice.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Type selects the icon and default title, and Message becomes the bound body text; the title
    /// comes from the inherited Title.
    /// </summary>
    public class AlertDialogConfig : PopupConfig
    {
        public AlertType Type { get; set; }
        public string Message { get; set; }
        public string CustomTitle { get; set; }
    }
}
