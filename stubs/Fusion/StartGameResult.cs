// Stand-in for Fusion's StartGameResult.
namespace Fusion
{
    public class StartGameResult
    {
        public bool Ok => ShutdownReason == ShutdownReason.Ok;
        public ShutdownReason ShutdownReason;
        public string ErrorMessage;
        public string StackTrace;
    }
}
