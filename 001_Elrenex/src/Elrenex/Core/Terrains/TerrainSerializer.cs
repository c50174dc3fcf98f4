using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Elrenex.Core.Coroutine;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Terrains
{
    /// <summary>
    /// Builds a world's terrain from its folder: terrain.json gives the heightmap resolution and
    /// the size, heights.raw holds resolution x resolution little-endian 16-bit heights, row by
    /// row from the terrain's back edge z = 0.
    /// </summary>
    public static class TerrainSerializer
    {
        public const string InfoFileName = "terrain.json";
        public const string HeightsFileName = "heights.raw";

        [Serializable]
        public class TerrainInfo
        {
            public int heightmapResolution;
            public float sizeX;
            public float sizeY;
            public float sizeZ;
        }

        /// <summary>
        /// True when the folder exists and holds at least one terrain.
        /// </summary>
        public static bool HasExistsFolderTerrain(string folderPath)
        {
            return !string.IsNullOrEmpty(folderPath)
                   && Directory.Exists(folderPath)
                   && Directory.GetFileSystemEntries(folderPath).Length > 0;
        }

        /// <summary>
        /// Reads the folder on the runner's coroutines and returns the terrain object placed at the
        /// position. A missing or broken file fails the task.
        /// </summary>
        public static Task<GameObject> DeserializeAsync(Vector3 position, string folderPath, ICoroutineRunner runner)
        {
            var completion = new TaskCompletionSource<GameObject>();
            runner.StartCoroutine(Deserialize(position, folderPath, completion));
            return completion.Task;
        }

        private static IEnumerator Deserialize(Vector3 position, string folderPath, TaskCompletionSource<GameObject> completion)
        {
            TerrainInfo info;
            byte[] rawHeights;
            try
            {
                info = JsonConvert.DeserializeObject<TerrainInfo>(File.ReadAllText(Path.Combine(folderPath, InfoFileName)));
                rawHeights = File.ReadAllBytes(Path.Combine(folderPath, HeightsFileName));
                var resolution = info?.heightmapResolution ?? 0;
                if (resolution < 2 || rawHeights.Length < resolution * resolution * 2)
                    throw new InvalidDataException($"Terrain data in '{folderPath}' does not match resolution {resolution}.");
            }
            catch (Exception e)
            {
                completion.TrySetException(e);
                yield break;
            }

            // The file is read first, the terrain is built on the next frame.
            yield return null;

            var size = info.heightmapResolution;
            var heights = new float[size, size];
            for (var z = 0; z < size; z++)
            for (var x = 0; x < size; x++)
                heights[z, x] = BitConverter.ToUInt16(rawHeights, (z * size + x) * 2) / 65535f;

            var terrainData = new TerrainData { heightmapResolution = size };
            terrainData.size = new Vector3(info.sizeX, info.sizeY, info.sizeZ);
            terrainData.SetHeights(0, 0, heights);

            var terrain = Terrain.CreateTerrainGameObject(terrainData);
            terrain.name = "Terrain";
            terrain.transform.position = position;
            completion.TrySetResult(terrain);
        }
    }
}
