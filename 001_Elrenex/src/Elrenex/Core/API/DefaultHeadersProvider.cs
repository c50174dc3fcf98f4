/*
 * Lets a caller declare headers once with initializer syntax, as in new DefaultHeadersProvider { {
 * "X-Name", value } }, and applies them to each request in the order they were added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Elrenex.Core.API
{
    /// <summary>Adds a fixed set of headers (filled with collection-initializer Add) to every request; empty values are skipped.</summary>
    public class DefaultHeadersProvider : IRequestInterceptor, IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Duplicate names are kept rather than merged, and null values are accepted here but
        /// skipped when applied.
        /// </summary>
        public void Add(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public Task InterceptAsync(UnityWebRequest request)
        {
            foreach (var header in _headers)
            {
                // A null or empty value leaves the header off the request instead of sending it
                // blank.
                if (!string.IsNullOrEmpty(header.Value))
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            return Task.CompletedTask;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _headers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
