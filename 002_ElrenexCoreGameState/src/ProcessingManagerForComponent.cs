using System;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace Elrenex.Core.GameState
{
    /// <summary>
    /// Tracks the setup status of every world object and announces once, when all of them are set
    /// up or failed, that the world is ready.
    /// </summary>
    public class ProcessingManagerForComponent : ProcessingManager
    {
        /// <summary>
        /// Objects are reported one after another as their downloads end, so the check waits this
        /// long (in frames' unscaled time) after the last change before it decides that every object is in.
        /// </summary>
        private const int SettleDelayMilliseconds = 1000;

        private static TaskCompletionSource<bool> _setupCompletion = NewSetupCompletion();
        private int _checkVersion;

        public static event Action OnAllComponentSetupDone;
        public static event Action OnLoadedAll
        {
            add => OnAllComponentSetupDone += value;
            remove => OnAllComponentSetupDone -= value;
        }

        /// <summary>
        /// Completes when the current setup is done; ResetSetupStatus starts a new one.
        /// </summary>
        public static Task SetupCompletionTask => _setupCompletion.Task;
        public bool SetupCompleted { get; private set; }

        public void UpdateStatus(string objectId, string key, WorldObjectStatus status)
        {
            UpdateJobStatus(objectId, key, status);
        }

        public void RemoveObject(string objectId)
        {
            if (jobsById.TryRemove(objectId, out _))
                ScheduleSetupCheck();
        }

        public void ResetSetupStatus()
        {
            SetupCompleted = false;
            if (_setupCompletion.Task.IsCompleted)
                _setupCompletion = NewSetupCompletion();
        }

        public override void ClearAll()
        {
            base.ClearAll();
            ResetSetupStatus();
        }

        protected override void OnJobStatusChanged(ProcessingJob job)
        {
            ScheduleSetupCheck();
        }

        private async void ScheduleSetupCheck()
        {
            var version = ++_checkVersion;
            await UniTask.Delay(SettleDelayMilliseconds, ignoreTimeScale: true);
            if (version != _checkVersion || SetupCompleted || !AllObjectsSetUp())
                return;

            CompleteSetup();
        }

        /// <summary>
        /// Also called once a room with nothing to download is built: no object will report a status.
        /// </summary>
        public void CompleteSetup()
        {
            if (SetupCompleted)
                return;

            SetupCompleted = true;
            _setupCompletion.TrySetResult(true);
            SceneTransitionFlowLogger.Log("Component", "AllComponentSetupDone", $"objects={jobsById.Count}");
            OnAllComponentSetupDone?.Invoke();
        }

        private bool AllObjectsSetUp()
        {
            var jobs = jobsById.Values.ToArray();
            return jobs.Length > 0 && jobs.All(job => job.Status >= WorldObjectStatus.SETUP_DONE
                || job.Status == WorldObjectStatus.DOWNLOAD_FAILED || job.Status == WorldObjectStatus.SPAWN_FAILED);
        }

        private static TaskCompletionSource<bool> NewSetupCompletion()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
