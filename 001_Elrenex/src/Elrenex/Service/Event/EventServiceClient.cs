/*
 * Fetches one world event by id through QueryAsync, with no caching, so each call sends a request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;
using Elrenex.Service.Event.Types;

namespace Elrenex.Service.Event
{
    /// <summary>The world-events service (GraphQL).</summary>
    public class EventServiceClient : ApiClientBase
    {
        public EventServiceClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        /// <summary>
        /// The query selects exactly the fields that EventsResponse declares. Whatever QueryAsync
        /// yields, null included, is returned unchanged.
        /// </summary>
        public Task<EventsResponse> GetEventAsync(string eventId)
        {
            return QueryAsync<EventsResponse>("GetEvent",
                "query GetEvent($id: ID!) { event(id: $id) { id name description thumbnailUrl worldId startTime endTime } }",
                new { id = eventId });
        }
    }
}
