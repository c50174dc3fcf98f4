/*
 * Checks that TerrainSerializer turns a folder holding a JSON info file and a raw 16-bit heights
 * file into a Unity terrain object. WriteTerrainFolder writes a 3 by 3 heightmap into a fresh temp
 * folder. Deserialize drives the engine loop until the asynchronous build ends. The test then
 * compares the terrain's size, position and sampled heights, and checks that a folder without
 * heights fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Elrenex._App.Features.SERVER.SETUP_OBJECT_SYNC.Scripts.ChildComponent;
using Elrenex.Core.Terrains;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class TerrainTests
    {
        private static string WriteTerrainFolder(bool withHeights)
        {
            // The folder "7" sits under a unique parent, so each call gets an empty folder, and
            // that parent is what HasExistsFolderTerrain is asked about.
            var folder = Path.Combine(Path.GetTempPath(), "elrenex-m-terrains-" + Guid.NewGuid().ToString("N"), "7");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, TerrainSerializer.InfoFileName),
                "{\"heightmapResolution\":3,\"sizeX\":10,\"sizeY\":4,\"sizeZ\":10}");
            if (withHeights)
            {
                // One ushort per sample: 3 × 3 samples × 2 bytes = 18 bytes. All bytes are zero
                // except the middle sample at byte offset (1 × 3 + 1) × 2 = 8.
                var heights = new byte[3 * 3 * 2];
                BitConverter.GetBytes((ushort)65535).CopyTo(heights, (1 * 3 + 1) * 2); // the middle sample at full height
                File.WriteAllBytes(Path.Combine(folder, TerrainSerializer.HeightsFileName), heights);
            }
            return folder;
        }

        private static async Task<GameObject> Deserialize(Vector3 position, string folder, WorldTemplateSyncObjectNetwork runner)
        {
            var task = TerrainSerializer.DeserializeAsync(position, folder, runner);
            // The build runs on the runner's coroutines, which advance as EngineLoop.Tick is
            // called. At most 10 frames of 0.02 s are ticked, and the await then returns the
            // object or rethrows the build's failure.
            for (var frame = 0; frame < 10 && !task.IsCompleted; frame++) EngineLoop.Tick(0.02f);
            return await task;
        }

        // J111: the world terrain is built from its folder on the sync object's coroutines.
        [Fact]
        public async Task TerrainIsBuiltFromItsFolder()
        {
            EngineLoop.Reset();
            var runner = new GameObject("world template").AddComponent<WorldTemplateSyncObjectNetwork>();
            var folder = WriteTerrainFolder(withHeights: true);
            Assert.True(TerrainSerializer.HasExistsFolderTerrain(Path.GetDirectoryName(folder)));
            Assert.False(TerrainSerializer.HasExistsFolderTerrain(folder + "-missing"));

            var terrainObject = await Deserialize(new Vector3(1f, 0f, 2f), folder, runner);

            var terrain = terrainObject.GetComponent<Terrain>();
            Assert.Equal(new Vector3(10f, 4f, 10f), terrain.terrainData.size);
            Assert.Equal(new Vector3(1f, 0f, 2f), terrainObject.transform.position);
            // The middle sample lies at the terrain's centre, (10 / 2, 10 / 2) from (1, 0, 2), so
            // at world (6, 0, 7), and 65535 maps to the full sizeY of 4. The corner at the
            // object's position samples 0.
            Assert.Equal(4f, terrain.SampleHeight(new Vector3(6f, 0f, 7f)), 3);
            Assert.Equal(0f, terrain.SampleHeight(new Vector3(1f, 0f, 2f)), 3);

            // A folder without its heights fails the task instead of building a flat terrain.
            await Assert.ThrowsAsync<FileNotFoundException>(() => Deserialize(Vector3.zero, WriteTerrainFolder(withHeights: false), runner));
        }
    }
}
