namespace Elrenex.Api.Auth.Types
{
    /// <summary>The tokens of a <see cref="UserCredential"/>.</summary>
    public class Credential
    {
        public string accessToken;
        public string refreshToken;
        public string idToken;
    }
}
