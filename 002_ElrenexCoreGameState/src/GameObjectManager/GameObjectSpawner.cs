using System;
using System.Threading.Tasks;

namespace Elrenex.Core.GameObjectManager
{
    /// <summary>
    /// Queues object spawns so that only a set number run at once. GLOBAL spawners share one queue;
    /// a LOCAL spawner has its own.
    /// </summary>
    public class GameObjectSpawner
    {
        public enum PoolMode
        {
            GLOBAL,
            LOCAL
        }

        private static readonly JobManager.JobManager GlobalJobManager = new JobManager.JobManager(1);
        private readonly JobManager.JobManager _jobManager;

        public GameObjectSpawner(PoolMode poolMode)
        {
            _jobManager = poolMode == PoolMode.GLOBAL ? GlobalJobManager : new JobManager.JobManager(1);
        }

        public void SetMaxConcurrentJobs(int maxConcurrentJobs)
        {
            _jobManager.SetMaxConcurrentJobs(maxConcurrentJobs);
        }

        public async Task<T> SpawnAsync<T>(Func<Task<T>> spawnAction)
        {
            var job = _jobManager.CreateJob(async (progress, cancellationToken) => await spawnAction(), name: "Spawn");
            _jobManager.EnqueueJob(job);
            return (T)await job.Task;
        }
    }
}
