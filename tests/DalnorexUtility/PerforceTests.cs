/*
 * Runs real processes: Command.RunCommand through sh and cat, then the Perforce helper against the
 * p4.exe in the repository's stubs/p4 folder, which is put first on PATH. Environment variables
 * direct that executable's store to a temporary file and set the project path. The helper's static
 * ChangeList is reset to 0 before each lookup, so it must find or create a change list.
 */
using System;
using System.IO;
using Dalnorex.Utility;
using Xunit;

namespace Tests.DalnorexUtility
{
    public class PerforceTests
    {
        /// <summary>
        /// Walks up from the test output folder until a parent folder contains stubs/p4.
        /// </summary>
        static string StubFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "p4")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "p4");
        }

        [Fact]
        public void CommandReturnsOutputThenErrors()
        {
            // Standard output comes first, then standard error, joined by a newline.
            Assert.Equal("out\nerr", Command.RunCommand("sh", "-c \"echo out; echo err 1>&2\""));
            // The third argument is written to the process's standard input.
            Assert.Equal("piped-in", Command.RunCommand("cat", "", "piped-in"));
        }

        [Fact]
        public void PerforceFindsOrCreatesTheChangeListAndOpensFiles()
        {
            var work = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("PATH", StubFolder() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("P4STUB_STORE", Path.Combine(work, "store.json"));
            Environment.SetEnvironmentVariable("MELRAVIKProjectPath", "/home/x/proj/");
            var existing = Path.Combine(work, "a.txt");
            File.WriteAllText(existing, "a");

            Perforce.ChangeList = 0;
            Perforce.Checkout(existing, "Other");
            var change = Perforce.ChangeList;
            Assert.True(change > 0);
            // The change list description holds the project folder's name followed by the name
            // passed to Checkout.
            Assert.Contains("proj - Other", Command.RunCommand("p4.exe", "describe -s " + change));
            Assert.Contains(existing + "#1 edit", Command.RunCommand("p4.exe", "describe -s " + change));

            Perforce.ChangeList = 0;
            // With ChangeList cleared, the existing list is found again instead of a new one being
            // made.
            Assert.Equal(change, Perforce.GetChangeList());

            var source = Path.Combine(work, "b.src");
            var target = Path.Combine(work, "b.txt");
            File.WriteAllText(source, "b");
            Perforce.EnableCache();
            // After FlushCache, the target holds the source's text and is opened for add, because
            // it did not exist before. The cache is also off again.
            Perforce.CheckoutAndReplace(source, target, false, "Other");
            Perforce.FlushCache();
            Assert.Equal("b", File.ReadAllText(target));
            Assert.Contains(target + "#1 add", Command.RunCommand("p4.exe", "describe -s " + change));
            Assert.False(Perforce.CacheEnabled);
        }
    }
}
