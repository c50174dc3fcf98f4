/* Asynchronous pool to avoid allocation garbage or defragmentation lag*/

using System.Collections.Generic;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    /// <summary>
    /// Pool of reusable T instances guarded by a lock on the internal queue, so Get, Add, Clear and
    /// Count can be called from several threads.
    /// </summary>
    public class AsynchPool<T> where T : new()
    {
        public int Count
        {
            get
            {
                // Only a snapshot; another thread may change the queue as soon as the lock is
                // released.
                lock (_queue) return _queue.Count;
            }
        }

        public int MaxSize { get; private set; } = 100;

        private Queue<T> _queue = new();

        /// <summary>
        /// The default argument leaves the pool effectively unbounded; the 100 initializer is
        /// always replaced here.
        /// </summary>
        public AsynchPool(int maxSize = int.MaxValue) { MaxSize = maxSize; }

        public T Get()
        {
            lock (_queue)
            {
                // When the pool is empty, a fresh instance is constructed instead, so Get never
                // waits for an item to be returned.
                if (_queue.Count > 0)
                    return _queue.Dequeue();
                return new T();
            }
        }

        public void Add(T item)
        {
            lock (_queue)
            {
                // Once MaxSize items are queued, further returned items are dropped and left to
                // the garbage collector.
                if (_queue.Count < MaxSize)
                    _queue.Enqueue(item);
            }
        }

        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }
    }
    /// <summary>
    /// Same pool behaviour, but new items come from the supplied factory, which runs while the lock
    /// is held.
    /// </summary>
    public class AsynchPoolNoNew<T>
    {
        public int Count
        {
            get
            {
                lock (_queue) return _queue.Count;
            }
        }

        public int MaxSize { get; private set; } = 100;

        private Queue<T> _queue = new();

        System.Func<T> MakeNew;

        public AsynchPoolNoNew(System.Func<T> MakeNew, int maxSize = int.MaxValue) { MaxSize = maxSize; this.MakeNew = MakeNew; }

        public T Get()
        {
            lock (_queue)
            {
                if (_queue.Count > 0)
                    return _queue.Dequeue();
                return MakeNew.Invoke();
            }
        }

        public void Add(T item)
        {
            lock (_queue)
            {
                if (_queue.Count < MaxSize)
                    _queue.Enqueue(item);
            }
        }

        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }
    }
}
