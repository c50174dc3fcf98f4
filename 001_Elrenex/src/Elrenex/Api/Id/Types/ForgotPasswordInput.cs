namespace Elrenex.Api.Id.Types
{
    /// <summary>The account whose password reset is requested.</summary>
    public class ForgotPasswordInput
    {
        public string email;
    }
}
