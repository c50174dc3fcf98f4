/*
 * Asks the creator service's GraphQL endpoint for a media resource's signed URL, passing the id as
 * a non-null Int variable through QueryAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;

namespace Elrenex.Api.Creator
{
    /// <summary>The tenant (creator) service: signed URLs of media resources.</summary>
    public class CreatorApiClient : ApiClientBase
    {
        public CreatorApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<string> GetResourceSignedUrl(int resourceId)
        {
            // The root field is a bare string, so QueryAsync returns it as is, or null when the
            // service answers null.
            return QueryAsync<string>("GetResourceSignedUrl",
                "query GetResourceSignedUrl($id: Int!) { resourceSignedUrl(id: $id) }",
                new { id = resourceId });
        }
    }
}
