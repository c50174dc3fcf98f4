namespace Elrenex.Api.Id.Types
{
    /// <summary>The sign-up form sent to the identity service.</summary>
    public class CreateUser
    {
        public string email;
        public string firstName;
        public string lastName;
        public string gender;
        public string password;
    }
}
