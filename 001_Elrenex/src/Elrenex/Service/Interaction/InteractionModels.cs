/*
 * Data classes that Newtonsoft.Json maps to and from snake_case JSON keys for likes, per-entity
 * like status and stats, and cursor-paged lists. Each property binds to one key through
 * JsonProperty, and the classes hold no logic except WorldStats, which reads total_playtime
 * through a private long property and clamps it into its int property. The paged types pair a Data
 * list with NextCursor and HasMore, so a caller reads a page and requests the next one with the
 * returned cursor while HasMore is true.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Service.Interaction
{
    public class LikeResponse
    {
        [JsonProperty("user_id")]    public string UserId     { get; set; }
        [JsonProperty("entity_type")]public string EntityType { get; set; }
        [JsonProperty("entity_id")]  public string EntityId   { get; set; }
        [JsonProperty("liked_at")]   public string LikedAt    { get; set; }
        [JsonProperty("region")]     public string Region     { get; set; }
    }

    public class EntityLikeStatus
    {
        [JsonProperty("entity_id")] public string EntityId {get; set;}
        /// <summary>
        /// Stays false when the key is absent from the JSON, so a missing flag reads as not liked.
        /// </summary>
        [JsonProperty("is_liked")] public bool IsLiked {get; set;}
    }

    public class AvatarStats
    {
        [JsonProperty("avatar_id")]          public string Id               { get; set; }
        [JsonProperty("name")]               public string Name             { get; set; }
        [JsonProperty("is_liked")]           public bool IsLiked            { get; set; }
        [JsonProperty("total_likes")]        public int TotalLikes          { get; set; }
        [JsonProperty("unique_users_count")] public int UniqueUsersCount    { get; set; }
        [JsonProperty("current_users_count")]public int CurrentUsersCount   { get; set; }
        [JsonProperty("total_equips_count")] public int TotalEquipsCount    { get; set; }
    }

    public class WorldStats
    {
        [JsonProperty("world_id")]      public string Id            { get; set; }
        [JsonProperty("name")]          public string Name          { get; set; }
        [JsonProperty("thumbnail")]     public string ThumbnailUrl  { get; set; }
        [JsonProperty("is_liked")]      public bool IsLiked         { get; set; }
        [JsonProperty("total_likes")]   public int TotalLikes       { get; set; }
        [JsonProperty("total_joined")]  public int TotalJoined      { get; set; }
        /// <summary>
        /// Declared int here, while WorldSocial.TotalPlaytime is long for the same "total_playtime"
        /// key; the value is read as long and values beyond the Int32 range are capped to fit this
        /// type.
        /// </summary>
        [JsonIgnore]                    public int TotalPlaytime    { get; set; }
        /// <summary>
        /// Newtonsoft reads and writes this private property because it carries JsonProperty. On
        /// read, the long is clamped before the cast so the cast cannot wrap: 3000000000 becomes
        /// 2147483647, and -3000000000 becomes -2147483648.
        /// </summary>
        [JsonProperty("total_playtime")]private long TotalPlaytimeValue
        {
            // Widens the stored int back to long for writing, so a clamped value is written as the
            // capped number, not the number that was read.
            get { return TotalPlaytime; }
            set { TotalPlaytime = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value)); }
        }
        [JsonProperty("total_invited")] public int TotalInvited     { get; set; }
        [JsonProperty("joined_at")]     public string JoinedAt      { get; set; }
    }

    public class EntityLikeCount
    {
        [JsonProperty("entity_type")] public string EntityType { get; set; }
        [JsonProperty("entity_id")]   public string EntityId   { get; set; }
        [JsonProperty("total_likes")] public int    TotalLikes { get; set; }
    }

    public class PagedResponse<T>
    {
        /// <summary>
        /// Left null when the "data" key is missing, so check it before iterating.
        /// </summary>
        [JsonProperty("data")]        public List<T> Data      { get; set; }
        /// <summary>
        /// Cursor to send for the next page; only meaningful while HasMore is true.
        /// </summary>
        [JsonProperty("next_cursor")] public string  NextCursor { get; set; }
        [JsonProperty("has_more")]    public bool    HasMore    { get; set; }
    }

    /// <summary>
    /// No JsonProperty attributes here, so Newtonsoft matches keys by property name
    /// (case-insensitively when reading) instead of by snake_case keys.
    /// </summary>
    public class PagedEntityLikes
    {
        public List<LikeItem> Items   { get; set; }
        public bool           HasMore { get; set; }
        public int            Total   { get; set; }
    }

    /// <summary>
    /// Same keys as LikeResponse plus nick_name and thumbnail, so one like record also carries the
    /// liker's display data.
    /// </summary>
    public class LikeItem
    {
        [JsonProperty("user_id")]     public string UserId     { get; set; }
        [JsonProperty("entity_type")] public string EntityType { get; set; }
        [JsonProperty("entity_id")]   public string EntityId   { get; set; }
        [JsonProperty("liked_at")]    public string LikedAt    { get; set; }
        [JsonProperty("region")]      public string Region     { get; set; }
        [JsonProperty("nick_name")] public string NickName { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
    }
    
    [Serializable]
    public class AvatarSocialPageListData
    {
        [JsonProperty("data")] public List<AvatarSocial> Data { get; set; }
    }

    [Serializable]
    public class WorldSocialPageListData
    {
        [JsonProperty("data")] public List<WorldSocial> Data { get; set; }
    }
    
    /// <summary>
    /// Same keys as AvatarStats plus thumbnail; the id is exposed as AvatarId rather than Id.
    /// </summary>
    public class AvatarSocial
    {

        [JsonProperty("avatar_id")]
        public string AvatarId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("is_liked")]
        public bool IsLiked { get; set; }

        [JsonProperty("total_likes")]
        public int TotalLikes { get; set; }

        [JsonProperty("unique_users_count")]
        public int UniqueUsersCount { get; set; }

        [JsonProperty("current_users_count")]
        public int CurrentUsersCount { get; set; }

        [JsonProperty("total_equips_count")]
        public int TotalEquipsCount { get; set; }
    }
    
    /// <summary>
    /// Same keys as WorldStats, but TotalPlaytime is a long here, so large playtime values are kept
    /// whole instead of being capped.
    /// </summary>
    public class WorldSocial
    {
        [JsonProperty("world_id")]
        public string WorldId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("is_liked")]
        public bool IsLiked { get; set; }

        [JsonProperty("total_likes")]
        public int TotalLikes { get; set; }

        [JsonProperty("total_joined")]
        public int TotalJoined { get; set; }

        [JsonProperty("total_playtime")]
        public long TotalPlaytime { get; set; }

        [JsonProperty("total_invited")]
        public int TotalInvited { get; set; }

        [JsonProperty("joined_at")]
        public string JoinedAt { get; set; }
    }

    /// <summary>
    /// Same shape as PagedResponse&lt;LikedAvatarEntityItem&gt;, with data, next_cursor and
    /// has_more mapped the same way.
    /// </summary>
    public class PagedAvatarEntityLikes
    {
        [JsonProperty("data")]
        public List<LikedAvatarEntityItem> Data { get; set; }

        [JsonProperty("next_cursor")]
        public string NextCursor { get; set; }

        [JsonProperty("has_more")]
        public bool HasMore { get; set; }
    }

    /// <summary>
    /// Key set identical to AvatarSocial, so the same avatar JSON fills either class.
    /// </summary>
    public class LikedAvatarEntityItem
    {
        [JsonProperty("avatar_id")]
        public string AvatarId { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("is_liked")]
        public bool IsLiked { get; set; }
        

        [JsonProperty("total_likes")]
        public int TotalLikes { get; set; }

        [JsonProperty("unique_users_count")]
        public int UniqueUsersCount { get; set; }

        [JsonProperty("current_users_count")]
        public int CurrentUsersCount { get; set; }

        [JsonProperty("total_equips_count")]
        public int TotalEquipsCount { get; set; }
    }
}
