// Stand-in for UnityEngine.Flare: a plain asset.
namespace UnityEngine
{
    public sealed class Flare : Object { }
}
