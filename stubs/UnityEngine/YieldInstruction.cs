// Stand-in for UnityEngine.YieldInstruction: base of what a coroutine may yield.
namespace UnityEngine
{
    public class YieldInstruction { }
}
