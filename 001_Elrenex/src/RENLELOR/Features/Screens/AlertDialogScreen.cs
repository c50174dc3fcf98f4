/*
 * Modal alert dialog whose icon, title and message are bindable properties that raise
 * PropertyChanged for UnityWeld bindings. An AlertDialogScreenConfig passed as screen data sets
 * the message, button label, alert type and optional title. The type picks the icon and fills in a
 * default title when none is set. The OK button runs the config's callback, then asks the screen
 * manager to destroy the dialog.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using System.Collections.Generic;
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using UnityWeld.Binding;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Features.Screens
{
    [Binding]
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class AlertDialogScreen : Screen, INotifyPropertyChanged
    {
        [SerializeField] private Sprite _iconSuccess;
        [SerializeField] private Sprite _iconWarning;
        [SerializeField] private Sprite _iconError;
        [SerializeField] private Button _btnOk;

        AlertType _alertType;
        Sprite _icon;
        string _title = "";
        string _message = "";

        /// <summary>
        /// Callback from the latest config; when it is null, OK only closes the dialog.
        /// </summary>
        System.Action OnClickOk;

        private void Awake()
        {
            _btnOk.onClick.AddListener(OnClickOkButton);
        }

        [Binding]
        public AlertType Type
        {
            get => _alertType;
            // Unlike the other properties, this setter always recomputes the icon and title and
            // raises PropertyChanged, even when the value is unchanged.
            set
            {
                _alertType = value;
                UpdateIconAndTitle();
                OnPropertyChanged();
            }
        }

        [Binding]
        public Sprite Icon
        {
            get => _icon;
            // Icon and Title have private setters, so outside code changes them only through Type,
            // SetCustomTitle or the config.
            private set => SetField(ref	_icon, value);
        }

        [Binding]
        public string Title
        {
            get => _title;
            private set => SetField(ref	_title, value);
        }

        [Binding]
        public string Message
        {
            get => _message;
            set => SetField(ref	_message, value);
        }

        /// <summary>
        /// Type is set before CustomTitle, so a given custom title replaces the default chosen by
        /// UpdateIconAndTitle. Empty or null config strings leave the current text as it is.
        /// </summary>
        protected override void OnDataReceived(object data)
        {
            base.OnDataReceived(data);
            if (data is AlertDialogScreenConfig config)
            {
                OnClickOk = config.OnClickOkButton;
                if (!string.IsNullOrEmpty(config.Message)) Message = config.Message;

                if (!string.IsNullOrEmpty(config.CustomButtonText))
                {
                    _btnOk.GetComponentInChildren<TextMeshProUGUI>().SetText(config.CustomButtonText);
                }

                Type = config.Type;
                if (!string.IsNullOrEmpty(config.CustomTitle)) Title = config.CustomTitle;
            }
        }

        /// <summary>
        /// Defaults are applied only when Title is empty; an AlertType other than these three
        /// changes neither icon nor title.
        /// </summary>
        private void UpdateIconAndTitle()
        {
            switch (_alertType)
            {
                case AlertType.Success:
                    Icon = _iconSuccess;
                    Title = string.IsNullOrEmpty(Title) ? "Thành công" : Title;
                    break;
                case AlertType.Warning:
                    Icon = _iconWarning;
                    Title = string.IsNullOrEmpty(Title) ? "Cảnh báo" : Title;
                    break;
                case AlertType.Error:
                    Icon = _iconError;
                    Title = string.IsNullOrEmpty(Title) ? "Lỗi" : Title;
                    break;
            }
        }

        public void SetCustomTitle(string customTitle)
        {
            Title = customTitle;
        }

        /// <summary>
        /// The callback runs before the destroy is awaited, so it runs while the dialog still
        /// exists.
        /// </summary>
        public async void OnClickOkButton()
        {
            OnClickOk?.Invoke();
            await _screenManager.Destroy<AlertDialogScreen>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the field under the default
        /// comparer; the property name is taken from the caller.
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
