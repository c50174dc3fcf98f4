/*
 * A lifetime scope with a serialized name for LifetimeScopeManager lookups. After the base Awake
 * runs, an empty name falls back to the concrete type's full name.
 */
using UnityEngine;
using VContainer.Unity;

namespace Elrenex.Core.VContainer
{
    public abstract class NamedLifetimeScope : LifetimeScope
    {
        [SerializeField] 
        private string lifeTimeScopeName;
        
        public string LifeTimeScopeName => lifeTimeScopeName;

        protected override void Awake()
        {
            base.Awake();
            if (string.IsNullOrEmpty(lifeTimeScopeName))
            {
                lifeTimeScopeName = GetType().FullName;
            }
        }
    }
}
