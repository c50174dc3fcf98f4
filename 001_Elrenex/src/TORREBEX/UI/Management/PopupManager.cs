/*
 * Popups of any registered type are shown under a caller-given parent, reusing one that is already
 * showing, then one taken from the pool, then a freshly instantiated prefab. Shown popups are
 * tracked in activePopups, and the hide methods move them from that list into the pool inherited
 * from the base class. ShowWithDuration and Destroy remove popups by destroying their GameObjects
 * instead of pooling them. The manager's GameObject is kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORREBEX.UI.Components;
using UnityEngine;

namespace TORREBEX.UI.Management
{
    /// <summary>
    /// Manages showing and hiding of small user interface elements such as popups.
    /// </summary>
    public class PopupManager : UIManagerBase<Popup>
    {
        private Dictionary<Type, GameObject> popupPrefabs = new Dictionary<Type, GameObject>();
        private List<Popup>                  activePopups = new List<Popup>();

        [SerializeField] private List<GameObject> popupPrefabsList;

        protected override void Awake()
        {
            DontDestroyOnLoad(gameObject);
            base.Awake();

            RegisterPrefabs();
        }

        private void RegisterPrefabs()
        {
            foreach (var prefab in popupPrefabsList)
            {
                var popup = prefab.GetComponent<Popup>();
                if (popup != null)
                {
                    // Prefabs are keyed by the concrete type of their Popup component, so a later
                    // prefab with the same component type replaces an earlier one, and list
                    // entries without a Popup are skipped.
                    popupPrefabs[popup.GetType()] = prefab;
                }
            }
        }

        public async Task<T> Show<T>(Transform parent, bool forceNew = false, PopupConfig config = null, bool hideOthers = false) where T : Popup
        {
            if (hideOthers)
            {
                // Other types are hidden and pooled before the reuse check, so this happens even
                // when an existing T is returned below; only the exact type T is spared, not its
                // subclasses.
                await HideOthersAsync(typeof(T));
            }

            // Reuse needs the Showing state and ignores the parent, so a showing T under another
            // transform is returned as it is, without reparenting; forceNew skips both reuse and
            // the pool.
            var existing = activePopups.Find(p => p is T && p.CurrentState == UIState.Showing);
            if (existing != null && !forceNew)
            {
                return existing as T;
            }
            
            T popup = null;

            if (!forceNew && TryDequeueFromPool(typeof(T), out var pooled))
            {
                var typed = pooled as T;
                // When the cast gives null, popup stays null and the instantiate branch below
                // runs.
                if (typed != null)
                {
                    popup = typed;
                    // Passing false keeps the popup's local position, rotation and scale under the
                    // new parent instead of its world placement.
                    popup.transform.SetParent(parent, false);
                    popup.gameObject.SetActive(true);
                }
                else
                {
                    Debug.LogError($"[PopupManager] Discarded destroyed {typeof(T).Name} from pool. Creating new.");
                }
            }

            // Reached both when nothing was dequeued and when a dequeued entry was discarded.
            if (popup == null)
            {
                if (!popupPrefabs.TryGetValue(typeof(T), out var prefab))
                {
                    // Lookup is by the exact type T, so calling Show with a type that has no
                    // prefab of its own throws.
                    throw new Exception($"No prefab registered for {typeof(T)}");
                }

                popup = GameObject.Instantiate(prefab, parent).GetComponent<T>();
                // Initialize runs only for new instances; pooled popups are reused without it.
                popup.Initialize();
            }

            // Config is applied before ShowAsync so the show uses it; a null config leaves a
            // pooled popup with its earlier settings.
            if (config != null) popup.ApplyConfig(config);

            if (!activePopups.Contains(popup))
                activePopups.Add(popup);

            await popup.ShowAsync();

            return popup;
        }
        
        public async Task<T> ShowWithDuration<T>(Transform parent, bool forceNew = false, PopupConfig config = null, bool hideOthers = false) where T : Popup
        {
            // When Show returns an already showing popup, that shared instance is the one
            // destroyed after the timed display.
            var popup = await Show<T>(parent, forceNew, config, hideOthers);

            if (popup != null)
            {
                // After the timed display ends, this popup instance is destroyed instead of pooled.
                await popup.ShowWithDuration();
                
                // If another call hid it during the timed display, it is no longer in the list and
                // is left alone.
                if (activePopups.Contains(popup))
                {
                    await popup.HideAsync();
                    activePopups.Remove(popup);
                    UnityEngine.Object.Destroy(popup.gameObject);
                }
            }

            return popup;
        }

        public async Task Hide<T>() where T : Popup
        {
            var popup = activePopups.Find(p => p is T);
            if (popup != null)
            {
                // HideAsync matches the exact type T, while the check above also accepts
                // subclasses.
                await HideAsync(typeof(T));
            }
        }

        private async Task HideAsync(Type type)
        {
            // Only the first popup of this exact type is hidden; other instances made with
            // forceNew stay active.
            var popup = activePopups.Find(p => p.GetType() == type);
            if (popup != null)
            {
                await popup.HideAsync();
                activePopups.Remove(popup);

                EnqueueToPool(type, popup);
            }
        }
        
        private async Task HideOthersAsync(Type exceptType)
        {
            // The copy lets popups be removed from activePopups while looping; each hide is
            // awaited before the next starts.
            var popupsToHide = new List<Popup>(activePopups.Where(p => p.GetType() != exceptType));
            foreach (var popup in popupsToHide)
            {
                await popup.HideAsync();
                activePopups.Remove(popup);

                Type popupType = popup.GetType();
                EnqueueToPool(popupType, popup);
            }
        }
        
        public async Task HideAll()
        {
            var toHide = activePopups.ToList();
            // Reversing starts with the most recently added popup, but all hides then run
            // concurrently through Task.WhenAll.
            toHide.Reverse();

            var hideTasks = new List<Task>();
            foreach (var popup in toHide)
            {
                hideTasks.Add(InternalHideAndPoolPopup(popup));
            }

            await Task.WhenAll(hideTasks);
        }
        
        public async Task HideAllExcept(params System.Type[] exceptTypes)
        {
            // If no exceptions are given, hide everything.
            if (exceptTypes == null || exceptTypes.Length == 0)
            {
                await HideAll();
                return;
            }

            // Filter out the popups that should NOT be hidden:
            var toHide = activePopups
                        .Where(p => 
                        {
                            // If popup is null (shouldn't happen, but just in case):
                            if (p == null) return false;

                            // Check if 'p' is one of the types in exceptTypes or is derived from any of them.
                            var pType = p.GetType();
                            foreach (var exceptType in exceptTypes)
                            {
                                // Subclasses of an excepted type are kept too, and null entries
                                // are ignored; for example, passing typeof(Popup) keeps every
                                // popup.
                                if (exceptType != null && exceptType.IsAssignableFrom(pType))
                                {
                                    return false; // This popup is in 'exceptTypes' => do NOT hide
                                }
                            }
                            return true; // This popup is NOT an exception => hide
                        })
                        .ToList();

            // Hide the most recently shown popups first
            toHide.Reverse();

            var hideTasks = new List<Task>();
            foreach (var popup in toHide)
            {
                hideTasks.Add(InternalHideAndPoolPopup(popup));
            }

            await Task.WhenAll(hideTasks);
        }


        private async Task InternalHideAndPoolPopup(Popup popup)
        {
            if (popup == null) return;

            // Perform the hide transition
            await popup.HideAsync();

            // Remove from active popups since it's done showing
            if (activePopups.Contains(popup))
                activePopups.Remove(popup);
            
            // The popup is pooled even if it was already removed from activePopups.
            Type popupType = popup.GetType();
            EnqueueToPool(popupType, popup);
        }

        public async Task Destroy<T>() where T : Popup
        {
            var popup = activePopups.Find(p => p is T);
            if (popup != null)
            {
                await popup.HideAsync();
                activePopups.Remove(popup);
                
                UnityEngine.Object.Destroy(popup.gameObject);
            }
            else
            {
                // With no active T, one pooled instance of exactly T is removed and destroyed;
                // each call destroys at most one popup.
                if (elementPool.TryGetValue(typeof(T), out var queue) && queue.Count > 0)
                {
                    var pooled = queue.Dequeue();
                    if (pooled != null && pooled.gameObject != null)
                    {
                        UnityEngine.Object.Destroy(pooled.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers alter the manager's tracking.
        /// </summary>
        public List<Popup> ActivePopups { get { return activePopups; } }
    }
}
