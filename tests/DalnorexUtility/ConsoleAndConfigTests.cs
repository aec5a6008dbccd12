/*
 * Checks command dispatch on the debug console, key lookup through the JSON, mutable, fallback and
 * null configs, and the JSON facade and encoder. The console fact reads the shared MelravikDebug
 * history, so the collection attribute keeps it from running beside the logging tests. The JSON
 * facts set the global converter before use.
 */
using System;
using System.Linq;
using System.Threading;
using Dalnorex.Utility;
using Dalnorex.Utility.DebugConsole;
using Xunit;

namespace Tests.DalnorexUtility
{
    [Collection("MelravikDebug")]
    public class ConsoleAndConfigTests
    {
        [Fact]
        public void CommandProcessorDispatchesArgumentsAndListsCommands()
        {
            var processor = new CommandProcessor();
            string[] received = null;
            Assert.True(processor.RegisterCommand(new CommandDefinition("give", args => { received = args; return true; }, "Usage: give item count", 2)));
            // Runs of spaces are collapsed, so the command name is followed by exactly two
            // arguments.
            Assert.True(processor.Process("give  sword   3"));
            Assert.Equal(new[] { "sword", "3" }, received);
            // One argument is too few for a definition declared with 2, so Process returns false.
            Assert.False(processor.Process("give sword"));
            Assert.False(processor.Process("nope"));
            // Blank input counts as handled, not as an unknown command.
            Assert.True(processor.Process("   "));
            // A help command is already registered, so a second registration under that name is
            // refused.
            Assert.False(processor.RegisterCommand(new CommandDefinition("help", args => true, "again")));
            Assert.True(processor.Process("help"));
            // The help listing is written to the MelravikDebug history, and the last 3 entries are
            // read back from there.
            var history = MelravikDebug.GetRecentHistoryString(3);
            Assert.Contains("Registered commands:", history);
            Assert.Contains("give", history);
        }

        [Fact]
        public void ConfigsLookUpAndFallThroughOnlyOnMissingKeys()
        {
            JsonConverter.Converter = new JsonNetJsonConverter();
            var json = new JsonConfig("{\"a\":\"1\",\"n\":5}");
            Assert.Equal("1", json["a"]);
            // A JSON number comes back as its text, "5".
            Assert.Equal("5", json["n"]);
            Assert.Null(json["zz"]);
            var main = new MutableConfig();
            main["x"] = "main";
            main["e"] = "";
            var fallback = new MutableConfig();
            fallback["x"] = "fb-x";
            fallback["y"] = "fb-y";
            fallback["e"] = "fb-e";
            var config = new FallbackConfig { MainConfig = main, Fallback = fallback };
            Assert.Equal("main", config["x"]);
            Assert.Equal("fb-y", config["y"]);
            // An empty string in the main config is a present value, so it wins over the
            // fallback's "fb-e". Only a missing key falls through.
            Assert.Equal("", config["e"]);
            // A key missing from both configs gives null.
            Assert.Null(config["z"]);
            Assert.Null(new NullConfig()["x"]);
        }

        [Fact]
        public void JsonFacadeAndEncoderRoundTrip()
        {
            JsonConverter.Converter = new JsonNetJsonConverter();
            var encoder = new JsonObjectEncoder();
            Assert.Equal("application/json", encoder.ContentType);
            var bytes = encoder.ToBytes(new System.Collections.Generic.Dictionary<string, int> { { "k", 3 } });
            Assert.NotEqual(0xEF, bytes[0]);
            var back = encoder.ToObject<System.Collections.Generic.Dictionary<string, int>>(bytes);
            Assert.Equal(3, back["k"]);
            // Passing true produces indented output that spans several lines.
            Assert.Contains("\n", JsonConverter.ToString(new { a = 1 }, true));
            Assert.Equal(2, JsonConverter.ToObject<int[]>("[1,2]")[1]);
        }
    }
}
