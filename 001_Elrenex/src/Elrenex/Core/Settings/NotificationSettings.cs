/*
 * Stores the user's notification preferences: how notifications are shown and, for all of them and
 * for each of five kinds, an on/off flag, a countdown choice and an end time kept as a string.
 * Every value sits in a private field that Unity and Json.NET both serialize, behind a property
 * whose setter calls Set. GlobalSettingsManager saves, loads and resets the asset per user, and
 * the class itself holds no logic that relates the master flag to the per-kind flags.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's notification display (icon time in seconds, opacity, dropdown mode) and, for all
    /// notifications and per kind, on/off with a snooze: the countdown choice and its UTC end ticks.
    /// </summary>
    public class NotificationSettings : SettingsBase<NotificationSettings>
    {
        /// <summary>
        /// JsonProperty without a name uses the field name as the JSON key, so renaming any field
        /// here makes earlier saves stop filling it; LoadSettings then leaves that field at its
        /// current value.
        /// </summary>
        [SerializeField, JsonProperty] private bool _displayNotifications = true;
        /// <summary>
        /// The countdown is a plain int choice; 0 is the starting value, and this class does not
        /// check its range.
        /// </summary>
        [SerializeField, JsonProperty] private int _displayNotificationCountDown = 0;
        /// <summary>
        /// Kept as a string, so a reader must parse the ticks itself (for example with
        /// long.TryParse) and handle the empty starting value.
        /// </summary>
        [SerializeField, JsonProperty] private string _allNotificationEndTime = "";
        /// <summary>
        /// Starts at 5 seconds, with no range check in this class.
        /// </summary>
        [SerializeField, JsonProperty] private int _timeDisplayNotification = 5;
        /// <summary>
        /// Starts at 1; the setter does not clamp it.
        /// </summary>
        [SerializeField, JsonProperty] private float _iconOpacityNotification = 1f;
        /// <summary>
        /// A plain int that starts at 0; no enum limits its values here.
        /// </summary>
        [SerializeField, JsonProperty] private int _notificationDropdownType = 0;
        /// <summary>
        /// World, avatar, social, event and system each repeat the same trio of enable flag,
        /// countdown and end-time string, so adding a kind takes three fields and three properties.
        /// </summary>
        [SerializeField, JsonProperty] private bool _worldNotificationEnable = true;
        [SerializeField, JsonProperty] private int _worldNotificationCountDown = 0;
        [SerializeField, JsonProperty] private string _worldNotificationEndTime = "";
        [SerializeField, JsonProperty] private bool _avatarNotificationEnable = true;
        [SerializeField, JsonProperty] private int _avatarNotificationCountDown = 0;
        [SerializeField, JsonProperty] private string _avatarNotificationEndTime = "";
        [SerializeField, JsonProperty] private bool _socialNotificationEnable = true;
        [SerializeField, JsonProperty] private int _socialNotificationCountDown = 0;
        [SerializeField, JsonProperty] private string _socialNotificationEndTime = "";
        [SerializeField, JsonProperty] private bool _eventNotificationEnable = true;
        [SerializeField, JsonProperty] private int _eventNotificationCountDown = 0;
        [SerializeField, JsonProperty] private string _eventNotificationEndTime = "";
        [SerializeField, JsonProperty] private bool _systemNotificationEnable = true;
        [SerializeField, JsonProperty] private int _systemNotificationCountDown = 0;
        [SerializeField, JsonProperty] private string _systemNotificationEndTime = "";

        /// <summary>
        /// Properties map one to one onto the fields above, and every setter routes through Set so
        /// that all changes take the same path.
        /// </summary>
        public bool DisplayNotifications { get => _displayNotifications; set => Set(ref _displayNotifications, value); }
        public int DisplayNotificationCountDown { get => _displayNotificationCountDown; set => Set(ref _displayNotificationCountDown, value); }
        public string AllNotificationEndTime { get => _allNotificationEndTime; set => Set(ref _allNotificationEndTime, value); }
        public int TimeDisplayNotification { get => _timeDisplayNotification; set => Set(ref _timeDisplayNotification, value); }
        public float IconOpacityNotification { get => _iconOpacityNotification; set => Set(ref _iconOpacityNotification, value); }
        public int NotificationDropdownType { get => _notificationDropdownType; set => Set(ref _notificationDropdownType, value); }
        public bool WorldNotificationEnable { get => _worldNotificationEnable; set => Set(ref _worldNotificationEnable, value); }
        public int WorldNotificationCountDown { get => _worldNotificationCountDown; set => Set(ref _worldNotificationCountDown, value); }
        public string WorldNotificationEndTime { get => _worldNotificationEndTime; set => Set(ref _worldNotificationEndTime, value); }
        public bool AvatarNotificationEnable { get => _avatarNotificationEnable; set => Set(ref _avatarNotificationEnable, value); }
        public int AvatarNotificationCountDown { get => _avatarNotificationCountDown; set => Set(ref _avatarNotificationCountDown, value); }
        public string AvatarNotificationEndTime { get => _avatarNotificationEndTime; set => Set(ref _avatarNotificationEndTime, value); }
        public bool SocialNotificationEnable { get => _socialNotificationEnable; set => Set(ref _socialNotificationEnable, value); }
        public int SocialNotificationCountDown { get => _socialNotificationCountDown; set => Set(ref _socialNotificationCountDown, value); }
        public string SocialNotificationEndTime { get => _socialNotificationEndTime; set => Set(ref _socialNotificationEndTime, value); }
        public bool EventNotificationEnable { get => _eventNotificationEnable; set => Set(ref _eventNotificationEnable, value); }
        public int EventNotificationCountDown { get => _eventNotificationCountDown; set => Set(ref _eventNotificationCountDown, value); }
        public string EventNotificationEndTime { get => _eventNotificationEndTime; set => Set(ref _eventNotificationEndTime, value); }
        public bool SystemNotificationEnable { get => _systemNotificationEnable; set => Set(ref _systemNotificationEnable, value); }
        public int SystemNotificationCountDown { get => _systemNotificationCountDown; set => Set(ref _systemNotificationCountDown, value); }
        public string SystemNotificationEndTime { get => _systemNotificationEndTime; set => Set(ref _systemNotificationEndTime, value); }
    }
}
