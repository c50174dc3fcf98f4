/*
 * Top-level container that keeps a list of child windows and passes visibility on to them. Showing
 * runs the base show and then shows each child that is not already showing. Hiding first hides
 * each showing child and then runs the base hide. Both paths raise OnStateChanged when they
 * finish. ApplyConfig stores the config and sets transform and activation, and CompleteWithResult
 * resolves the protected tcs for whoever awaits it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TORREBEX.UI.Management;

namespace TORREBEX.UI.Components
{
    public abstract class Screen : UIBase, INotifyPropertyChanged
    {
        public event Action<Screen> OnStateChanged;
        public ScreenConfig Config { get; private set; }
        /// <summary>
        /// Stays null unless a subclass creates it; until then CompleteWithResult does nothing.
        /// </summary>
        protected TaskCompletionSource<object> tcs;

        private List<Window> childWindows = new();

        public void ApplyConfig(ScreenConfig config)
        {
            Config = config;
            transform.localPosition = config.Position;
            transform.localScale = config.Scale;
            gameObject.SetActive(config.IsVisible);

            // Optional: apply data
            if (config.Data != null)
                OnDataReceived(config.Data);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            // Show child windows on Screen show
            foreach (var child in childWindows)
            {
                // Children are awaited one after another, so they appear in registration order.
                if (child.CurrentState != UIState.Showing)
                    await child.ShowAsync();
            }

            OnStateChanged?.Invoke(this);
            await Task.Yield();
        }

        public override async Task HideAsync()
        {
            // Hide child windows first
            foreach (var child in childWindows)
            {
                // Only windows in the Showing state are hidden; windows in any other state are
                // left alone.
                if (child.CurrentState == UIState.Showing)
                    await child.HideAsync();
            }

            await base.HideAsync();

            OnStateChanged?.Invoke(this);
            await Task.Yield();
        }

        /// <summary>
        /// Called by subclasses (or externally) to finish the Screen’s operation and pass data back.
        /// </summary>
        protected void CompleteWithResult(object result)
        {
            // TrySetResult returns false instead of throwing once the task has completed, so the
            // first result wins over later calls.
            tcs?.TrySetResult(result);
        }

        public void RegisterWindow(Window window)
        {
            // Duplicate registrations are ignored, so a window is shown or hidden at most once per
            // cascade.
            if (!childWindows.Contains(window))
                childWindows.Add(window);
        }

        public void UnregisterWindow(Window window)
        {
            childWindows.Remove(window);
        }

        /// <summary>
        /// The read-only wrapper reads the live list, so later registrations show through it.
        /// </summary>
        public IReadOnlyList<Window> ChildWindows => childWindows.AsReadOnly();

        protected virtual void OnDataReceived(object data)
        {
            // Screens can override to handle data injection
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values under the default comparer return false and raise nothing; otherwise
            // the field is assigned and the caller's property name is sent with the event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
