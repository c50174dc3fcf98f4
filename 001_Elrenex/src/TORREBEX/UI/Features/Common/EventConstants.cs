/*
 * Event list titles as constant strings, inlined into callers at compile time.
 */
namespace TORREBEX.UI.Features.Common
{
    public static class EventConstants
    {
        public const string POPULAREVENT        = "Popular Events";
        public const string ONGOINGEVENTS       = "Ongoing Events";
        public const string MYFOLLOWEDEVENTS    = "My Followed Events";
    }
}
