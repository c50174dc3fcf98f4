namespace Elrenex.Service.MasterServer
{
    /// <summary>A join answer: the session to start ("worldId_region_n"), or the status and error of the request.</summary>
    public class JoinWorldResult
    {
        public string vrWorldSession;
        public string worldId;
        public string status;
        public string errorCode;
        public string errorMessage;
    }
}
