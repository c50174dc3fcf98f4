using System;
using System.Collections.Generic;

namespace Elrenex.Api.User.Types
{
    /// <summary>A world template of the user service (the world a portal leads to).</summary>
    public class WorldTemplate
    {
        public bool? actived { get; set; }
        public DateTime? createdAt { get; set; }
        public string description { get; set; }
        public string fileUrl { get; set; }
        public string id { get; set; }
        public int? limitUser { get; set; }
        public string name { get; set; }
        public int? ownerId { get; set; }
        public int? projectId { get; set; }
        public List<string> tags { get; set; }
        public string thumbnailUrl { get; set; }
        public DateTime? updatedAt { get; set; }
        public string worldType { get; set; }
    }
}
