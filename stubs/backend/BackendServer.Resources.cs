// Stand-in for the platform's backend: resource keys to signed URLs, and the files behind them served from a folder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Elrenex.Backend
{
    public sealed partial class BackendServer
    {
        /// <summary>A resource entry as the clients read it: url, key, version and file metadata.</summary>
        private JsonObject ResourceUrl(JsonObject resource)
        {
            var file = (string)resource["file"] ?? (string)resource["fileName"];
            var url = (string)resource["url"] ?? $"{BaseUrl}/files/{Uri.EscapeDataString(file ?? "")}?signature={Guid.NewGuid():N}";
            return new JsonObject
            {
                ["id"] = resource["id"]?.ToString(), ["key"] = (string)resource["key"], ["version"] = resource["version"]?.ToString(),
                ["url"] = url, ["storageKey"] = file,
                ["metadata"] = new JsonObject
                {
                    ["fileName"] = (string)resource["fileName"] ?? Path.GetFileName(file ?? ""),
                    ["fileSize"] = resource["fileSize"]?.DeepClone() ?? 0, ["mimeType"] = (string)resource["mimeType"] ?? "application/octet-stream"
                }
            };
        }

        private void MapResources()
        {
            _app.MapGet("/resources/{key}", (string key, HttpContext ctx) =>
            {
                string version = ctx.Request.Query["version"];
                lock (Store.Lock)
                {
                    var matches = Store.Resources.Where(r => (string)r["key"] == key).ToList();
                    var resource = matches.FirstOrDefault(r => !string.IsNullOrEmpty(version) && r["version"]?.ToString() == version)
                                   ?? (string.IsNullOrEmpty(version) ? matches.LastOrDefault() : null);
                    if (resource == null)
                        return Json(new JsonObject { ["success"] = false, ["message"] = $"Resource {key} ({version}) not found" }, 404);
                    return Json(new JsonObject { ["success"] = true, ["data"] = ResourceUrl(resource) });
                }
            });
            // GET and HEAD, as a file server answers them: length, type and the file's name (Content-Disposition);
            // a HEAD answer has the headers without the body.
            _app.MapMethods("/files/{**path}", new[] { "GET", "HEAD" }, (string path) =>
            {
                if (string.IsNullOrEmpty(_filesDir)) return Results.NotFound();
                var root = Path.GetFullPath(_filesDir);
                var full = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path)));
                if (!full.StartsWith(root, StringComparison.Ordinal) || !File.Exists(full)) return Results.NotFound();
                if (!new FileExtensionContentTypeProvider().TryGetContentType(full, out var type)) type = "application/octet-stream";
                return Results.File(full, type, Path.GetFileName(full), enableRangeProcessing: true);
            });
        }
    }
}
