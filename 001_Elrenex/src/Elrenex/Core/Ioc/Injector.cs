/*
 * Marks injectable classes with a Scope and fills their [Inject] members from a VContainer
 * LifetimeScope. With its early execution order, Injector's Awake runs before other components'
 * Awake and injects every other component on the same GameObject, then raises OnAfterInject. The
 * scope is either the serialized one or the static Instance that matches the attribute's Scope.
 * Whichever scope is found first is kept in the field and reused for all later targets.
 */
using System;
using System.Reflection;
using Elrenex.Shared.VContainer;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Elrenex.Core.Ioc
{
    /// <summary>
    /// Inherited = false means a subclass is skipped unless it carries its own [Injectable].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InjectableAttribute : Attribute
    {
        public Scope Scope { get; private set; }

        /// <summary>
        /// An attribute with no argument resolves to the client root scope.
        /// </summary>
        public InjectableAttribute(Scope scope = Scope.CLIENT_ROOT)
        {
            this.Scope = scope;
        }
    }

    /**
 * If a class is annotated with [Injectable], and it has properties or fields
 * decorated with the [Inject] attribute, those members will automatically be
 * injected by the specified LifetimeScope.
 * Be sure to include either the [Inject] attribute or the [Injectable] attribute
 * on all classes you want the Injector to manage
 */
    [DefaultExecutionOrder(-5000)]
    [DisallowMultipleComponent]
    public class Injector : MonoBehaviour
    {
        /// <summary>
        /// This field doubles as a cache: Inject writes the resolved scope back into it, so once it
        /// is set, every later target uses that scope whatever Scope its attribute names.
        /// </summary>
        [SerializeField] LifetimeScope lifetimeScope;

        private LifetimeScope LifetimeScope => lifetimeScope;
        public Action OnAfterInject;

        private void Awake()
        {
            var components = GetComponents<Component>();
            foreach (var component in components)
            {
                if (component == this) continue;
                Inject(component);
            }

            // Handlers registered before Awake run once, after all sibling components have been
            // injected.
            this.OnAfterInject?.Invoke();
        }

        public void Inject(object target)
        {
            var injectable = target.GetType().GetCustomAttribute<InjectableAttribute>();
            if (injectable == null) return;
            // If the matching scope's Instance has not been set yet, this stays null and the
            // target is left uninjected.
            lifetimeScope = ResolveLifetimeScope(injectable);
            if (lifetimeScope != null)
            {
                lifetimeScope.Container.Inject(target);
            }
        }

        /// <summary>
        /// This overload uses the given scope directly and neither reads nor changes the stored
        /// field. It still skips targets without [Injectable].
        /// </summary>
        public void Inject(object target, LifetimeScope customLifetimeScope)
        {
            var injectable = target.GetType().GetCustomAttribute<InjectableAttribute>();
            if (injectable == null) return;
            customLifetimeScope.Container.Inject(target);
        }

        private LifetimeScope ResolveLifetimeScope(InjectableAttribute injectable)
        {
            // A stored scope short-circuits the Scope switch entirely. A Scope value outside the
            // listed cases throws.
            if (lifetimeScope != null) return lifetimeScope;

            return injectable.Scope switch
            {
                Scope.SERVER_ROOT => ServerRootLifetimeScope.Instance,
                Scope.CLIENT_ROOT => ClientRootLifetimeScope.Instance,
                Scope.INTRO => IntroLifetimeScope.Instance,
                Scope.LOGIN => LoginLifetimeScope.Instance,
                Scope.IN_GAME => InGameLifeTimeScope.Instance,
                Scope.ROOT => RootLifeTimeScope.Instance,
                _ => throw new Exception("Unknown scope")
            };
        }
    }
}
