/*
 * Middle UI level, owned by a Screen and carrying its own panels and sheets. Synchronous Show
 * cascades to the children after the base call and Hide cascades before it, and each touches only
 * children whose state needs to change. The async variants call the base and then invoke the
 * config's OnShow or OnHide callback. ApplyConfig stores the config and sets state, activation, 3D
 * anchored position, size, rotation and scale.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace TORREBEX.UI.Components
{
    public class Window : UIBase
    {
        public Screen ParentScreen { get; private set; }
        public WindowConfig Config { get; private set; }

        public void SetParentScreen(Screen screen, Transform defaultParent = null)
        {
            ParentScreen = screen;
            if (screen != null)
            {
                transform.SetParent(screen.transform, false);
            }
            else
            {
                // With no screen, the window moves under defaultParent or stays under its current
                // parent; ParentScreen becomes null either way.
                transform.SetParent(defaultParent ?? transform.parent, false);
            }
        }

        // Apply configuration to this window
        public virtual void ApplyConfig(WindowConfig config)
        {
            // Throws on null, so this method never resets Config to null.
            Config = config ?? throw new ArgumentNullException(nameof(config));

            CurrentState = config.InitialState;

            // Active + enabled
            gameObject.SetActive(config.IsVisible);
            enabled = config.IsEnabled;

            // Transform
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // anchoredPosition3D also sets the z offset, whereas Panel and Sheet set only the
                // 2D anchored position.
                rectTransform.anchoredPosition3D = config.Position;
                if (config.Size.HasValue)
                    rectTransform.sizeDelta = config.Size.Value;

                transform.localRotation = config.Rotation;
                transform.localScale = config.Scale;
            }

            // Data
            if (config.Data != null)
                OnDataReceived(config.Data);
        }

        private List<Panel> associatedPanels = new();
        private List<Sheet> associatedSheets = new();

        // Show/hide with children
        public override async Task ShowAsync()
        {
            await base.ShowAsync();
            // The null-conditionals skip the callback when no config was applied or it has no
            // events.
            Config?.Events?.OnShow?.Invoke();  // callback
            await Task.Yield();
        }

        public override async Task HideAsync()
        {
            await base.HideAsync();
            Config?.Events?.OnHide?.Invoke();  // callback
            await Task.Yield();
        }


        public override void Show()
        {
            base.Show();
            foreach (var panel in associatedPanels)
                if (panel.CurrentState != UIState.Showing)
                    panel.Show();

            foreach (var sheet in associatedSheets)
                if (sheet.CurrentState != UIState.Showing)
                    sheet.Show();
        }

        public override void Hide()
        {
            // Panels and sheets are hidden before the window itself, the reverse of the order in
            // Show.
            foreach (var panel in associatedPanels)
                if (panel.CurrentState == UIState.Showing)
                    panel.Hide();

            foreach (var sheet in associatedSheets)
                if (sheet.CurrentState == UIState.Showing)
                    sheet.Hide();

            base.Hide();
        }

        public void RegisterPanel(Panel panel)
        {
            // A repeated registration is ignored; a new panel is also reparented under this
            // window's transform.
            if (!associatedPanels.Contains(panel))
            {
                associatedPanels.Add(panel);
                panel.SetParentWindow(this);
            }
        }

        public void RegisterSheet(Sheet sheet)
        {
            // Sheets are only listed here and not reparented; SetParentPanel is what moves a
            // sheet's transform.
            if (!associatedSheets.Contains(sheet))
                associatedSheets.Add(sheet);
        }

        protected virtual void OnDataReceived(object data)
        {
            // Children can override
        }
    }
}
