/*
 * Creates, reuses and tracks windows by type. Awake maps each serialized prefab to the concrete
 * Window type on it. Show<T> reuses a showing window with the same type and parent, otherwise
 * takes one from the pool or instantiates the prefab, then places it under a screen or fallback
 * transform, applies the config and shows it. The hide paths hide the first matching active
 * window, drop it from the active list and pass it to EnqueueToPool, where Show can take it back.
 */
using TORREBEX.UI.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Screen = TORREBEX.UI.Components.Screen;

namespace TORREBEX.UI.Management
{
    public class WindowManager : UIManagerBase<Window>
    {
        [SerializeField] private List<GameObject> windowPrefabsList;

        /// <summary>
        /// Keyed by the exact runtime type, so Show&lt;T&gt; finds a prefab only when T is that
        /// type itself, not a base class of it.
        /// </summary>
        private Dictionary<Type, GameObject> windowPrefabs = new();
        /// <summary>
        /// Windows handed out by Show that have not been hidden through this manager, in the order
        /// they were added.
        /// </summary>
        private List<Window> activeWindows = new();

        protected override void Awake()
        {
            base.Awake();
            RegisterPrefabs();
        }

        private void RegisterPrefabs()
        {
            if (windowPrefabsList == null || windowPrefabsList.Count == 0)
            {
                Debug.LogError("[WindowManager] windowPrefabsList is empty or null!");
                return;
            }

            foreach (var prefab in windowPrefabsList)
            {
                if (prefab == null)
                {
                    Debug.LogError("[WindowManager] Found null prefab in windowPrefabsList!");
                    continue;
                }

                var window = prefab.GetComponent<Window>();
                if (window != null)
                {
                    // A later prefab with the same Window type overwrites the earlier entry.
                    windowPrefabs[window.GetType()] = prefab;
                }
                else
                {
                    Debug.LogError($"[WindowManager] Prefab {prefab.name} does not have a Window component!");
                }
            }
        }

        public async Task<T> Show<T>(bool forceNew = false, WindowConfig config = null, Screen parent = null, bool keepOldParentIfInvalid = false) where T : Window
        {
            // Matching uses "is T", so a subclass of T also qualifies; only a window in the
            // Showing state under the same parent (null matches null) is reused.
            var existingWindow = activeWindows.Find(w => w is T && w.ParentScreen == parent && w.CurrentState == UIState.Showing);
            if (existingWindow != null && !forceNew)
            {
                if (config != null)
                {
                    existingWindow.ApplyConfig(config);
                    if (config.Parent != null)
                        existingWindow.transform.SetParent(config.Parent, false);
                }
                await existingWindow.ShowAsync();
                return (T)existingWindow;
            }

            T window;

            // forceNew skips both reuse and the pool, so a fresh instance is always created.
            if (!forceNew && TryDequeueFromPool(typeof(T), out Window pooled))
            {
                window = pooled as T;

                // Use the passed parent first, even if Active (drawer case)
                if (parent != null && parent.CurrentState == UIState.Showing)
                {
                    window.SetParentScreen(parent);
                    parent.RegisterWindow(window);
                }
                // fallback: keep old parent if still valid
                else if (window.ParentScreen != null && window.ParentScreen.CurrentState == UIState.Showing)
                {
                    window.SetParentScreen(window.ParentScreen);
                    window.ParentScreen.RegisterWindow(window);
                }
                // last fallback: detach or keep minimal info
                else
                {
                    // For example, a pooled window whose old screen is no longer showing keeps
                    // that screen as ParentScreen only when keepOldParentIfInvalid is true; its
                    // transform still moves under config.Parent or this manager.
                    Screen fallbackParent = keepOldParentIfInvalid ? window.ParentScreen : null;
                    window.SetParentScreen(fallbackParent);
                    window.transform.SetParent(config?.Parent ?? this.transform, false);
                }
            }
            else
            {
                if (!windowPrefabs.TryGetValue(typeof(T), out GameObject prefab))
                    throw new Exception($"No prefab registered for {typeof(T)}");

                // Created under config.Parent or the manager, then reparented to the screen below
                // when that screen is showing.
                window = Instantiate(prefab, config?.Parent ?? transform).GetComponent<T>();
                window.Initialize();

                if (parent != null && parent.CurrentState == UIState.Showing)
                {
                    window.SetParentScreen(parent);
                    parent.RegisterWindow(window);
                }
                else
                {
                    window.SetParentScreen(null);
                }
            }

            // The config is applied after parenting, so its anchored position is relative to the
            // final parent, and its IsVisible is set before ShowAsync runs.
            if (config != null)
                window.ApplyConfig(config);

            // Keeps each window in the list only once.
            if (!activeWindows.Contains(window))
                activeWindows.Add(window);

            await window.ShowAsync();
            return window;
        }

        public async Task Hide<T>() where T : Window
        {
            // This check uses "is T", while HideAsync then searches by exact type with no parent
            // filter.
            var window = activeWindows.Find(w => w is T);
            if (window != null)
                await HideAsync(typeof(T));
        }

        internal async Task HideAsync(Type type, Screen parent = null)
        {
            // A null parent matches a window under any screen; only the first match is hidden.
            var window = activeWindows.Find(w => w.GetType() == type && (parent == null || w.ParentScreen == parent));

            if (window != null)
            {
                await window.HideAsync();
                activeWindows.Remove(window);
                // The window is removed from the active list before pooling, so later lookups and
                // reuse in Show skip it.
                EnqueueToPool(type, window);
            }
        }

        public async Task<T> GetWindowAsync<T>() where T : Window
        {
            // Wraps the synchronous lookup, so the task is already complete and holds null when no
            // window matches.
            return await Task.FromResult(activeWindows.Find(w => w is T) as T);
        }

        public T GetWindow<T>() where T : Window
        {
            var result = activeWindows.Find(s => s is T);
            if (result == null)
            {
                Debug.LogWarning($"[WindowManager] No active window of type {typeof(T).Name} found.");
                return null;
            }
            return result as T;
        }

        /// <summary>
        /// Exposes the live list itself, so any change a caller makes alters the manager's
        /// tracking.
        /// </summary>
        public List<Window> ActiveWindows => activeWindows;


        /// <summary>
        /// Hides only a window of exactly type T whose ParentScreen is the given screen; a null
        /// screen matches any window of that type.
        /// </summary>
        public async Task Hide<T>(Screen parent) where T : Window
        {
            await HideAsync(typeof(T), parent);
        }

    }
}
