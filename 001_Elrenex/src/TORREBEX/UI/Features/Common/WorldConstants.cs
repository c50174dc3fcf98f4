/*
 * World list category titles as constant strings.
 */
namespace TORREBEX.UI.Features.Common
{
    public static class WorldConstants
    {
        
        /// <summary>
        /// Consts are inlined into callers at compile time, so changing a title needs callers
        /// rebuilt.
        /// </summary>
        public const string CREATED_WORLD = "Created Worlds";        
        public const string RECOMMENDED_WORLD = "Recommended For You";        
        public const string RECENTLY_WORLD = "Recently Join Worlds";        
        public const string TOPTRENDING_WORLD = "Top trending";
        public const string POPULAR_WORLD = "Popular Worlds";        
        public const string FAVORITE_WORLD = "Favorite Worlds";

    }

}
