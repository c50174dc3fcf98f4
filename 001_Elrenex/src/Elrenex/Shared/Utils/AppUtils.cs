using System;
using System.IO;

namespace Elrenex.Shared.Utils
{
    /// <summary>Paths of the running program.</summary>
    public static class AppUtils
    {
        /// <summary>The folder that holds the program's executable.</summary>
        public static string GetExecutableFolder()
        {
            var folder = AppContext.BaseDirectory;
            return string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder.TrimEnd(Path.DirectorySeparatorChar);
        }
    }
}
