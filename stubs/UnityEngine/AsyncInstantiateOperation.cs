// Stand-in for UnityEngine.AsyncInstantiateOperation<T>: the copies are made at once, so it is done when returned.
namespace UnityEngine
{
    public class AsyncInstantiateOperation<T> : AsyncOperation
    {
        public T[] Result { get; }

        internal AsyncInstantiateOperation(T[] result)
        {
            Result = result;
            Complete();
        }
    }
}
