/*
 * Lowest UI level, attached beneath a Panel. SetParentPanel reparents the transform and logs the
 * attachment. ApplyConfig sets state, activation, rect and scale from a SheetConfig. ResetSheet
 * returns the sheet to an inactive, disabled, Hiding state. ShowAsync and HideAsync wrap the
 * synchronous Show and Hide and then yield once.
 */
using Elrenex.Core.Log;
using System.Threading.Tasks;

namespace TORREBEX.UI.Components
{
    public abstract class Sheet : UIBase
    {
        public Panel ParentPanel { get; private set; }

        public void SetParentPanel(Panel panel)
        {
            ParentPanel = panel;
            if (panel != null)
            {
                // Passing false keeps the local position and scale rather than the world
                // placement.
                transform.SetParent(panel.transform, false);
                LogHelper.Log($"[Sheet] {GetType().Name} attached to {panel.GetType().Name}");
            }
            else
                transform.SetParent(null, false);
        }

        public override void Initialize()
        {
            base.Initialize();
            LogHelper.Log($"[Sheet] Initialized {GetType().Name}");
        }

        public override void Hide() { base.Hide(); }

        public async Task ShowAsync()
        {
            Show();
            await Task.Yield();
        }

        public async Task HideAsync()
        {
            Hide();
            await Task.Yield();
        }

        public virtual void ApplyConfig(SheetConfig config)
        {
            // A null config throws here, while Popup.ApplyConfig silently ignores one.
            if (config == null) throw new System.ArgumentNullException(nameof(config));

            CurrentState = config.InitialState;

            // Apply activation and enabled state
            gameObject.SetActive(config.IsVisible);
            enabled = config.IsEnabled;

            // Transform
            var rect = GetComponent<UnityEngine.RectTransform>();
            // Without a RectTransform, scale is skipped along with position and size.
            if (rect != null)
            {
                rect.anchoredPosition = config.Position;
                // A null Size keeps the current sizeDelta.
                if (config.Size.HasValue)
                    rect.sizeDelta = config.Size.Value;

                transform.localScale = config.Scale;
            }

            // Data injection
            if (config.Data != null)
                OnDataReceived(config.Data);
        }

        protected virtual void OnDataReceived(object data)
        {
            // Children can override
        }

        public virtual void ResetSheet()
        {
            // Deactivating, disabling and marking the sheet Hiding together make a later
            // Window.Show treat it as needing to be shown again.
            gameObject.SetActive(false);
            enabled = false;
            CurrentState = UIState.Hiding;
        }
    }
}
