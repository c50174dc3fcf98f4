using System;

namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>
    /// Represents the response from the device authorization endpoint.
    /// </summary>
    [Serializable]
    public class DeviceAuthResponse
    {
        /// <summary>
        /// Every string may be null. Check device_code and verification_uri before starting the
        /// device login.
        /// </summary>
        public string? device_code;
        public string? user_code;
        public string? verification_uri;
        public string? verification_uri_complete;
        public int expires_in;
    }
}
