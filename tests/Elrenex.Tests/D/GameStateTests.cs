using System;
using System.Threading.Tasks;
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
        public async Task ComponentSetupIsAnnouncedOnceWhenEveryObjectIsDone()
        {
            var manager = new GameObject("components").AddComponent<ProcessingManagerForComponent>();
            manager.ClearAll();
            var announced = 0;
            Action onDone = () => announced++;
            ProcessingManagerForComponent.OnLoadedAll += onDone;
            try
            {
                manager.UpdateStatus("1", "tree", WorldObjectStatus.ComponentCreated);
                manager.UpdateStatus("venue", "env", WorldObjectStatus.DOWNLOADING);
                manager.UpdateStatus("1", "tree", WorldObjectStatus.Completed);
                await Task.Delay(1500);
                Assert.Equal(0, announced);
                Assert.False(ProcessingManagerForComponent.SetupCompletionTask.IsCompleted);

                manager.UpdateStatus("venue", "env", WorldObjectStatus.DOWNLOAD_FAILED);
                await ProcessingManagerForComponent.SetupCompletionTask.WaitAsync(TimeSpan.FromSeconds(5));
                manager.UpdateJobStatus("1", "tree", WorldObjectStatus.LOADED);
                await Task.Delay(1500);
                Assert.Equal(1, announced);
                Assert.True(manager.SetupCompleted);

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
