/*
 * Plain data holder for a forgot-password outcome: a message, a success flag and an error message.
 */
namespace RENLELOR.Features.Login
{
    public class ForgotPasswordResult
    {
        public string Message { get; set; }
        public bool Success { get; set;}
        public string ErrorMessage { get; set; }
    }
}
