// Stand-in for Unity Addressables' AsyncOperationHandle<T>: a handle over a .NET task.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Task<TObject> _operation;

        public AsyncOperationHandle(Task<TObject> operation)
        {
            _operation = operation;
        }

        public bool IsDone => _operation != null && _operation.IsCompleted;

        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None
            : _operation.Status == TaskStatus.RanToCompletion ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public TObject Result => Status == AsyncOperationStatus.Succeeded ? _operation.Result : default;

        public Exception OperationException => _operation?.Exception?.GetBaseException();

        public float PercentComplete => IsDone ? 1f : 0f;

        /// <summary>
        /// Like Addressables, a failed operation's task completes with the default result instead of throwing.
        /// </summary>
        public Task<TObject> Task
        {
            get
            {
                var handle = this;
                return _operation.ContinueWith(_ => handle.Result, TaskScheduler.Default);
            }
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                // As in Addressables, the callback comes on the main thread in a later frame, even when already done.
                var handle = this;
                _operation.ContinueWith(_ => UnitySynchronizationContext.Instance.Post(__ => value(handle), null), TaskScheduler.Default);
            }
            remove { }
        }

        public bool IsValid() => _operation != null;
    }
}
