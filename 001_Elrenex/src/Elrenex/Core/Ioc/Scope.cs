/*
 * Declares two scopes with empty Configure methods. Each only publishes itself as a static
 * Instance, which Injector reads. Instance is assigned after base.Awake, so it is still null while
 * the base setup runs.
 */
using VContainer.Unity;

namespace Elrenex.Core.Ioc
{
    public class IntroLifetimeScope : LifetimeScope
    {
        public static IntroLifetimeScope Instance;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        protected override void Configure(global::VContainer.IContainerBuilder builder)
        {
        }
    }

    public class LoginLifetimeScope : LifetimeScope
    {
        public static LoginLifetimeScope Instance;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        protected override void Configure(global::VContainer.IContainerBuilder builder)
        {
        }
    }
}
