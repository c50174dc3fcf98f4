using System.Collections.Generic;
using Elrenex._App.Features.SkiinedMeshGPUI;
using Elrenex.Tests.U;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class SkinnedMeshDemoTests
    {
        // J113: the skinned-mesh demo's own example (no host scene holds it; its header: the spawner on an object of a test
        // scene with a "Floor" that has a BoxCollider) puts the Resources avatar where the spawner stands and hands it to
        // the animation composer with a spawn point on the floor's top face, inside the edge padding.
        [Fact]
        public void DemoSpawnerHandsTheAvatarAndAFloorPointToTheComposer()
        {
            EngineLoop.Reset();
            new GameObject("Floor").AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
            var spawner = new GameObject("Demo").AddComponent<DemoRPMAvatarSpawner>();
            spawner.transform.position = new Vector3(1f, 2f, 3f);
            EngineLoop.Tick();

            var composer = Object.FindAnyObjectByType<GPUInstanceAnimComposer>();
            Assert.Equal("RPMDefaultPreviewModel", composer.name);
            Assert.Equal(spawner.transform.position, composer.transform.position);
            var point = Assert.Single(UiFixture.Field<List<Vector3>>(composer, "spawnPositions"));
            Assert.Equal(0.55f, point.y, 3);
            Assert.InRange(point.x, -4.4f, 4.4f);
            Assert.InRange(point.z, -4.4f, 4.4f);
        }
    }
}
