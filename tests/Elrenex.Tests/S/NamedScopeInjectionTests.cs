/*
 * Checks that Injector fills components on its own GameObject from a NamedLifetimeScope found
 * through LifetimeScopeManager. StartGreeterScope builds the scope and the manager on one object.
 * Each test then builds a user object with marked and unmarked components plus an Injector,
 * activating it only after all are added. The injected Greeter is compared with the scope's
 * singleton.
 */
using Elrenex.Core.VContainer;
using Elrenex.Core.VContainer.Demo;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.S
{
    /// <summary>J05: the 003 Injector fills the marked sibling components from the scope that LifetimeScopeManager
    /// knows by name; unmarked components are left alone.</summary>
    public class NamedScopeInjectionTests
    {
        public class Greeter { }

        public class GreeterScope : NamedLifetimeScope
        {
            /// <summary>
            /// Greeter is a singleton, so sameness with the instance resolved from the scope's
            /// container shows the field came from this scope.
            /// </summary>
            protected override void Configure(IContainerBuilder builder) => builder.Register<Greeter>(Lifetime.Singleton);
        }

        [Injectable(typeof(GreeterScope))]
        public class Marked : MonoBehaviour
        {
            [Inject] public Greeter Greeter;
        }

        public class Unmarked : MonoBehaviour
        {
            [Inject] public Greeter Greeter;
        }

        [Injectable]
        public class MarkedWithoutScope : MonoBehaviour
        {
            [Inject] public Greeter Greeter;
        }

        /// <summary>
        /// The object stays inactive while both components are added, so neither runs Awake before
        /// the other exists. The scope is then found under its type's full name.
        /// </summary>
        private static GreeterScope StartGreeterScope()
        {
            EngineLoop.Reset();
            var scopes = new GameObject("Scopes");
            scopes.SetActive(false);
            var scope = scopes.AddComponent<GreeterScope>();
            scopes.AddComponent<LifetimeScopeManager>();
            scopes.SetActive(true);
            return scope;
        }

        [Fact]
        public void Injects_marked_siblings_from_the_named_scope()
        {
            var scope = StartGreeterScope();
            Assert.Same(scope, LifetimeScopeManager.Instance.GetLifetimeScopeByName<GreeterScope>(typeof(GreeterScope).FullName));

            var user = new GameObject("User");
            // Activating the user object only after the Injector is added lets it see every
            // sibling in one pass, and AfterInject fires once for that pass.
            user.SetActive(false);
            var marked = user.AddComponent<Marked>();
            var unmarked = user.AddComponent<Unmarked>();
            var injector = user.AddComponent<Injector>();
            var after = 0;
            injector.AfterInject += () => after++;
            user.SetActive(true);

            Assert.Same(scope.Container.Resolve<Greeter>(), marked.Greeter);
            Assert.Null(unmarked.Greeter);
            Assert.Equal(1, after);
        }

        // A mark without a scope names no scope: that component is skipped, and its siblings are still filled.
        [Fact]
        public void A_mark_without_a_scope_is_skipped_and_its_siblings_are_injected()
        {
            var scope = StartGreeterScope();

            var user = new GameObject("User");
            user.SetActive(false);
            // The scopeless component is added first, so it is met before the marked sibling that
            // must still be filled.
            var withoutScope = user.AddComponent<MarkedWithoutScope>();
            var marked = user.AddComponent<Marked>();
            var injector = user.AddComponent<Injector>();
            var after = 0;
            injector.AfterInject += () => after++;
            user.SetActive(true);

            Assert.Null(withoutScope.Greeter);
            Assert.Same(scope.Container.Resolve<Greeter>(), marked.Greeter);
            Assert.Equal(1, after);
        }
    }
}
