/*
 * Drives ProcessingManagerForComponent with a hand-ticked EngineLoop. OnLoadedAll must fire once,
 * and SetupCompletionTask complete, only after every tracked object is Completed, LOADED or
 * DOWNLOAD_FAILED. ResetSetupStatus must then clear both the flag and the task.
 */
using System;
using Elrenex.Core.GameState;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.D
{
    [Collection("D")]
    public sealed class GameStateTests
    {
        // J35: the world is announced ready once, when every tracked object is set up or failed.
        [Fact]
        public void ComponentSetupIsAnnouncedOnceWhenEveryObjectIsDone()
        {
            EngineLoop.Reset();
            var manager = new GameObject("components").AddComponent<ProcessingManagerForComponent>();
            // OnLoadedAll and SetupCompletionTask are static, so the test clears the manager first
            // and removes its handler in finally.
            manager.ClearAll();
            var announced = 0;
            Action onDone = () => announced++;
            ProcessingManagerForComponent.OnLoadedAll += onDone;
            // Frames of a 60th of a second: 90 of them are 1.5 s, past the manager's settle time.
            void Frames(int count, Func<bool> done = null)
            {
                // Stops early once done returns true; when done is null, the null result is not
                // equal to true, so all count frames run.
                for (var i = 0; i < count && done?.Invoke() != true; i++) EngineLoop.Tick(1f / 60f);
            }
            try
            {
                manager.UpdateStatus("1", "tree", WorldObjectStatus.ComponentCreated);
                manager.UpdateStatus("venue", "env", WorldObjectStatus.DOWNLOADING);
                manager.UpdateStatus("1", "tree", WorldObjectStatus.Completed);
                Frames(90);
                // One object is done but the other is still downloading, so 1.5 s of frames pass
                // with nothing announced.
                Assert.Equal(0, announced);
                Assert.False(ProcessingManagerForComponent.SetupCompletionTask.IsCompleted);

                manager.UpdateStatus("venue", "env", WorldObjectStatus.DOWNLOAD_FAILED);
                // A failed download counts as done; up to 600 frames (10 s) are allowed for the
                // task to complete.
                Frames(600, () => ProcessingManagerForComponent.SetupCompletionTask.IsCompleted);
                Assert.True(ProcessingManagerForComponent.SetupCompletionTask.IsCompleted);
                manager.UpdateJobStatus("1", "tree", WorldObjectStatus.LOADED);
                // A later status change after completion does not raise the event again; the count
                // stays at one.
                Frames(90);
                Assert.Equal(1, announced);
                Assert.True(manager.SetupCompleted);

                // After the reset, the static task is no longer complete, so a new setup round can
                // be awaited.
                manager.ResetSetupStatus();
                Assert.False(manager.SetupCompleted);
                Assert.False(ProcessingManagerForComponent.SetupCompletionTask.IsCompleted);
            }
            finally
            {
                ProcessingManagerForComponent.OnLoadedAll -= onDone;
            }
        }
    }
}
