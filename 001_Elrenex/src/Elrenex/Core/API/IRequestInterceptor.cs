using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Elrenex.Core.API
{
    /// <summary>Runs on every request of an API client before it is sent, for example to add headers.</summary>
    public interface IRequestInterceptor
    {
        Task InterceptAsync(UnityWebRequest request);
    }
}
