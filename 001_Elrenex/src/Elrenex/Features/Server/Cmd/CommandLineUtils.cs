/*
 * Reads the process's command-line arguments and treats a matching token as a key whose value is
 * the token after it. The methods keep no state and rescan the whole argument array on each call,
 * and a match in the last position is skipped because no value follows it.
 */
using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Cmd
{
    public class CommandLineUtils
    {
        /// <summary>
        /// Pairs every argument whose trimmed text starts with prefix with the token after it, so
        /// "--port 7777" with prefix "--" yields ("port","7777"); the value token is not checked,
        /// so "--a --b x" yields ("a","--b") and ("b","x").
        /// </summary>
        public static List<(string argKey, string argValue)> GetArgumentList(string prefix)
        {
            var result = new List<(string, string)>();

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Trim().StartsWith(prefix) && args.Length > i + 1)
                {
                    // Replace strips every occurrence of prefix, not only the leading one: with
                    // prefix "-", the token "-a-b" becomes "ab".
                    string key = args[i].Trim().Replace(prefix, "");
                    string value = args[i + 1];
                    result.Add((key, value));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns the value after the earliest argument that exactly equals any name in argNames,
        /// so argument order decides the winner rather than argNames order; argValue stays null
        /// when it returns false.
        /// </summary>
        public static bool TryGetArg(out string argValue, params string[] argNames)
        {
            string[] args = Environment.GetCommandLineArgs();
            argValue = null;

            for (int i = 0; i < args.Length; i++)
            {
                foreach (string argName in argNames)
                {
                    if (args[i].Equals(argName) && args.Length > i + 1)
                    {
                        argValue = args[i + 1];
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison with no trimming and returns the token after
        /// the first match, or null when the key is absent or is the last argument.
        /// </summary>
        public static string GetCommandArgument(string key)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == key && args.Length > i + 1)
                {
                    return args[i + 1];
                }
            }
            return null;
        }
    }
}
