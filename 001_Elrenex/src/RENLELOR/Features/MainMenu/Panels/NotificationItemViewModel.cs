/*
 * Bindable view model behind a single notification row. Each SetData overload copies one
 * notification payload into string and bool properties that raise PropertyChanged for the binding
 * layer. Clicks arrive through the [Binding] handler methods, which re-raise them as C# events;
 * where needed, the event carries the Button that should be disabled while work runs. The row's
 * Toggle shares a ToggleGroup on the parent, so turning it on raises Selected and, for friend
 * invites, opens the sender's profile in the social panel. The button-carrying events are cleared
 * on disable, so they must be attached again after the row is re-enabled.
 */
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Notifications;
using Elrenex._App.Shared.Datas.Notification;
using System;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public sealed class NotificationItemViewModel : MonoBehaviour, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Values are used by name: NotifyType stores member names as strings. For example,
        /// InviteUseAvatar.ToString() yields "InviteUseAvatar".
        /// </summary>
        public enum NotificationType
        {
            FriendRequest = 0,
            InviteGroup = 1,
            InviteJointWorld = 2,
            InviteUseAvatar = 3,
            EventCreatedWorld = 4,
            EventJointWorld = 5,
            Other = 6,
        }
        /// <summary>
        /// NotificationCellView subscribes to MarkedAsRead, DeleteNotification and Selected when it
        /// is enabled. The Button-typed events hand the clicked button to the subscriber, so it can
        /// switch interactable around an async call.
        /// </summary>
        public event Action MarkedAsRead;
        public event Action DeleteNotification;
        public event Action Selected;
        public event Action<Button> DeleteEvent;
        public event Action<Button> Rejected;
        public event Action<Button> Accepted;
        public event Action Used;
        public event Action Reminded;
        public event Action<Button> Joined;
    
        /// <summary>
        /// Holds the last non-null payload passed to SetData, whether friend, world or avatar. The
        /// selection handler tests its runtime type.
        /// </summary>
        public NotificationData NotificationData { get; private set; }
    
        private ToggleGroup _toggleGroup;
        [SerializeField] private Button _buttonAccept;
        [SerializeField] private Button _buttonReject;
        [SerializeField] private Button _buttonJoined;
        [SerializeField] private Button _buttonDeleteNotification;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private GameObject btnMaskGameObject;


        /// <summary>
        /// Stays "Other" until a SetData call supplies a type.
        /// </summary>
        private string _notifyType = NotificationType.Other.ToString();
        [Binding]
        public string NotifyType
        {
            get => _notifyType;
            set
            {
                // Equal strings skip the notification, so rebinding the same type causes no UI
                // refresh.
                if (object.Equals(_notifyType, value)) return;
               
                _notifyType = value;
                OnPropertyChanged();
            }
        }
    
        private string _message;
        [Binding]
        public string Message
        {
            get => _message;
            set
            {
                // Unlike NotifyType and IsRead, this setter and the ones for ThumbnailUrl,
                // IsDeleted and TimeActivity raise PropertyChanged even when the value is
                // unchanged.
                _message = value;
                OnPropertyChanged();
            }
        }
        
        private string _thumbnailUrl;
        [Binding]
        public string ThumbnailUrl
        {
            get => _thumbnailUrl;
            set
            {
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }
        
        private bool _isRead;
        [Binding]
        public bool IsRead
        {
            get => _isRead;
            set
            {
                // The mask is updated before the equality check, so it follows every assignment
                // even when IsRead itself does not change. An unread item shows the mask.
                btnMaskGameObject.SetActive(!value);
                if (_isRead == value) return;
                _isRead = value;
                OnPropertyChanged();
            }
        }
        private bool _isDeleted;
        [Binding]
        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                _isDeleted = value;
                OnPropertyChanged();
            }
        }
        private string _timeActivity;
        [Binding]
        public string TimeActivity
        {
            get => _timeActivity;
            set
            {
                _timeActivity = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Rows share the parent's ToggleGroup. The first row to start creates it with
        /// allowSwitchOff, so all toggles may be off. The toggle is reset without notification, so
        /// no Selected event fires during setup, and the listener is added only afterwards.
        /// </summary>
        private void Start()
        {
            if (!transform.parent!.gameObject.TryGetComponent(out _toggleGroup))
            {
                _toggleGroup = transform.parent!.gameObject.AddComponent<ToggleGroup>();
                _toggleGroup.allowSwitchOff = true;
            }

            _toggle.group = _toggleGroup;
            _toggle.SetIsOnWithoutNotify(false);
            _toggle.onValueChanged.AddListener(OnValueChanged);
        }

        /// <summary>
        /// Clears the events that NotificationCellView.SetData attaches, plus Used and Reminded, so
        /// a recycled row keeps no handlers bound to an earlier notification. MarkedAsRead,
        /// DeleteNotification and Selected are left to their subscriber's own OnDisable.
        /// </summary>
        private void OnDisable()
        {
            Accepted = null;
            Rejected = null;
            Joined = null;
            DeleteEvent = null;
            Used = null;
            Reminded = null;
        }

        /// <summary>
        /// Only switching the toggle on counts as a selection. Switching it off is ignored.
        /// </summary>
        private void OnValueChanged(bool arg0)
        {
            if (arg0)
            {
                HandlerPointerClickSelected();
            }
        }
        
        /// <summary>
        /// Disabling allowSwitchOff before turning the toggle on stops the group from letting the
        /// user click it back off.
        /// </summary>
        private void ForceToggleOn()
        {
            if (_toggle != null && !_toggle.isOn)
            {
                _toggleGroup.allowSwitchOff = false;
                _toggle.isOn = true;
                _toggleGroup?.NotifyToggleOn(_toggle);
            }
        }

        /// <summary>
        /// A null payload leaves every property as it was. The action status is lower-cased before
        /// EventInfo maps it, together with isActionable, to the NotifyType string.
        /// </summary>
        public void SetData(FriendInviteInfo friendData)
        {
            if (friendData != null)
            {
                NotificationData = friendData;
                Message = friendData.message;
                ThumbnailUrl = friendData.thumbnailURL;
                TimeActivity = Elrenex._App.Features.CLIENT.TimeFormatter.FormatTimeSince(friendData.createdAt);
                IsRead = friendData.isRead;
                NotifyType = EventInfo.GetFriendNotificationActionStatus(friendData.isActionable, friendData.actionStatus.ToLower());
            }
        }

        public void SetData(Elrenex.Shared.WebSocket.Notifications.WorldInviteData worldData)
        {
            if (worldData != null)
            {
                NotificationData = worldData;
                Message = worldData.message;
                ThumbnailUrl = worldData.thumbnailURL;
                TimeActivity = Elrenex._App.Features.CLIENT.TimeFormatter.FormatTimeSince(worldData.createdAt);
                IsRead = worldData.isRead;
                NotifyType = EventInfo.GetWorldNotificationActionStatus(worldData.isActionable, worldData.actionStatus.ToLower());
            }
        }

        /// <summary>
        /// Avatar invites set no IsRead value, and the thumbnail comes from the sender. Only a
        /// Liked status gives the InviteUseAvatar type; any other status gives Other.
        /// </summary>
        public void SetData(Elrenex.Shared.WebSocket.Notifications.AvatarInviteData avatarData)
        {
            if (avatarData != null)
            {
                NotificationData = avatarData;
                Message = avatarData.message;
                ThumbnailUrl = avatarData.SenderThumbnail;
                TimeActivity = Elrenex._App.Features.CLIENT.TimeFormatter.FormatTimeSince(avatarData.createdAt);
                NotifyType = avatarData.Status == AvatarInviteStatus.Liked
                    ? NotificationType.InviteUseAvatar.ToString()
                    : NotificationType.Other.ToString();
            }
        }

        /// <summary>
        /// Marks the row read locally, which hides the mask, before raising MarkedAsRead. The UI
        /// therefore changes without waiting for the subscriber.
        /// </summary>
        [Binding]
        public void HandlerPointerClickMarkedAsRead()
        {
            IsRead = true;
            MarkedAsRead?.Invoke();
        }
        
        /// <summary>
        /// Reached from the toggle listener. Selected is raised for every type, and only friend
        /// invites also open the sender's profile.
        /// </summary>
        [Binding]
        private void HandlerPointerClickSelected()
        {
            Selected?.Invoke();
            if (NotificationData is FriendInviteInfo data)
            {
                ShowMainMenuScreen(data.senderId);
            }
        }

        [Binding]
        public void HandlerPointerClickDeleteNotification()
        {
            DeleteNotification?.Invoke();
        }

        /// <summary>
        /// The subscriber receives the delete-notification button, which is the one it disables
        /// while the decline runs.
        /// </summary>
        [Binding]
        public void HandlerPointerClickDeleteEvent()
        {
            DeleteEvent?.Invoke(_buttonDeleteNotification);
        }
        
        [Binding]
        public void HandlerPointerClickRejected()
        {
            Rejected?.Invoke(_buttonReject);
        }

        /// <summary>
        /// This assignment runs after the subscriber's async handler yields at its await. The
        /// button therefore stays disabled until that handler sets it back.
        /// </summary>
        [Binding]
        public void HandlerPointerClickAccepted()
        {
            Accepted?.Invoke(_buttonAccept);
            _buttonAccept.interactable = false;
        }
        
        [Binding]
        public void HandlerPointerClickUsed()
        {
            Used?.Invoke();
        }
        
        [Binding]
        public void HandlerPointerClickReminded()
        {
            Reminded?.Invoke();
        }

        [Binding]
        public void HandlerPointerClickJoined()
        {
            Joined?.Invoke(_buttonJoined);
        }

        [Inject] private ScreenManager _screenManager;
        
        /// <summary>
        /// Fire-and-forget. It returns quietly when the main menu screen or its left window is
        /// missing. Otherwise it opens the social panel, passes the user id to the profile
        /// controller if a panel came back, and then shows the main menu facing the camera.
        /// Exceptions are caught and discarded, so a click never throws out of the UI.
        /// </summary>
        private async void ShowMainMenuScreen(string id)
        {
            try
            {
                MainMenuScreen mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen == null) return;
                if (mainMenuScreen.LeftWindow == null) return;

                SocialPanel leftSocialPanel = await mainMenuScreen.LeftWindow.OnShowSocialPanel();
                if (leftSocialPanel != null)
                {
                    ProfilePanelController profilePanelController = leftSocialPanel.GetComponent<ProfilePanelController>();
                    profilePanelController.SetInitialProfileUserId(id);
                }

                _screenManager.DisplayUIFacingCamera(mainMenuScreen.gameObject);
            }
            catch (Exception e)
            {
                
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call
        /// OnPropertyChanged() with no argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns false without notifying when the new value equals the current one under the
        /// type's default equality comparer.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
    
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
