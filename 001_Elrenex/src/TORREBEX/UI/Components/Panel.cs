using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace TORREBEX.UI.Components
{
    /// <summary>
    /// Panel that lives inside a Window, takes optional config data and raises PropertyChanged for
    /// bindings.
    /// </summary>
    public abstract class Panel : UIBase, INotifyPropertyChanged
    {
        /// <summary>
        /// The parent window this panel belongs to
        /// </summary>
        public Window ParentWindow { get; private set; }


        /// <summary>
        /// Sets the parent window for this panel
        /// </summary>
        public void SetParentWindow(Window window)
        {
            // Passing false keeps local position and scale, so ApplyConfig values stay relative to
            // the new parent.
            ParentWindow = window;
            if (window != null)
                transform.SetParent(window.transform, false);
            else
                transform.SetParent(null, false);
        }

        public override void Initialize() { base.Initialize(); }
        public override void Hide() { base.Hide(); }

        /// <summary>
        /// Asynchronously hides the panel and then yields.
        /// </summary>
        /// <returns>A task that completes after the panel has been hidden.</returns>
        public virtual async Task HideAsync()
        {
            await base.HideAsync();
            // Yields one extra frame so callers resume after the base show or hide has finished.
            await Task.Yield();
        }

        /// <summary>
        /// Asynchronously shows the panel and yields execution to allow other tasks to run.
        /// </summary>
        /// <returns>A task that completes after the panel has been shown and control has been yielded.</returns>
        public virtual async Task ShowAsync()
        {
            await base.ShowAsync();
            await Task.Yield();
        }

        public virtual void ApplyConfig(PanelConfig config)
        {
            // The state is set from config without running show or hide logic, so it can disagree
            // with the active flag set next.
            CurrentState = config.InitialState;

            // Activate/deactivate object
            gameObject.SetActive(config.IsVisible);
            // Disabling the component stops Update callbacks but leaves the object visible.
            enabled = config.IsEnabled;

            // Transform
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = config.Position;
                if (config.Dimensions.HasValue)
                    rectTransform.sizeDelta = config.Dimensions.Value;

                // Scale is only applied when a RectTransform exists, together with the position.
                transform.localScale = config.Scale;
            }

            // Text
            if (!string.IsNullOrEmpty(config.HeaderText))
            {
                // Takes the first TextMeshProUGUI found in the hierarchy, which may not be the
                // header if another text comes first.
                var header = GetComponentInChildren<TMPro.TextMeshProUGUI>();
                if (header != null)
                    header.text = config.HeaderText;
            }

            // Background Color
            var image = GetComponent<Image>();
            // Always overwritten when an Image is present, so an unset config colour makes the
            // background transparent black.
            if (image != null)
                image.color = config.BackgroundColor;

            // Incoming data
            if (config.Data != null)
                OnDataReceived(config.Data);
        }


        protected virtual void OnDataReceived(object data)
        {
            // Panels can override to handle data injection
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises no event when the value is unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
