/*
 * Deserialized event fields; the start and end times are typed as DateTime rather than text.
 */
using System;

namespace Elrenex.Service.Event.Types
{
    /// <summary>A world event.</summary>
    public class EventsResponse
    {
        public string id;
        public string name;
        public string description;
        public string thumbnailUrl;
        public string worldId;
        public DateTime startTime;
        public DateTime endTime;
    }
}
