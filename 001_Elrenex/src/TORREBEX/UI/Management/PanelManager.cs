using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORREBEX.UI.Components;
using UnityEngine;
using Elrenex.Core.Log;

namespace TORREBEX.UI.Management
{
    /// <summary>
    /// Manages showing and hiding of full-screen Panels, and optionally forcing a 'refresh'
    /// if the requested panel is already showing.
    /// </summary>
    public class PanelManager : UIManagerBase<Panel>
    {
        /// <summary>
        /// Keyed by the Panel component's concrete type, so only one prefab can serve each type.
        /// </summary>
        private Dictionary<Type, GameObject> panelPrefabs   = new Dictionary<Type, GameObject>();
        private List<Panel>                  activePanels   = new List<Panel>();

        /// <summary>
        /// Entries without a Panel component are skipped at registration; if two share a concrete
        /// type, the later one wins.
        /// </summary>
        [SerializeField] private List<GameObject> panelPrefabsList;

        protected override void Awake()
        {
            base.Awake();
            // Registration runs after the base setup, so the prefab map is ready before any Show
            // call.
            RegisterPrefabs();
        }

        private void RegisterPrefabs()
        {
            foreach (var prefab in panelPrefabsList)
            {
                var panel = prefab.GetComponent<Panel>();
                if (panel != null)
                {
                    panelPrefabs[panel.GetType()] = prefab;
                }
            }
        }

        /// <summary>
        /// If forceNew=false, and a panel of type T already exists and is Showing:
        ///  - if refreshIfShowing=false → do nothing (reuse)
        ///  - if refreshIfShowing=true  → hide & show again
        /// If forceNew=true, it always creates/pools & instantiates a new panel.
        /// If hideOthers=true, all other panels in the list will be hidden first.
        /// </summary>
        public async Task<T> Show<T>(Transform parent,
            bool forceNew          = false,
            bool refreshIfShowing  = false,
            PanelConfig config     = null,
            bool hideOthers        = false) where T : Panel
        {
            // A null parent, or a parent without a showing Window, returns null instead of
            // throwing, so callers must check the result.
            if (parent == null)
            {
                LogHelper.LogWarning("[PanelManager] Parent is null. Cannot show panel.");
                return null;
            }

            Window windowParent = parent.GetComponent<Window>();

            if (windowParent == null || windowParent.CurrentState != UIState.Showing)
            {
                LogHelper.LogWarning("[PanelManager] Parent Window is null or not showing. Cannot show panel.");
                return null;
            }

            // Optionally hide others
            if (hideOthers)
            {
                // This runs before the lookup below, so other panel types in this window are
                // pooled first; panels of type T stay untouched.
                await HideOthersAsync(typeof(T), windowParent);
            }

            // 1) Check if we already have an existing panel that is Showing
            var existingPanel = activePanels.Find(p => p is T && p.ParentWindow == windowParent);

            if (existingPanel != null && !forceNew)
            {
                if (refreshIfShowing)
                {
                    Elrenex.Core.Log.LogHelper.Log($"[PanelManager] {typeof(T).Name} is showing, but refreshIfShowing=true → re-showing it.");
                    // A refresh hides first, then applies the new config, so the change lands
                    // while the panel is hidden.
                    await existingPanel.HideAsync();

                    if (config != null)
                    {
                        existingPanel.ApplyConfig(config);
                    }
                    await existingPanel.ShowAsync();
                }
                else
                {
                    Elrenex.Core.Log.LogHelper.Log($"[PanelManager] {typeof(T).Name} is already showing, reusing it.");
                }
                // Without refreshIfShowing, a config passed here is ignored for the reused panel.
                return existingPanel as T;
            }

            // 2) Otherwise, create or pool a new one
            T panel;

            // forceNew skips the pool as well as the existing panel, so it always instantiates;
            // the result joins activePanels alongside the older one.
            if (!forceNew && TryDequeueFromPool(typeof(T), out var pooledPanel))
            {
                panel = pooledPanel as T;
                Elrenex.Core.Log.LogHelper.Log($"[PanelManager] Retrieved {typeof(T).Name} from pool.");
                // SetParentWindow also moves the pooled panel from the pool under the window.
                panel.SetParentWindow(windowParent);
            }
            else
            {
                if (!panelPrefabs.TryGetValue(typeof(T), out var prefab))
                {
                    // Lookup is by exact type, so a T with no prefab of its own throws here even
                    // if a subclass prefab is registered.
                    throw new Exception($"No prefab registered for {typeof(T)}");
                }

                panel = GameObject.Instantiate(prefab, parent.transform).GetComponent<T>();
                panel.Initialize();
                panel.SetParentWindow(windowParent);
                Elrenex.Core.Log.LogHelper.Log(
                    $"[PanelManager] Created new instance of {typeof(T).Name} under {parent.GetType().Name}."
                );
            }

            // Moving to first sibling puts the panel at the start of its parent's child order.
            panel.transform.SetAsFirstSibling();

            // 3) Apply config
            if (config != null)
            {
                panel.ApplyConfig(config);
            }

            // 4) Track + Show
            if (!activePanels.Contains(panel))
            {
                activePanels.Add(panel);
            }

            await panel.ShowAsync();
            return panel;
        }
        
        public List<Panel> ActivePanels { get { return activePanels; } }

        /// <summary>
        /// Hide the active panel of type T (if any).
        /// </summary>
        public async Task Hide<T>() where T : Panel
        {
            // Matches subclasses of T; HideAsync below is given the found panel's concrete type.
            var panel = activePanels.Find(p => p is T);
            if (panel != null)
            {
                await HideAsync(panel.GetType());
            }
        }
        
        /// <summary>
        /// Hide the active panel of type T in the given window (if any).
        /// </summary>
        public async Task Hide<T>(Window parent) where T : Panel
        {
            await HideAsync(typeof(T),parent);
        }
        
        /// <summary>
        /// Hide all active panels.
        /// </summary>
        public async Task HideAllAsync()
        {
            // A copy is iterated because entries are removed from activePanels inside the loop.
            var panelsToHide = new List<Panel>(activePanels);
            foreach (var panel in panelsToHide)
            {
                // Each hide is awaited in turn, so panels close one after another rather than
                // together.
                await panel.HideAsync();
                activePanels.Remove(panel);

                // Always pool to preserve the original parent
                EnqueueToPool(panel.GetType(), panel);

                Elrenex.Core.Log.LogHelper.Log(
                    $"[PanelManager] HideAll - Hid and pooled {panel.GetType().Name}");
            }
        }

        /// <summary>
        /// Hide all panels that share the same parent window.
        /// </summary>
        public async Task HideAllInWindowAsync(Window window)
        {
            if (window == null)
            {
                Elrenex.Core.Log.LogHelper.LogWarning("[PanelManager] HideAllInWindowAsync: Window is null.");
                return;
            }

            // Materialized up front so removal during the loop does not disturb the enumeration.
            var panelsToHide = new List<Panel>(activePanels.Where(p => p.ParentWindow == window));
            foreach (var panel in panelsToHide)
            {
                await panel.HideAsync();
                activePanels.Remove(panel);

                // Always pool to preserve the original parent
                EnqueueToPool(panel.GetType(), panel);

                Elrenex.Core.Log.LogHelper.Log(
                    $"[PanelManager] HideAllInWindow - Hid and pooled {panel.GetType().Name} in {window.GetType().Name}");
            }
        }

        private async Task HideAsync(Type type, Window parentWindow = null)
        {
            // Filter by type and window if provided.
            var panel = activePanels.Find(p => p.GetType() == type 
                                               && (parentWindow == null || p.ParentWindow == parentWindow));

            if (panel != null)
            {
                await panel.HideAsync();
                activePanels.Remove(panel);

                // **Always pool to preserve the original parent**:
                EnqueueToPool(type, panel);

                Elrenex.Core.Log.LogHelper.Log(
                    $"[PanelManager] Hid and pooled {type.Name}, " +
                    $"parent retained as {panel.ParentWindow?.GetType().Name}.");
            }
        }
        
        private async Task HideOthersAsync(Type exceptType, Window parent)
        {
            // Exact type comparison: subclasses of the kept type are treated as different and get
            // hidden.
            var panelsToHide = new List<Panel>(activePanels.Where(p => p.GetType() != exceptType && p.ParentWindow == parent));
            foreach (var panel in panelsToHide)
            {
                await panel.HideAsync();
                activePanels.Remove(panel);

                // Always pool to preserve the original parent
                Type panelType = panel.GetType();
                EnqueueToPool(panelType, panel);

                Elrenex.Core.Log.LogHelper.Log(
                    $"[PanelManager] Hid and pooled {panelType.Name} (hideOthers), " +
                    $"parent retained as {panel.ParentWindow?.GetType().Name}.");
            }
        }

        /// <summary>
        /// Optional getter if you want to check whether a panel is active externally.
        /// </summary>
        public T GetPanel<T>() where T : Panel
        {
            // Returns the first match in any window; with several windows showing T, which one
            // comes back depends on show order.
            return activePanels.Find(p => p is T) as T;
        }
    }
}
