// Stand-in for Unity's main-thread SynchronizationContext: work posted from other threads runs on the frame loop
// (Update's delayed tasks), so `await` continues on the main thread as in Unity.
// Public (Unity keeps it internal) so that a test can make its own thread the main thread.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        public static readonly UnitySynchronizationContext Instance = new UnitySynchronizationContext();
        readonly ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();
        internal int m_MainThread;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state, null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                m_Queue.Enqueue((d, state, done));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Clear()
        {
            while (m_Queue.TryDequeue(out var item)) item.Item3?.Set();
        }

        internal void Run()
        {
            int n = m_Queue.Count;
            while (n-- > 0 && m_Queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (System.Exception e) { Debug.LogException(e); }
                finally { item.Item3?.Set(); }
            }
        }
    }
}
