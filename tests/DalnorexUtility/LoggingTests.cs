/*
 * Checks the logging paths: MelravikDebug output to its history, event handlers and the trace
 * file, category registration, LogEvent fan-out, and counter tracking with a failing handler.
 * RecordingEventLog writes a distinct prefix for each overload, so assertions show which one ran
 * and with what text. The facts add handlers to static lists and set global config, so each
 * removes or resets them in finally. The collection definition stops them from running in parallel
 * with other MelravikDebug tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalnorex.Utility;
using Xunit;

namespace Tests.DalnorexUtility
{
    /// <summary>
    /// "E:" and "Ef:" tell a plain overload from its formatting one, and the same holds for the
    /// other levels. "Ev" lines also carry the event type.
    /// </summary>
    class RecordingEventLog : IEventLogHandler
    {
        public List<string> Lines = new List<string>();
        public void Error(string message) { Lines.Add("E:" + message); }
        public void Error(string format, params object[] args) { Lines.Add("Ef:" + string.Format(format, args)); }
        public void Information(string message) { Lines.Add("I:" + message); }
        public void Information(string format, params object[] args) { Lines.Add("If:" + string.Format(format, args)); }
        public void Warning(string message) { Lines.Add("W:" + message); }
        public void Warning(string format, params object[] args) { Lines.Add("Wf:" + string.Format(format, args)); }
        public void Event(LogEventType type, string message) { Lines.Add("Ev:" + type + ":" + message); }
        public void Event(LogEventType type, string format, params object[] args) { Lines.Add("Evf:" + type + ":" + string.Format(format, args)); }
    }

    [CollectionDefinition("MelravikDebug", DisableParallelization = true)]
    public class MelravikDebugCollection { }

    [Collection("MelravikDebug")]
    public class LoggingTests
    {
        [Fact]
        public void TracesReachHistoryHandlersAndTheTraceFile()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // Pointing the trace file at a fresh temporary folder makes each run write a new file.
            MelravikDebug.FileTrace.OutputFileName = Path.Combine(dir, "ClientLog.txt");
            var events = new RecordingEventLog();
            LogEvent.Handlers.Add(events);
            try
            {
                MelravikDebug.Warning("warn {0}", 1);
                MelravikDebug.Trace("plain {0}", "trace");
                // Including the temporary folder makes the message unique to this run, so an entry
                // from an earlier run cannot be counted.
                MelravikDebug.TraceOne("once-" + dir);
                MelravikDebug.TraceOne("once-" + dir);
            }
            finally
            {
                LogEvent.Handlers.Remove(events);
            }
            // Only the warning reaches event handlers, already formatted and through the plain
            // overload; plain traces do not reach them.
            Assert.Equal(new[] { "W:warn 1" }, events.Lines);
            var history = MelravikDebug.GetRecentHistoryString(10);
            Assert.Contains("[Warning][General]: warn 1", history);
            Assert.Contains("[Log][General]: plain trace", history);
            // Calling TraceOne twice with the same text leaves a single history entry.
            Assert.Single(MelravikDebug.GetRecentHistory(256).FindAll(e => (e._message as string) == "once-" + dir));
            // The file read is ClientLog0.txt, so an index is inserted before the extension of the
            // configured name.
            var file = File.ReadAllText(Path.Combine(dir, "ClientLog0.txt"));
            Assert.Contains("Opened trace file", file);
            // The file uses a lower-case level tag, unlike the history's "[Warning][General]"
            // form.
            Assert.Contains("[warning] warn 1", file);
            Assert.Contains("plain trace", file);
        }

        [Fact]
        public void CategoriesRegisterOnceAndDisabledOnesAreDropped()
        {
            // General is category 0.
            Assert.Equal(0, MelravikDebug.Category.General);
            var id = MelravikDebug.RegisterLogCategory("TestCategory", true);
            // Registering an existing name again returns its original id, not a new one.
            Assert.Equal(id, MelravikDebug.RegisterLogCategory("TestCategory", true));
            MelravikDebug.SetCategoryEnabled(id, false);
            Assert.False(MelravikDebug.IsCategoryEnabled(id));
            MelravikDebug.ToggleCategoryEnabled(id);
            Assert.True(MelravikDebug.IsCategoryEnabled(id));
        }

        [Fact]
        public void LogEventForwardsToEveryHandler()
        {
            var events = new RecordingEventLog();
            LogEvent.Handlers.Add(events);
            try
            {
                LogEvent.Error("e1");
                // With arguments, the formatting overload is called, so the line starts with
                // "Wf:".
                LogEvent.Warning("w {0}", 2);
                // Flag values combine, and the handler receives their enum text, "Error, Level2".
                LogEvent.Event(LogEventType.Error | LogEventType.Level2, "ev");
            }
            finally
            {
                LogEvent.Handlers.Remove(events);
            }
            Assert.Contains("E:e1", events.Lines);
            Assert.Contains("Wf:w 2", events.Lines);
            Assert.Contains("Ev:Error, Level2:ev", events.Lines);
        }

        class Counter : ICounterHandler
        {
            public Dictionary<string, int> Values = new Dictionary<string, int>();
            public bool Enabled { get; set; } = true;
            /// <summary>
            /// A counter that does not exist yet starts from 0 through GetValueOrDefault.
            /// </summary>
            public void IncrementCounter(string counter, int value) { Values[counter] = Values.GetValueOrDefault(counter) + value; }
            public void DecrementCounter(string counter, int value) { Values[counter] = Values.GetValueOrDefault(counter) - value; }
        }

        class Throwing : ICounterHandler
        {
            public int Calls;
            public bool Enabled { get; set; } = true;
            /// <summary>
            /// Calls is counted before the throw, so the test can tell how many times the handler
            /// was tried.
            /// </summary>
            public void IncrementCounter(string counter, int value) { Calls++; throw new IOException(); }
            public void DecrementCounter(string counter, int value) { Calls++; throw new IOException(); }
        }

        [Fact]
        public void CountersFanOutAndAFailingHandlerIsSwitchedOff()
        {
            var config = new MutableConfig();
            // AppPrefix is set in the global config before any counter is sent.
            config["AppPrefix"] = "pre.";
            AppGlobal.Config = config;
            var counter = new Counter();
            var throwing = new Throwing();
            CounterTracking.Handlers.Add(counter);
            CounterTracking.Handlers.Add(throwing);
            try
            {
                CounterTracking.IncrementCounter("c", 2, true);
                // Without the third argument the step is 1 and the counter name is used without a
                // prefix.
                CounterTracking.IncrementCounter("c");
                CounterTracking.DecrementCounter("c", 5, true);
            }
            finally
            {
                CounterTracking.Handlers.Remove(counter);
                CounterTracking.Handlers.Remove(throwing);
                // Resetting to NullConfig leaves later tests with no AppPrefix.
                AppGlobal.Config = new NullConfig();
            }
            // The prefixed counter gets 2 − 5 = −3, and the plain "c" gets the single default step
            // of 1.
            Assert.Equal(-3, counter.Values[CounterTracking.Prefix + "c"]);
            Assert.Equal(1, counter.Values["c"]);
            // The throwing handler is disabled after its first failure, so it is skipped for the
            // two later calls.
            Assert.False(throwing.Enabled);
            Assert.Equal(1, throwing.Calls);
        }
    }
}
