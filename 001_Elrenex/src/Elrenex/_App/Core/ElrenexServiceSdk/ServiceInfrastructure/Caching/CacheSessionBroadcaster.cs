using System;

namespace Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching
{
    /// <summary>
    /// Tells every service cache which user is signed in, so each user gets a separate cache scope.
    /// ElrenexApi.SetToken raises it with the token's subject.
    /// </summary>
    public static class CacheSessionBroadcaster
    {
        public static event Action<string> OnUserSessionChanged;

        public static string CurrentUserId { get; private set; }

        public static void NotifySessionChanged(string userId)
        {
            CurrentUserId = userId;
            OnUserSessionChanged?.Invoke(userId);
        }
    }
}
