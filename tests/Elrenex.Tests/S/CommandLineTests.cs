/*
 * Checks CommandLineUtils against the test process's real arguments, comparing each lookup with
 * the token that follows the key in Environment.GetCommandLineArgs.
 */
using System;
using System.Linq;
using Elrenex.Features.Server.Cmd;
using Xunit;

namespace Elrenex.Tests.S
{
    /// <summary>J03: CommandLineUtils reads this process's own command line (the test host is started with
    /// "--port N --endpoint ... --role client ..." pairs).</summary>
    public class CommandLineTests
    {
        static readonly string[] Args = Environment.GetCommandLineArgs();

        static string After(string key) => Args[Array.IndexOf(Args, key) + 1];

        [Fact]
        public void Reads_key_value_pairs_as_documented()
        {
            Assert.Contains("--port", Args);

            var pairs = CommandLineUtils.GetArgumentList("--");
            Assert.Contains(("port", After("--port")), pairs);
            // The last argument has no value after it. GetArgumentList yields no pair for it, and
            // GetCommandArgument returns null for it.
            Assert.DoesNotContain(pairs, p => p.argKey == Args[^1].Replace("--", ""));

            // TryGetArg tries the keys in order and succeeds on the first one present. A key
            // without the "--" prefix does not match and leaves value null.
            Assert.True(CommandLineUtils.TryGetArg(out var value, "--no-such-arg", "--port"));
            Assert.Equal(After("--port"), value);
            Assert.False(CommandLineUtils.TryGetArg(out value, "--no-such-arg", "port"));
            Assert.Null(value);

            Assert.Equal(After("--port"), CommandLineUtils.GetCommandArgument("--port"));
            Assert.Null(CommandLineUtils.GetCommandArgument(Args[^1]));
        }
    }
}
