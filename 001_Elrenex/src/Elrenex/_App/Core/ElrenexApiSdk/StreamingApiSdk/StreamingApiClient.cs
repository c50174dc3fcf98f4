/*
 * Each method sends one query or mutation through QueryAsync with its arguments as variables and
 * returns the deserialized reply. There is no caching and no local state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;
using Elrenex.Core.ElrenexApiSdk;

namespace Elrenex._App.Core.ElrenexApiSdk.StreamingApiSdk
{
    /// <summary>The streaming service (GraphQL): start a video stream in a room, its viewer links, a stream's media links, a room's live streams.</summary>
    public class StreamingApiClient : ApiClientBase
    {
        public StreamingApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        /// <summary>
        /// streamName is sent as the optional name variable; the reply carries only success and
        /// message.
        /// </summary>
        public Task<StreamResponse> StartVideoStream(string roomId, string videoId, string streamName)
        {
            return QueryAsync<StreamResponse>("StartVideoStream",
                "mutation StartVideoStream($roomId: ID!, $videoId: ID!, $name: String) { startVideoStream(roomId: $roomId, videoId: $videoId, name: $name) { success message } }",
                new { roomId, videoId, name = streamName });
        }

        /// <summary>
        /// Selects only the HLS link, while GetStreamMediaUrl also asks for a WebRTC link.
        /// </summary>
        public Task<StreamResponse> GetViewerStreamUrl(string roomId, string videoId)
        {
            return QueryAsync<StreamResponse>("ViewerStreamUrl",
                "query ViewerStreamUrl($roomId: ID!, $videoId: ID!) { viewerStreamUrl(roomId: $roomId, videoId: $videoId) { success data { hls } } }",
                new { roomId, videoId });
        }

        public Task<StreamResponse> GetStreamMediaUrl(string streamId)
        {
            return QueryAsync<StreamResponse>("StreamMediaUrl",
                "query StreamMediaUrl($streamId: ID!) { streamMediaUrl(streamId: $streamId) { success data { hls webRtc } } }",
                new { streamId });
        }

        /// <summary>
        /// Returns the room's live streams as id and name only, together with a success flag.
        /// </summary>
        public Task<ListStreamResponse> ListUserStream(string roomId)
        {
            return QueryAsync<ListStreamResponse>("ListUserStream",
                "query ListUserStream($roomId: ID!) { listUserStream(roomId: $roomId) { success liveStreams { id name } } }",
                new { roomId });
        }
    }
}
