/*
 * Base for timed popups. ApplyConfig copies a PopupConfig over the current values. ShowAsync and
 * HideAsync set the state, toggle the GameObject and yield once. ShowWithDuration shows the popup,
 * then counts Duration down by each frame's deltaTime before hiding it.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace TORREBEX.UI.Components
{
    public abstract class Popup : UIBase
    {
        public string Message { get; protected set; }
        public object Content { get; set; }
        public float Duration { get; protected set; }
        private float timer;

        public virtual void Initialize()
        {
            // Setup can be overridden or specialized in derived types
        }


        public virtual void ApplyConfig(PopupConfig config)
        {
            if (config != null)
            {
                Message = config.Message ?? Message;
                Content = config.Content ?? Content;
                // A null Message or Content, or a Duration of zero or below, keeps the previous
                // value; Position is always applied.
                Duration = config.Duration > 0 ? config.Duration : Duration;
                transform.localPosition = config.Position;
            }
        }

        public virtual async Task ShowAsync()
        {
            CurrentState = UIState.Showing;
            gameObject.SetActive(true);
            await Task.Yield();
        }

        public virtual async Task HideAsync()
        {
            CurrentState = UIState.Hiding;
            gameObject.SetActive(false);
            await Task.Yield();
        }

        public virtual async Task ShowWithDuration()
        {
            await ShowAsync();
            timer = Duration;
            // The loop stops early if CurrentState leaves Showing, for example after a HideAsync
            // call, and the final hide is then skipped.
            while (timer > 0 && CurrentState == UIState.Showing)
            {
                timer -= Time.deltaTime;
                await Task.Yield();
            }
            if (CurrentState == UIState.Showing)
                await HideAsync();
        }
    }
}
