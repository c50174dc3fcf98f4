/*
 * Ties a Toggle on this GameObject to a SectionType read from the GameObject's name. Callers can
 * subscribe callbacks that receive the toggle's new on/off state together with that section type,
 * and the wrapper made for each callback is kept so it can later be removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Settings
{
    public class SectionMenu : MonoBehaviour
    {
        public SectionType SectionType;
        public UnityEngine.UI.Toggle Toggle;

        /// <summary>
        /// Keyed by the caller's callback, this holds the wrapper lambda actually added to the
        /// toggle, because RemoveListener needs that same instance. Registering one callback twice
        /// remembers only the newer wrapper.
        /// </summary>
        private readonly Dictionary<Action<bool, SectionType>, UnityAction<bool>> _listeners =
            new Dictionary<Action<bool, SectionType>, UnityAction<bool>>();

        private void Awake()
        {
            var name = gameObject.name;
            // The parse ignores case, so the GameObject name's casing need not match the enum
            // member.
            if (Enum.TryParse<SectionType>(name, true, out var sectionType))
            {
                this.SectionType = sectionType;
            }
            else
            {
                this.SectionType = SectionType.None;
                Debug.LogWarning($"can't parse '{name}' to SectionType. set default SectionType.None");
            }

            Toggle = gameObject.GetComponent<UnityEngine.UI.Toggle>();
        }

        public void RegisterListener(Action<bool, SectionType> cb)
        {
            UnityAction<bool> listener = (isOn) => { cb?.Invoke(isOn, this.SectionType); };
            // A null callback still gets a wrapper added to the toggle, which does nothing when
            // invoked, but it is not recorded, so it can never be unregistered.
            if (cb != null) _listeners[cb] = listener;
            Toggle.onValueChanged.AddListener(listener);
        }

        public void UnRegisterListener(Action<bool, SectionType> cb)
        {
            if (cb != null && _listeners.TryGetValue(cb, out var listener))
            {
                Toggle.onValueChanged.RemoveListener(listener);
                _listeners.Remove(cb);
            }
        }
    }
}
