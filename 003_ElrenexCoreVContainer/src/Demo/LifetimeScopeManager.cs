/*
 * Collects the NamedLifetimeScope components on its own GameObject into a name-keyed cache during
 * Awake and returns them by name, cast to the requested type.
 */
using System.Collections.Generic;
using Elrenex.Core.Foundation;
using UnityEngine;
using VContainer.Unity;

namespace Elrenex.Core.VContainer.Demo
{
    /// <summary>
    /// Order -2 runs before Injector's -1, so the cache is ready when Injector resolves scopes.
    /// </summary>
    [DefaultExecutionOrder(-2)]
    public class LifetimeScopeManager : SingletonMonoBehaviour<LifetimeScopeManager>
    {
        private readonly Dictionary<string, Component> _lifetimeScopeCache = new Dictionary<string, Component>();
        
        protected override void Awake()
        {
            base.Awake();
            NamedLifetimeScope[] namedLifetimeScopes = GetComponents<NamedLifetimeScope>();
            foreach (NamedLifetimeScope namedLifetimeScope in namedLifetimeScopes)
            {
                if (string.IsNullOrEmpty(namedLifetimeScope.LifeTimeScopeName))
                {
                    continue;
                }

                // A duplicate name keeps the last component; empty names were skipped above.
                _lifetimeScopeCache[namedLifetimeScope.LifeTimeScopeName] = namedLifetimeScope;
            }
        }
        
        public T GetLifetimeScopeByName<T>(string lifeScopeName) where T : Component
        {
            if (lifeScopeName == null)
            {
                return null;
            }

            _lifetimeScopeCache.TryGetValue(lifeScopeName, out var component);
            // Unknown names and mismatched types both give null.
            return component as T;
        }
    }
}
