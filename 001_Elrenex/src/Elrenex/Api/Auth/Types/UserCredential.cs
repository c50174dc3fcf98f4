namespace Elrenex.Api.Auth.Types
{
    /// <summary>What ElrenexApi.HandleLoginResponse hands to listeners after a sign-in.</summary>
    public class UserCredential
    {
        public string userId;
        public Credential credential;
    }
}
