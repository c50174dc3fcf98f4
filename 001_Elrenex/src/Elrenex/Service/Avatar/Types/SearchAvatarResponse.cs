/*
 * Shape of one search result, matching the search query's selection. The @ prefix lets the C#
 * field be named public, the same as the JSON key.
 */
using System.Collections.Generic;

namespace Elrenex.Service.Avatar.Types
{
    /// <summary>An avatar as the search returns it (dates as text).</summary>
    public class SearchAvatarResponse
    {
        public string id;
        public string name;
        public string description;
        public string ownerId;
        public string gender;
        public List<string> styles;
        public List<string> tags;
        public List<string> types;
        public bool @public;
        public string updatedAt;
        public List<VersionResponse> versions;
    }
}
