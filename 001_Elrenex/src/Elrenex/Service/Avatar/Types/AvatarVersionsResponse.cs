using System;
using System.Collections.Generic;

namespace Elrenex.Service.Avatar.Types
{
    /// <summary>An avatar with its versions (prefab and thumbnail per version), as the avatar service sends it.</summary>
    public class AvatarVersionsResponse
    {
        public string id;
        public string name;
        public string description;
        public string ownerId;
        public string gender;
        public string region;
        public string source;
        public List<string> styles;
        public List<string> tags;
        public List<string> types;
        public object extendInfo;
        public double likedCount;
        public double selectedCount;
        public bool @public;
        public bool userLiked;
        public DateTime createdAt;
        public DateTime updatedAt;
        public List<VersionResponse> versions;
    }
}
