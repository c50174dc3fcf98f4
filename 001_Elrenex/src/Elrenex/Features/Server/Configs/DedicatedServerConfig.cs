/*
 * Builds a dedicated server's start-up values once from its command-line arguments through
 * CommandLineUtils.TryGetArg, putting a fallback in place of each value that is missing or cannot
 * be parsed. Because the setters are private, Resolve is the only way to get a filled instance.
 */
using Elrenex.Features.Server.Cmd;

namespace Elrenex.Features.Server.Configs
{
    /// <summary>
    /// What a dedicated server is started with, read from its command line:
    /// -session NAME -region CODE -projectLink URL -userHome true|false -publicIP ADDRESS -port NUMBER.
    /// </summary>
    public class DedicatedServerConfig
    {
        public const ushort DefaultPort = 27015;

        public string SessionName { get; private set; }
        public string Region { get; private set; }
        public string ProjectLink { get; private set; }
        public bool IsUserHome { get; private set; }
        public string PublicIP { get; private set; }
        public ushort Port { get; private set; }

        public static DedicatedServerConfig Resolve()
        {
            // Both -session and -sessionName are accepted for the session name.
            CommandLineUtils.TryGetArg(out string session, "-session", "-sessionName");
            CommandLineUtils.TryGetArg(out string region, "-region");
            CommandLineUtils.TryGetArg(out string projectLink, "-projectLink");
            CommandLineUtils.TryGetArg(out string userHome, "-userHome");
            CommandLineUtils.TryGetArg(out string publicIP, "-publicIP");
            CommandLineUtils.TryGetArg(out string port, "-port");

            // Missing strings become empty, except the public IP, which falls back to 127.0.0.1.
            // IsUserHome is true only when the argument parses as true, in any case. A port that
            // is missing, non-numeric or outside 0..65535 gives 27015; for example, -port 70000
            // falls back to it.
            return new DedicatedServerConfig
            {
                SessionName = session ?? string.Empty,
                Region = region ?? string.Empty,
                ProjectLink = projectLink ?? string.Empty,
                IsUserHome = bool.TryParse(userHome, out bool isUserHome) && isUserHome,
                PublicIP = publicIP ?? "127.0.0.1",
                Port = ushort.TryParse(port, out ushort value) ? value : DefaultPort
            };
        }
    }
}
