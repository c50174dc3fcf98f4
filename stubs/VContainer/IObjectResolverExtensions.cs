// Stand-in for VContainer's resolver extensions: the generic Resolve/TryResolve.
namespace VContainer
{
    public static class IObjectResolverExtensions
    {
        public static T Resolve<T>(this IObjectResolver resolver) => (T)resolver.Resolve(typeof(T));

        public static bool TryResolve<T>(this IObjectResolver resolver, out T resolved)
        {
            if (resolver.TryResolve(typeof(T), out var o)) { resolved = (T)o; return true; }
            resolved = default;
            return false;
        }
    }
}
