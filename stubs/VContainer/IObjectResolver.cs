// Stand-in for VContainer.IObjectResolver: resolves registered objects and injects [Inject] members.
using System;

namespace VContainer
{
    public interface IObjectResolver : IDisposable
    {
        object ApplicationOrigin { get; }
        object Resolve(Type type);
        bool TryResolve(Type type, out object resolved);
        void Inject(object instance);
    }
}
