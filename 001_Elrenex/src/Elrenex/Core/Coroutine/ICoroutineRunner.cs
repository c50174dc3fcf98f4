using System.Collections;

namespace Elrenex.Core.Coroutine
{
    /// <summary>
    /// Something that runs coroutines for code that is not a MonoBehaviour.
    /// </summary>
    public interface ICoroutineRunner
    {
        UnityEngine.Coroutine StartCoroutine(IEnumerator routine);
    }
}
