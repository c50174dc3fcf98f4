using System;

namespace Elrenex.Host
{
    /// <summary>
    /// Where the scene's network settings point: the backend on this machine, from --backend or ELRENEX_BACKEND, and
    /// the default (home) world, from --world or ELRENEX_WORLD, and whether the client is a bot's (--bot).
    /// </summary>
    public sealed class HostSettings
    {
        public string Backend = "http://127.0.0.1:5080";
        public string DefaultWorld = "";
        public bool Bot;

        public static HostSettings From(string[] args)
        {
            var s = new HostSettings();
            var url = Program.Option(args, "--backend") ?? Environment.GetEnvironmentVariable("ELRENEX_BACKEND");
            if (!string.IsNullOrEmpty(url)) s.Backend = url.TrimEnd('/');
            s.DefaultWorld = Program.Option(args, "--world") ?? Environment.GetEnvironmentVariable("ELRENEX_WORLD") ?? "";
            s.Bot = Array.IndexOf(args, "--bot") >= 0;
            // The API's endpoints (EnvExt) read the same setting.
            Environment.SetEnvironmentVariable("ELRENEX_BACKEND", s.Backend);
            return s;
        }
    }
}
