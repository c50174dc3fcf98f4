using System;
using System.Threading.Tasks;
using Elrenex.Core.API;
using UnityEngine.Networking;

namespace Elrenex.Service.File
{
    /// <summary>The resources service: the signed download URL of a resource key and version.</summary>
    public class ResourcesApiService : ApiClientBase
    {
        public ResourcesApiService(Uri endpoint) : base(endpoint) { }

        /// <summary>The URL and file metadata, or null when the resource is unknown.</summary>
        public async Task<ResourceUrlData> GetResourceUrl(string key, string version)
        {
            var path = $"/{UnityWebRequest.EscapeURL(key ?? string.Empty)}?version={UnityWebRequest.EscapeURL(version ?? string.Empty)}";
            var response = await SendJsonAsync<ResourceUrlResponse>(UnityWebRequest.kHttpVerbGET, path);
            return response != null && response.success ? response.data : null;
        }
    }
}
