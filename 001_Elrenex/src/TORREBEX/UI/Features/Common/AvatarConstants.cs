/*
 * Display titles for avatar list categories, kept as constant strings.
 */
using UnityEngine;

namespace TORREBEX.UI.Features.Common
{
    public static class AvatarConstants
    {
        
        /// <summary>
        /// Const values are inlined into callers at compile time, so changing a title requires
        /// rebuilding those callers.
        /// </summary>
        public const string AVATARTOPTREND      = "Top Trending";        
        public const string AVATARPOPULAR       = "Populars";
        public const string AVATARNEWST         = "Newest Avatars";
        public const string MYAVATAR            = "Created Avatars";
        public const string AVATARFAVORITE      = "Favorite Avatars";
        public const string AVATARRECENTLY      = "Recently Avatars";
    }
}
