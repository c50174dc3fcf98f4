using System;

namespace Elrenex.Api.User.Types
{
    /// <summary>An avatar entry of the user service, as the online-friend lists show it.</summary>
    public class Avatar
    {
        public int id;
        public int userId;
        public string name;
        public string description;
        public string fileUrl;
        public string thumbnailUrl;
        public int gender;
        public bool actived;
        public bool isDefault;
        public bool isFree;
        public int price;
        public int ratePoint;
        public DateTime createdAt;
        public DateTime updatedAt;
    }
}
