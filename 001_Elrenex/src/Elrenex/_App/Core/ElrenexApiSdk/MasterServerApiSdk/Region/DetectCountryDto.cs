namespace Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.Region
{
    /// <summary>The country the master server placed the caller in, and its region.</summary>
    public class DetectCountryDto
    {
        public string country;
        public string region;
    }
}
