// Stand-in for Fusion's NetworkSceneAsyncOp: a scene load or unload that can be awaited or yielded.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Fusion
{
    public class NetworkSceneAsyncOp : IEnumerator
    {
        private readonly Func<bool> _isDone;
        private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();
        private Action _then;

        private NetworkSceneAsyncOp(Func<bool> isDone) => _isDone = isDone;

        public static NetworkSceneAsyncOp FromOperation(AsyncOperation operation)
        {
            // Unity's scene calls give null for a scene they can't load or unload; here that
            // counts as done at once, with no error.
            return new NetworkSceneAsyncOp(() => operation == null || operation.isDone);
        }

        public static NetworkSceneAsyncOp Done() => new NetworkSceneAsyncOp(() => true);

        /// <summary>Runs once the operation is done (at the latest when it is next polled).</summary>
        internal NetworkSceneAsyncOp Then(Action then)
        {
            _then = then;
            Poll();
            return this;
        }

        public bool IsDone => Poll();

        private bool Poll()
        {
            if (_completion.Task.IsCompleted) return true;
            if (!_isDone()) return false;
            var then = _then;
            _then = null;
            then?.Invoke();
            _completion.TrySetResult(true);
            return true;
        }

        public TaskAwaiter GetAwaiter() => WaitAsync().GetAwaiter();

        private async Task WaitAsync()
        {
            while (!Poll()) await Task.Yield();
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
