/*
 * Defines the row models for a profile grid, all sharing an empty base type. The three header
 * kinds carry no data, while the avatar, world and friend kinds each pair a category name with a
 * list of entries. The friend entry extends the profile model, can be filled from a full profile
 * or from an invite, and reports changes to its selection flag through a callback.
 */
using Elrenex._App.Shared.Datas.ProfileAPI;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    /// <summary>
    /// Has no members, so the header subclasses are told apart only by their type.
    /// </summary>
    public class ProfileGridData
    {
    }

    public class ProfileHeaderGridData : ProfileGridData
    {
    }

    public class ProfileHeaderBlockedGridData : ProfileGridData
    {
    }    

    public class ProfileHeaderBlockedUserGridData : ProfileGridData
    {
    }

    public class ProfileAvatarGridData : ProfileGridData
    {
        public string categoryName;
        public List<AvatarGridData> avatars;
        public ProfileAvatarGridData(string categoryName, List<AvatarGridData> avatars)
        {
            this.categoryName = categoryName;
            this.avatars = avatars;
        }
    }

    public class ProfileWorldGridData : ProfileGridData
    {
        public string categoryName;
        public List<WorldGridData> worlds;
        public ProfileWorldGridData(string categoryName, List<WorldGridData> worlds)
        {
            this.categoryName = categoryName;
            this.worlds = worlds;
        }
    }

    public class ProfileFriendGridData : ProfileGridData
    {
        public string categoryName;
        public List<FriendGridData> friends;

        /// <summary>
        /// Defaults to false; only the three-argument constructor can set it to true.
        /// </summary>
        public bool isOtherProfile;
        public ProfileFriendGridData(string categoryName, List<FriendGridData> friends)
        {
            this.categoryName = categoryName;
            this.friends = friends;
        }

        /// <summary>
        /// A call with just two arguments binds to the two-parameter constructor above, because C#
        /// prefers the overload that needs no default value. Either way, isOtherProfile stays false
        /// unless a third argument of true is passed.
        /// </summary>
        public ProfileFriendGridData(string categoryName, List<FriendGridData> friends, bool isOtherProfile = false)
        {
            this.categoryName = categoryName;
            this.friends = friends;
            this.isOtherProfile = isOtherProfile;
        }
    }

    public class FriendGridData : ProfileData
    {
        public delegate void SelectedChangedDelegate(bool isSelected);
        public SelectedChangedDelegate selectedChanged;
        public string InvitationId { get; set; }
        /// <summary>
        /// When Newtonsoft.Json serializes this property, it reads and writes it under the JSON key
        /// target_id.
        /// </summary>
        [JsonProperty("target_id")]
        public string TargetId { get; set; }
        public string Status { get; set; }
        public FriendGridData()
        {

        }
        /// <summary>
        /// Copies each listed profile field onto the new entry. A null profile returns early and
        /// leaves every field at its default, and InvitationId, TargetId and Status are never set
        /// here.
        /// </summary>
        public FriendGridData(ProfileData profile)
        {
            if (profile == null)
                return;
            
            UserId = profile.UserId;
            NickName = profile.NickName;
            Gender = profile.Gender;
            Nation = profile.Nation;
            Bio = profile.Bio;
            DisplayMode = profile.DisplayMode;
            AvatarId = profile.AvatarId;
            Thumbnail = profile.Thumbnail;
            Birthday = profile.Birthday;
            Likes = profile.Likes;
            Groups = profile.Groups;
            Region = profile.Region;
            Interests = profile.Interests;
            Online = profile.Online;
            VrWorldId = profile.VrWorldId;
            Favorites = profile.Favorites;
            AvatarFavorites = profile.AvatarFavorites;
            Version = profile.Version;
            CreatedAt = profile.CreatedAt;
            UpdatedAt = profile.UpdatedAt;
            IsBlocked = profile.IsBlocked;
            IsFriend = profile.IsFriend;
            FriendCount = profile.FriendCount;
            FollowerCount = profile.FollowerCount;
            FollowingCount = profile.FollowingCount;
            InteractionScore = profile.InteractionScore;
            Relation = profile.Relation;
            RequestStatus = profile.RequestStatus;
            IsVerified = profile.IsVerified;
            RelationStatus = profile.RelationStatus;
            WorldPresence = profile.WorldPresence;
            UserHomeId = profile.UserHomeId;
        }

        /// <summary>
        /// Fills only the invitation id, user id, region, nickname and thumbnail. UserId comes from
        /// the invite's SenderId, and RequestStatus is always set to "pending".
        /// </summary>
        public FriendGridData(InviteData invite)
        {
            if(invite == null)
                return;
            
            InvitationId = invite.InviteId;
            UserId = invite.SenderId;
            RequestStatus = "pending";
            Region = invite.Region;
            NickName = invite.NickName;
            Thumbnail = invite.Thumbnail;
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                // Fires the callback only on a real change: setting true twice invokes it once. If
                // no callback is attached, the null-conditional call skips it.
                if (_selected != value)
                {
                    _selected = value;
                    selectedChanged?.Invoke(_selected);                    
                }
            }
        }
    }
}
