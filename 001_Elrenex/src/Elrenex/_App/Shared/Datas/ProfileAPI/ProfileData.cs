/*
 * Adds the profile service's fields to ProfileDataBase, each bound by its explicit JSON name. Keys
 * the payload lacks leave their properties at the defaults: counts read 0, flags read false, and
 * lists and nested objects are null. Dates stay as strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A user profile as the profile service sends it (snake_case JSON).
    /// </summary>
    public class ProfileData : ProfileDataBase
    {
        [JsonProperty("user_id")] public string UserId { get; set; }
        [JsonProperty("bio")] public string Bio { get; set; }
        [JsonProperty("display_mode")] public string DisplayMode { get; set; }
        /// <summary>
        /// A string here, while PlayerProfileData holds avatar_id as an int.
        /// </summary>
        [JsonProperty("avatar_id")] public string AvatarId { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("likes")] public int Likes { get; set; }
        [JsonProperty("groups")] public List<string> Groups { get; set; }
        [JsonProperty("region")] public string Region { get; set; }
        [JsonProperty("interests")] public List<string> Interests { get; set; }
        [JsonProperty("online")] public bool Online { get; set; }
        [JsonProperty("vr_world_id")] public string VrWorldId { get; set; }
        [JsonProperty("favorites")] public List<string> Favorites { get; set; }
        [JsonProperty("avatar_favorites")] public List<string> AvatarFavorites { get; set; }
        /// <summary>
        /// Taken from the payload as it is; this class neither compares nor increments it.
        /// </summary>
        [JsonProperty("version")] public int Version { get; set; }
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
        [JsonProperty("updated_at")] public string UpdatedAt { get; set; }
        /// <summary>
        /// IsBlocked, IsFriend and RequestStatus also appear inside RelationStatus under their own
        /// keys, and nothing here keeps the flat and nested copies equal.
        /// </summary>
        [JsonProperty("is_blocked")] public bool IsBlocked { get; set; }
        [JsonProperty("is_friend")] public bool IsFriend { get; set; }
        [JsonProperty("friend_count")] public int FriendCount { get; set; }
        [JsonProperty("follower_count")] public int FollowerCount { get; set; }
        [JsonProperty("following_count")] public int FollowingCount { get; set; }
        [JsonProperty("interaction_score")] public int InteractionScore { get; set; }
        [JsonProperty("relation")] public string Relation { get; set; }
        [JsonProperty("request_status")] public string RequestStatus { get; set; }
        [JsonProperty("is_verified")] public bool IsVerified { get; set; }
        [JsonProperty("relation_status")] public RelationStatus RelationStatus { get; set; }
        /// <summary>
        /// Null when the payload carries no world_presence object.
        /// </summary>
        [JsonProperty("world_presence")] public WorldPresence WorldPresence { get; set; }
        [JsonProperty("user_home_id")] public string UserHomeId { get; set; }
    }
}
