namespace Elrenex.Api.Id.Types
{
    /// <summary>An account as the identity service returns it.</summary>
    public class UserResponse
    {
        public string id;
        public string email;
        public string firstName;
        public string lastName;
        public string gender;
    }
}
