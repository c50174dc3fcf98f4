namespace Elrenex.Api.AuthService
{
    /// <summary>The auth service slot of ElrenexApi; the sign-in calls themselves are on ElrenexApi.</summary>
    public class AuthService
    {
    }
}
