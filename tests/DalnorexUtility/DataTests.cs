/*
 * Checks the data utilities one fact at a time: deflate compression, a string-keyed state machine,
 * achievements, localization tables, comparison attributes, the reflection cache with converters,
 * field contracts, assorted helpers and the build timestamp. The localization manager is one
 * shared instance, so that fact removes its tables in a finally block. The build-time fact swaps
 * the entry assembly and restores it before asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dalnorex.Utility;
using Dalnorex.Utility.ReflectionCache;
using Dalnorex.Utility.Achievements;
using Xunit;

namespace Tests.DalnorexUtility
{
    public class DataTests
    {
        [Fact]
        public void DeflateRoundTripsAndRejectsGarbage()
        {
            // 2000 copies of a 12-character phrase make 24000 highly repetitive bytes, which must
            // compress to under 2400.
            var raw = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("hello world ", 2000)));
            var packed = Deflate.Compress(raw);
            Assert.True(packed.Length < raw.Length / 10);
            Assert.Equal(raw, Deflate.Decompress(packed));
            // Decompress also accepts a stream over the packed bytes and gives the same result.
            Assert.Equal(raw, Deflate.Decompress(new MemoryStream(packed)));
            Assert.Throws<InvalidDataException>(() => Deflate.Decompress(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }));
        }

        /// <summary>
        /// Links map a (current state, event) pair to an ordered list of candidate transitions. A
        /// null state matches the machine before it has entered any state.
        /// </summary>
        class Machine : StateMachine<string>
        {
            public Machine(State idle, State run, Action action)
            {
                Links[new Pair<State, string>(null, "start")] = new[] { new StateTransition(idle) };
                // The transition to run carries a condition that always returns false, so the
                // second entry is the one taken: back into idle, with an action.
                Links[new Pair<State, string>(idle, "go")] = new[] { new StateTransition(run, () => false), new StateTransition(idle, null, () => action()) };
            }
        }

        [Fact]
        public void StateMachineTakesTheFirstPassingTransitionInOrder()
        {
            var log = new List<string>();
            var idle = new State("idle", () => log.Add("enter idle"), () => log.Add("exit idle"));
            var run = new State("run", () => log.Add("enter run"));
            var machine = new Machine(idle, run, () => log.Add("action"));
            machine.TransitionListeners += t => log.Add("listener " + machine.CurrentState.Name);
            // "go" arrives before any state is set, and (null, "go") has no link, so nothing is
            // logged.
            machine.ProcessEvent("go");
            machine.ProcessEvent("start");
            // "start" logs "listener idle" then "enter idle", so the listener already sees the new
            // state. "go" then skips the failing condition and logs action, exit idle, listener,
            // enter idle, so a self-transition exits and re-enters. "unknown" adds nothing.
            machine.ProcessEvent("go");
            machine.ProcessEvent("unknown");
            Assert.Equal(new[] { "listener idle", "enter idle", "action", "exit idle", "listener idle", "enter idle" }, log);
            Assert.Same(idle, machine.CurrentState);
        }

        [Fact]
        public void AchievementsUnlockThroughTheirCondition()
        {
            int current = 0;
            var achievements = new Achievements();
            // The condition reads the local current, so the test can change it between calls.
            Assert.True(achievements.RegisterAchievement(new AchievementDefinition("a", "A", "d", 5, 0, () => current >= 5)));
            // Incrementing by 3 reports false while the condition is false.
            Assert.False(achievements.Increment("a", 3));
            current = 6;
            // Once the condition holds, Increment reports true, yet the achievement is not marked
            // completed until Unlock is called.
            Assert.True(achievements.Increment("a", 1));
            Assert.False(achievements.GetAchievement("a").HasCompleted);
            Assert.True(achievements.Unlock("a", true));
            Assert.True(achievements.GetAchievement("a").HasCompleted);
            // Unlocking an unregistered name returns false.
            Assert.False(achievements.Unlock("missing", true));
        }

        [Fact]
        public void LocalizationTablesResolveNewestFirst()
        {
            var mgr = global::Dalnorex.Utility.LocalizationMgr.instance;
            // Each line is a key, a comma, then text. The text after the first comma is trimmed at
            // the start and keeps any later commas, and a written \n becomes a newline. The second
            // HELLO in the same table does not replace the first.
            mgr.AddTable("t1", "HELLO, Hello, world\nBYE,Bye\\nnow\nHELLO,dup\n");
            mgr.AddTable("t2", "BYE,Later");
            try
            {
                Assert.Equal("Hello, world", mgr.LocalizeString("HELLO"));
                // t2 was added last, so its BYE shadows t1's until t2 is removed.
                Assert.Equal("Later", mgr.LocalizeString("BYE"));
                mgr.RemoveTable("t2");
                Assert.Equal("Bye\nnow", mgr.LocalizeString("BYE"));
                // A missing key comes back wrapped in exclamation marks.
                Assert.Equal("!NOPE!", mgr.LocalizeString("NOPE"));
            }
            finally
            {
                mgr.RemoveTable("t1");
                // t2 has already been removed at this point, so this second removal must not
                // throw.
                mgr.RemoveTable("t2");
            }
        }

        [Fact]
        public void GreaterThanEqualComparatorsCompareTheirOwnWay()
        {
            Assert.True(new IntGreaterThanEqualAttribute().Compare(5, 3));
            // Equal values pass, so the comparison is inclusive.
            Assert.True(new IntGreaterThanEqualAttribute().Compare(3, 3));
            Assert.False(new IntGreaterThanEqualAttribute().Compare(2, 3));
            // The first argument is taken as the left side of the >= comparison.
            Assert.True(new DateGreaterThanEqual().Compare(DateTime.MaxValue, DateTime.MinValue));
            Assert.False(new DateGreaterThanEqual().Compare(DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(">=", new IntGreaterThanEqualAttribute().GetComparisonString());
        }

        public class Record
        {
            public int A { get; set; }
            [EnumToString(typeof(DayOfWeek))]
            public DayOfWeek D { get; set; }
            [Ignore]
            public int ReadOnly { get { return 1; } }
        }

        public class Box<T>
        {
            public T Value { get; set; }
        }

        [Fact]
        public void ReflectionCacheReadsAndWritesThroughConverters()
        {
            var entry = CacheManager.GetEntry<Record>();
            // Only A and D are counted, because [Ignore] excludes ReadOnly.
            Assert.Equal(2, entry.GetPropertyCount());
            var record = new Record { D = DayOfWeek.Friday };
            // The EnumToString converter makes the property read as the enum name and accept a
            // name when it is set.
            Assert.Equal("Friday", entry.GetProperty("D").Get(record));
            entry.GetProperty("D").Set(record, "Monday");
            Assert.Equal(DayOfWeek.Monday, record.D);
            // Each closed generic type gets its own entry, and the entry reports the exact type it
            // was built for.
            Assert.NotNull(CacheManager.GetEntry<Box<int>>());
            Assert.NotNull(CacheManager.GetEntry<Box<string>>());
            Assert.Equal(typeof(Box<string>), CacheManager.GetEntry<Box<string>>().GetTargetType());
        }

        public class Form
        {
            [NotNullContract] public string Name;
            [NumericContract] public string Num;
            [EnumContract(typeof(DayOfWeek))] public string Day;
        }

        [Fact]
        public void ContractsValidateEachFieldByItsFirstContract()
        {
            // A negative number passes the numeric contract.
            Assert.True(ContractAttribute.Validate(new Form { Name = "a", Num = "-1", Day = "Monday" }));
            Assert.False(ContractAttribute.Validate(new Form { Name = null, Num = "1", Day = "Monday" }));
            Assert.False(ContractAttribute.Validate(new Form { Name = "a", Num = "1a", Day = "Monday" }));
            // "1" is not a DayOfWeek name, so the enum contract fails even though the text is
            // numeric.
            Assert.False(ContractAttribute.Validate(new Form { Name = "a", Num = "1", Day = "1" }));
        }

        class Point { public int X { get; set; } public int Field; }

        [Fact]
        public void SmallHelpers()
        {
            var list = new List<int> { 1, 2, 3, 4 };
            // The value 2 is removed by moving the last element into its slot, so {1, 2, 3, 4}
            // becomes {1, 4, 3}.
            list.OrderIndependentRemove(2);
            Assert.Equal(new[] { 1, 4, 3 }, list);
            // Picking from an empty list returns the default value 0.
            Assert.Equal(0, new List<int>().PickRandom(new Random(1)));
            Assert.Equal(3, 5.Clamp(0, 3));
            double parsed;
            // On success the parsed value is stored. On failure the out value is set to the
            // default 9 and false is returned.
            Assert.True(Util.TryParseDefault("1.5", out parsed, 9));
            Assert.Equal(1.5, parsed);
            Assert.False(Util.TryParseDefault("x", out parsed, 9));
            Assert.Equal(9, parsed);
            Assert.Equal("null", global::Dalnorex.Utility.ObjectExtensions.SafeToString(null));
            var pairs = new Dictionary<Pair<int, string>, int> { { new Pair<int, string>(1, "a"), 5 } };
            // A newly built Pair with equal parts finds the entry, so Pair keys compare by value.
            Assert.Equal(5, pairs[new Pair<int, string>(1, "a")]);
            Assert.Equal("X", StaticReflection.GetMemberName<Point>(p => p.X));
            // For a method call, the member name is the method's name.
            Assert.Equal("ToString", StaticReflection.GetMemberName<Point>(p => p.ToString()));
            Assert.Equal("Field", MemberName<Point>.Get(p => p.Field));
            Assert.IsType<MutableConfig>(ObjectCreator.CreateInstance("Dalnorex.Utility.MutableConfig"));
            // The nested type's name, with + before Form, is put into the format string to form
            // the name that is resolved.
            Assert.Equal(typeof(Form), new SimpleSerializationBinder("{0}, Tests").BindToType("", "Tests.DalnorexUtility.DataTests+Form"));
            // Loading a file that does not exist gives an empty string.
            Assert.Equal("", new WindowsXMLFileHandler().Load("/no/such/file.xml"));
            var queue = new ConcurrentQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            int first;
            Assert.True(queue.TryDequeue(out first));
            Assert.Equal(1, first);
            // Peek returns the head without removing it, so Count stays 1.
            Assert.Equal(2, queue.Peek());
            Assert.Equal(1, queue.Count);
        }

        [Fact]
        public void BuildDateTimeIsWhenTheAssemblyWasBuilt()
        {
            // The test host is not built here: this assembly, which the repo's build files build, stands as the program.
            var host = System.Reflection.Assembly.GetEntryAssembly();
            System.Reflection.Assembly.SetEntryAssembly(typeof(DataTests).Assembly);
            var stamp = BuildDateTime.TryGet();
            // The host assembly is restored before any assertion can throw, so later tests see the
            // usual entry assembly.
            System.Reflection.Assembly.SetEntryAssembly(host);
            Assert.NotNull(stamp);
            var path = typeof(DataTests).Assembly.Location;
            // The stamp is checked against the assembly file's last write time with a day of slack
            // either way, not for exact equality.
            Assert.InRange(stamp.Value, File.GetLastWriteTime(path).AddDays(-1), File.GetLastWriteTime(path).AddDays(1));
        }
    }
}
