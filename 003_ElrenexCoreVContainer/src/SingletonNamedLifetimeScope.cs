/*
 * Exposes the concrete scope type through the shared SingletonMonoBehaviour instance accessor.
 */
namespace Elrenex.Core.VContainer
{
    public abstract class SingletonNamedLifetimeScope<T> : NamedLifetimeScope where T : NamedLifetimeScope
    {
        public static T Instance => Elrenex.Core.Foundation.SingletonMonoBehaviour<T>.Instance;
    }
}
