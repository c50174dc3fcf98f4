using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Shared.Utils
{
    /// <summary>
    /// Helpers shared by client and server: session names, resource save folders, the world
    /// package (download, unzip, read its JSON files), colours written as text, and mesh merging.
    /// </summary>
    public static class GlobalHelper
    {
        /// <summary>Folder the last world package was extracted to.</summary>
        private static string _lastExtractPath;

        public static bool IsEditor() => Application.isEditor;

        /// <summary>The world id of a session name "worldId_region_n": the text before the first underscore.</summary>
        public static string GetWorldId(string sessionName)
        {
            if (string.IsNullOrEmpty(sessionName)) return string.Empty;
            int separator = sessionName.IndexOf('_');
            return separator < 0 ? sessionName : sessionName.Substring(0, separator);
        }

        /// <summary>The folder a resource's files are kept in: persistentDataPath/Resources/key[/version].</summary>
        public static Task<string> GetSavePath(string key, string version = "")
        {
            var path = Path.Combine(Application.persistentDataPath, "Resources", key ?? string.Empty);
            if (!string.IsNullOrEmpty(version)) path = Path.Combine(path, version);
            Directory.CreateDirectory(path);
            return Task.FromResult(path);
        }

        public static void DeleteFileOrDirectory(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            if (File.Exists(path)) File.Delete(path);
            else if (Directory.Exists(path)) Directory.Delete(path, true);
        }

        public static void UnZip(string zipPath, string extractPath)
        {
            Directory.CreateDirectory(extractPath);
            ZipFile.ExtractToDirectory(zipPath, extractPath, true);
        }

        /// <summary>
        /// Downloads the world package to persistentDataPath/Downloads/worldId.zip and extracts it
        /// to the folder of the same name, which becomes the server's asset path.
        /// </summary>
        public static async Task DownloadLayoutModelZip(string url, string worldId)
        {
            var downloads = Path.Combine(Application.persistentDataPath, "Downloads");
            var zipPath = Path.Combine(downloads, $"{worldId}.zip");
            var extractPath = Path.Combine(downloads, worldId);
            DeleteFileOrDirectory(zipPath);
            DeleteFileOrDirectory(extractPath);
            Directory.CreateDirectory(downloads);

            using (var request = UnityWebRequest.Get(url))
            {
                request.downloadHandler = new DownloadHandlerFile(zipPath);
                await Core.API.WebRequestHelper.SendRequestAsync(request);
                if (request.result != UnityWebRequest.Result.Success)
                {
                    throw new IOException($"Download of the world package failed: {request.error} ({url})");
                }
            }

            UnZip(zipPath, extractPath);
            _lastExtractPath = extractPath;
            Constant.ASSET_PATH_SERVER = extractPath;
        }

        /// <summary>Text of a file of the extracted world package, searched in all its folders; null when missing.</summary>
        public static async Task<string> ReadJsonAfterExtractAsync(string fileName)
        {
            var root = _lastExtractPath ?? Constant.ASSET_PATH_SERVER;
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return null;
            var file = Directory.EnumerateFiles(root, fileName, SearchOption.AllDirectories).FirstOrDefault();
            return file == null ? null : await File.ReadAllTextAsync(file);
        }

        /// <summary>Reads "#RRGGBB", "#RRGGBBAA", "RGBA(r, g, b, a)" or "r,g,b[,a]" (0-1 or 0-255); white when unreadable.</summary>
        public static Color ConvertStringToColor(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Color.white;
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) &&
                    uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                {
                    if (hex.Length == 6) value = (value << 8) | 0xFF;
                    return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
                }
                return Color.white;
            }

            var start = text.IndexOf('(');
            if (start >= 0) text = text.Substring(start + 1).TrimEnd(')');
            var parts = text.Split(',').Select(p => float.TryParse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? (float?)f : null).ToList();
            if (parts.Count < 3 || parts.Any(p => p == null)) return Color.white;
            bool bytes = parts.Any(p => p > 1f);
            float Scale(float v) => bytes ? v / 255f : v;
            return new Color(Scale(parts[0].Value), Scale(parts[1].Value), Scale(parts[2].Value), parts.Count > 3 ? Scale(parts[3].Value) : 1f);
        }

        /// <summary>
        /// Merges the meshes of the filters into one mesh in world space, with the materials of
        /// their renderers in the same order.
        /// </summary>
        public static (Mesh, Material[]) MeshCombiner(MeshFilter[] meshFilters)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var materials = new List<Material>();
            foreach (var filter in meshFilters ?? Array.Empty<MeshFilter>())
            {
                var mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) continue;
                int offset = vertices.Count;
                var toWorld = filter.transform.localToWorldMatrix;
                vertices.AddRange(mesh.vertices.Select(v => toWorld.MultiplyPoint3x4(v)));
                triangles.AddRange(mesh.triangles.Select(t => t + offset));
                var renderer = filter.GetComponent<MeshRenderer>();
                if (renderer != null) materials.AddRange(renderer.sharedMaterials);
            }

            var combined = new Mesh { name = "CombinedMesh" };
            combined.vertices = vertices.ToArray();
            combined.triangles = triangles.ToArray();
            combined.RecalculateNormals();
            return (combined, materials.ToArray());
        }
        /// <summary>
        /// Bakes every skinned mesh under the root in its current pose and merges them into one
        /// mesh in world space, handed to onCombined (not called when there is none).
        /// </summary>
        public static void CombineMeshesBySkinnedMeshRenderer(GameObject root, Action<Mesh> onCombined)
        {
            if (root == null) return;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (var skinned in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (skinned.sharedMesh == null) continue;
                var baked = new Mesh();
                skinned.BakeMesh(baked);
                int offset = vertices.Count;
                var toWorld = skinned.transform.localToWorldMatrix;
                vertices.AddRange(baked.vertices.Select(v => toWorld.MultiplyPoint3x4(v)));
                triangles.AddRange(skinned.sharedMesh.triangles.Select(t => t + offset));
            }
            if (vertices.Count == 0) return;
            var combined = new Mesh { name = "CombinedSkinnedMesh" };
            combined.vertices = vertices.ToArray();
            combined.triangles = triangles.ToArray();
            combined.RecalculateNormals();
            onCombined?.Invoke(combined);
        }
    }
}
