/*
 * Shows sheets inside a given parent transform and tracks which are active. Show<T> resolves the
 * parent and can hide other sheet types under it. It then reuses a sheet of the same type already
 * under that parent, or takes one from the UIManagerBase pool or a registered prefab and reparents
 * and configures it. Hidden sheets go back to the pool under their runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TORREBEX.UI.Components;
using Elrenex.Core.Log;
using UnityEngine;

namespace TORREBEX.UI.Management
{
    public class SheetManager : UIManagerBase<Sheet>
    {
        [SerializeField]
        private List<GameObject> sheetPrefabsList;

        private readonly Dictionary<Type, GameObject> sheetPrefabs = new();
        private readonly List<Sheet> activeSheets = new();

        /// <summary>
        /// Prefabs are registered after the base class has built the pool container and started
        /// cleanup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            RegisterPrefabs();
        }

        private void RegisterPrefabs()
        {
            foreach (var prefab in sheetPrefabsList)
            {
                var sheet = prefab.GetComponent<Sheet>();
                if (sheet != null)
                {
                    var type = sheet.GetType();
                    // When two prefabs share a Sheet type, the first one in the list is kept.
                    if (!sheetPrefabs.ContainsKey(type))
                    {
                        sheetPrefabs[type] = prefab;
                    }
                }
            }
        }

        public async Task<T> Show<T>(Transform fallbackParent = null, bool forceNew = false, SheetConfig config = null, bool hideOthers = true, Panel associatedPanel = null)
            where T : Sheet
        {
            // A Parent set in the config wins over fallbackParent; with neither, the call returns
            // null without showing anything.
            var parent = config?.Parent ?? fallbackParent;
            if (parent == null)
            {
                LogHelper.LogWarning($"[SheetManager] No parent provided in config or fallback.");
                return null;
            }

            var canvas = parent.GetComponentInParent<Canvas>();
            // A missing Canvas only logs a warning, and the sheet is still shown.
            if (canvas == null)
            {
                LogHelper.LogWarning($"[SheetManager] Parent {parent.name} is not under a Canvas. Sheets may not display correctly.");
            }
            
            if (hideOthers)
            {
                // Runs before the reuse check. Example: with sheets A and B under parent P,
                // Show<A>(P) pools B and then returns the existing A.
                await HideOthersAsync(typeof(T), parent);
            }

            if (!forceNew)
            {
                // A sheet found here gets the config, or a default one, but ShowAsync is not
                // awaited again.
                var existingSheet = activeSheets.FirstOrDefault(s => s is T && s.transform.parent == parent);
                if (existingSheet != null)
                {
                    existingSheet.ApplyConfig(config ?? new SheetConfig());
                    return existingSheet as T;
                }
            }

            T sheet;
            if (!forceNew && TryDequeueFromPool(typeof(T), out var dequeued))
            {
                sheet = dequeued as T;
            }
            else
            {
                if (!sheetPrefabs.TryGetValue(typeof(T), out var prefab))
                    throw new Exception($"[SheetManager] Prefab for {typeof(T)} not registered!");

                // Instantiated without a parent; SetParent below places it, and passing false
                // keeps its local position, rotation and scale.
                var instance = Instantiate(prefab);
                sheet = instance.GetComponent<T>();
                sheet.Initialize();
            }

            sheet.SetParentPanel(associatedPanel);
            sheet.transform.SetParent(parent, false);
            sheet.ApplyConfig(config ?? new SheetConfig());

            // Guards against tracking the same instance twice.
            if (!activeSheets.Contains(sheet))
            {
                activeSheets.Add(sheet);
            }

            await sheet.ShowAsync();
            return sheet;
        }

        public async Task Hide<T>() where T : Sheet
        {
            // Takes the first sheet of type T under any parent.
            var sheetToHide = activeSheets.FirstOrDefault(s => s is T);
            if (sheetToHide != null)
            {
                await HideSheet(sheetToHide);
            }
        }
        
        private async Task HideSheet(Sheet sheet)
        {
            if (sheet == null) return;

            await sheet.HideAsync();
            activeSheets.Remove(sheet);

            var type = sheet.GetType();
            // Pooled under the sheet's runtime type, so the next Show of that exact type can reuse
            // it.
            EnqueueToPool(type, sheet);
        }

        private async Task HideOthersAsync(Type exceptType, Transform parent)
        {
            // Uses an exact type comparison, so a subclass of exceptType counts as another type;
            // copied to a list because HideSheet removes from activeSheets.
            var sheetsToHide = activeSheets.Where(s => s.GetType() != exceptType && s.transform.parent == parent).ToList();
            foreach (var sheet in sheetsToHide)
            {
                await HideSheet(sheet);
            }
        }

        public List<Sheet> ActiveSheets => activeSheets;
    }
}
