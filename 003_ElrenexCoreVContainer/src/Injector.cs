/*
 * Injects every other component on its GameObject during Awake, then raises AfterInject. Each
 * target's class must carry InjectableAttribute. Its Scope is looked up in LifetimeScopeManager,
 * and that scope's container performs the injection, unless the caller supplies a scope directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Elrenex.Core.Foundation;
using Elrenex.Core.VContainer.Demo;
using UnityEngine;
using VContainer.Unity;

namespace Elrenex.Core.VContainer
{
    [DefaultExecutionOrder(-1)]
    [DisallowMultipleComponent]
    public class Injector : MonoBehaviour
    {
        /// <summary>
        /// Raised only once, from Awake, after all sibling components are injected.
        /// </summary>
        public event Action AfterInject;
        
        //用于缓存已经查找过的带有可注入特性的类信息，下一次有类查找时直接返回结果，避免重复反射
        static readonly Dictionary<Type, InjectableAttribute> InjectableCache = new Dictionary<Type, InjectableAttribute>();
        
        private void Awake()
        {
            Component[] components = GetComponents<Component>();
            foreach (Component component in components)
            {
                if (component == this) continue;
                
                Inject(component);
            }
            
            AfterInject?.Invoke();
        }
        
        public void Inject(object target)
        {
            InjectableAttribute injectable = GetInjectableAttribute(target.GetType());
            if (injectable == null) return;
            
            // Classes without the attribute are left untouched. A null Scope, the default, finds
            // no scope, so nothing is injected.
            LifetimeScope lifetimeScope = ResolveLifetimeScope(injectable);
            if (lifetimeScope != null)
            {
                lifetimeScope.Container.Inject(target);
            }
        }
        
        public void Inject(object target, LifetimeScope customLifetimeScope)
        {
            InjectableAttribute injectable = GetInjectableAttribute(target.GetType());
            // The attribute is still required here, but its Scope is ignored in favour of the
            // given scope.
            if (injectable == null) return;
            
            customLifetimeScope.Container.Inject(target);
        }
        
        LifetimeScope ResolveLifetimeScope(InjectableAttribute injectable)
        {
            LifetimeScopeManager lifetimeScopeManager = LifetimeScopeManager.Instance;
            return lifetimeScopeManager.GetLifetimeScopeByName<LifetimeScope>(injectable.Scope);
        }

        static InjectableAttribute GetInjectableAttribute(Type type)
        {
            //若缓存中存在，直接返回
            if (!InjectableCache.TryGetValue(type, out var cache))
            {
                //否则获取并添加到缓存
                cache = type.GetCustomAttribute<InjectableAttribute>();
                // Null results are cached too, so types without the attribute are not reflected
                // again. Inherited = false means subclasses of a marked class don't match.
                InjectableCache[type] = cache;
            }

            return cache;
        }
    }
}
