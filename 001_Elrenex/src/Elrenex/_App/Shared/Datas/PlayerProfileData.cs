/*
 * Plain public fields named exactly like the JSON keys, so no attributes are needed. user_id and
 * avatar_id are ints here while ProfileData holds them as strings, and friends and groups are
 * counts here but groups is a list in ProfileData.
 */
using System;
using System.Collections.Generic;

namespace Elrenex._App.Shared.Datas
{
    /// <summary>A player profile in the service's snake_case form, as the sample data builds it.</summary>
    [Serializable]
    public class PlayerProfileData
    {
        public int user_id;
        public string name;
        public string nick_name;
        public string bio;
        public string thumbnail;
        public string vr_world_id;
        public int avatar_id;
        public List<string> block_users;
        public List<string> avatar_favorites;
        public List<string> favorites;
        public List<string> interests;
        public bool online;
        public string display_mode;
        public string region;
        public string nation;
        public int likes;
        public int friends;
        public int groups;
        public string created_at;
        public bool is_friend;
        public bool is_block;
    }
}
