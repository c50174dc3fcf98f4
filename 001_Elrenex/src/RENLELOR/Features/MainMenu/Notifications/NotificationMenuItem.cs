/*
 * A filter tab for the notification menu. It takes its NotificationType from its GameObject's name
 * and passes each change of its Toggle, with that type, to the callbacks registered on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Notifications
{
    public class NotificationMenuItem : MonoBehaviour
    {
        public NotificationType Type;
        public Toggle Toggle;

        /// <summary>
        /// Maps each callback to the wrapper actually added to the Toggle, because RemoveListener
        /// needs that same UnityAction instance.
        /// </summary>
        private readonly Dictionary<Action<bool, NotificationType>, UnityAction<bool>> _listeners =
            new Dictionary<Action<bool, NotificationType>, UnityAction<bool>>();

        public enum NotificationType
        {
            ALL_TYPES,
            WORLD,
            AVATAR,
            SOCIAL,
            EVENT,
            SYSTEM,
            /// <summary>
            /// Fallback for a name that cannot be parsed. GetTypeString maps it to "none".
            /// </summary>
            NONE = 99
        }

        private void Awake()
        {
            string _typeString = gameObject.name;
            // Parsing ignores case, so an object named "world" or "World" gives WORLD.
            // Enum.TryParse also accepts numeric names, so "3" gives SOCIAL.
            if (Enum.TryParse(_typeString, true, out NotificationType _result))
            {
                Type = _result;
            }
            else
            {
                Type = NotificationType.NONE;
                Debug.LogWarning(
                    "can't parse '" + _typeString + "' to NotificationType. set default NotificationType.None");
            }

            // Replaces any serialized Toggle with the component on this object, so
            // RegisterListener must run after Awake.
            Toggle = gameObject.GetComponent<Toggle>();
        }

        public void RegisterListener(Action<bool, NotificationType> cb)
        {
            // The type is read when the toggle fires, not when the callback is registered.
            UnityAction<bool> _listener = (isOn) => { cb?.Invoke(isOn, this.Type); };
            // A null callback still gets a wrapper on the Toggle, but one that does nothing and
            // cannot be removed. Registering the same callback twice keeps both wrappers attached,
            // and only the latest can be removed.
            if (cb != null)
            {
                _listeners[cb] = _listener;
            }

            Toggle.onValueChanged.AddListener(_listener);
        }

        public void UnRegisterListener(Action<bool, NotificationType> cb)
        {
            if (cb == null || !_listeners.TryGetValue(cb, out var _listener))
            {
                return;
            }

            Toggle.onValueChanged.RemoveListener(_listener);
            _listeners.Remove(cb);
        }
    }
}
