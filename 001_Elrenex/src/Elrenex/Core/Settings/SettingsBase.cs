using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// Base of every settings asset: holds the change subscribers and raises them when a property
    /// takes a new value. Only the [JsonProperty] fields are stored per user.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SettingsBase<T> : ScriptableObject where T : SettingsBase<T>
    {
        public event Action<T> OnSettingsChanged;

        public void Subscribe(Action<T> callback) => OnSettingsChanged += callback;

        public void Unsubscribe(Action<T> callback) => OnSettingsChanged -= callback;

        public void NotifyChanged() => OnSettingsChanged?.Invoke((T)this);

        /// <summary>
        /// Stores the value and tells the subscribers; an equal value tells no one.
        /// </summary>
        protected void Set<TValue>(ref TValue field, TValue value)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return;
            field = value;
            NotifyChanged();
        }
    }
}
