namespace Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.JoinWorld
{
    /// <summary>The master server's answer to a join request.</summary>
    public class JoinWorldDto
    {
        public string vrWorldSession;
    }
}
