/*
 * Checks LogHelper's file output by searching the Logs folder for a unique marker, then writing
 * enough large lines to force rotation.
 */
using System;
using System.IO;
using System.Linq;
using Elrenex.Core.Log;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.S
{
    /// <summary>J04: LogHelper writes a console line and a JSON line to a file under persistentDataPath/Logs,
    /// rotated once it passes 100 KB; StageLight/VLBE lines are dropped.</summary>
    public class LogHelperTests
    {
        static string LogDir => Path.Combine(Application.persistentDataPath, "Logs");

        static string[] LinesWith(string marker) =>
            Directory.GetFiles(LogDir).SelectMany(File.ReadLines).Where(l => l.Contains(marker)).ToArray();

        [Fact]
        public void Writes_a_json_line_per_message_and_rotates_past_100_KB()
        {
            // A fresh marker keeps lines from earlier runs and other tests out of the search.
            // Because the [VLBE] line is dropped, Single finds only the warning.
            var marker = Guid.NewGuid().ToString("N");
            LogHelper.LogWarning("hello " + marker, additionalContext: new { id = 7 }, tag: "TEST");
            LogHelper.Log("[VLBE] noise " + marker);

            var entry = JObject.Parse(LinesWith(marker).Single());
            Assert.Equal("WARNING", (string)entry["level"]);
            Assert.Equal("TEST", (string)entry["tag"]);
            Assert.Equal("hello " + marker, (string)entry["message"]);
            Assert.Equal("{\"id\":7}", (string)entry["context"]);

            var files = Directory.GetFiles(LogDir).Length;
            // Five 30 KB lines make 150 KB, more than the 100 KB limit, so at least one new file
            // appears. Each file may pass the limit by up to two such lines plus about 200 bytes
            // of JSON each.
            var big = new string('x', 30 * 1024);
            for (int i = 0; i < 5; i++) LogHelper.Log(big);
            Assert.True(Directory.GetFiles(LogDir).Length > files);
            Assert.All(Directory.GetFiles(LogDir), f => Assert.True(new FileInfo(f).Length <= 100 * 1024 + 2 * (30 * 1024 + 200)));
        }
    }
}
