// Stand-in for Unity Addressables' untyped AsyncOperationHandle: a handle over a .NET task.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
        private readonly Task _operation;

        public AsyncOperationHandle(Task operation)
        {
            _operation = operation;
        }

        public bool IsDone => _operation != null && _operation.IsCompleted;

        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _operation.Status == TaskStatus.RanToCompletion ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public Exception OperationException => _operation?.Exception?.GetBaseException();

        /// <summary>
        /// Only 0 or 1 here, whereas Addressables reports values in between while an operation
        /// runs.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;

        public Task Task => _operation.ContinueWith(_ => { }, TaskScheduler.Default);

        public bool IsValid() => _operation != null;
    }
}
