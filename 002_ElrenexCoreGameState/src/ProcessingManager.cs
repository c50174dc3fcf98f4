using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Core.GameObjectManager;
using UnityEngine;
using VContainer;

namespace Elrenex.Core.GameState
{
    /// <summary>
    /// Tracks jobs by id with their status, reports download percent and progress to static
    /// listeners, and runs queued addressable spawns, announcing each result.
    /// </summary>
    public class ProcessingManager : MonoBehaviour
    {
        /// <summary>
        /// Percent of finished jobs from 0 to 100, as invariant text.
        /// </summary>
        public static event Action<string> OnUpdateDownloadPercent;
        public static event Action<DownloadProgressInfo> OnUpdateDownloadProgress;
        public event Action<AddressableSpawnResult> OnAddressableSpawned;

        [Inject] private GameObjectSpawner _gameObjectSpawner;
        protected readonly ConcurrentDictionary<string, ProcessingJob> jobsById = new ConcurrentDictionary<string, ProcessingJob>();
        protected float downloadPercent;

        /// <summary>
        /// Tracks the job under this id if it is new (a download can end before it is registered),
        /// then sets its status.
        /// </summary>
        public void UpdateJobStatus(string jobId, WorldObjectStatus status)
        {
            SetStatus(jobsById.GetOrAdd(jobId, id => new ProcessingJob { JobID = id, Status = status }), status);
        }

        /// <summary>
        /// Tracks the job under this id if it is new, then sets its name and status.
        /// </summary>
        public void UpdateJobStatus(string jobId, string jobName, WorldObjectStatus status)
        {
            var job = jobsById.GetOrAdd(jobId, id => new ProcessingJob { JobID = id, Status = status });
            job.JobName = jobName;
            SetStatus(job, status);
        }

        public virtual void ClearAll()
        {
            jobsById.Clear();
            downloadPercent = 0f;
        }

        protected virtual void OnJobStatusChanged(ProcessingJob job)
        {
        }

        protected void CalculateDownloadPercentage()
        {
            var jobs = jobsById.Values.ToArray();
            if (jobs.Length == 0)
                return;

            downloadPercent = jobs.Count(IsDownloadFinished) * 100f / jobs.Length;
            OnUpdateDownloadPercent?.Invoke(downloadPercent.ToString(CultureInfo.InvariantCulture));
        }

        protected void CheckAllDownloadsCompleted()
        {
            if (!jobsById.Values.All(IsDownloadFinished))
                return;

            downloadPercent = 100f;
            OnUpdateDownloadPercent?.Invoke(downloadPercent.ToString(CultureInfo.InvariantCulture));
        }

        protected void RaiseUpdateDownloadProgress(DownloadProgressInfo info)
        {
            OnUpdateDownloadProgress?.Invoke(info);
        }

        /// <summary>
        /// Runs the spawn through the shared spawner's queue and announces its result.
        /// </summary>
        protected async void EnqueueGameObjectSpawn(Func<Task<AddressableSpawnResult>> spawnAction)
        {
            var result = _gameObjectSpawner != null
                ? await _gameObjectSpawner.SpawnAsync(spawnAction)
                : await spawnAction();
            OnAddressableSpawned?.Invoke(result);
        }

        private void SetStatus(ProcessingJob job, WorldObjectStatus status)
        {
            job.Status = status;
            OnJobStatusChanged(job);
        }

        private static bool IsDownloadFinished(ProcessingJob job)
        {
            return job.Status >= WorldObjectStatus.DOWNLOADED || job.Status == WorldObjectStatus.DOWNLOAD_FAILED;
        }
    }
}
