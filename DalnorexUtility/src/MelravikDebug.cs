/*
 * Central static tracing hub. The Trace, Warning and Error overloads funnel into three internal
 * methods. Under one static lock, each records a HistoryEntry in a bounded history list and passes
 * the text to every enabled ITraceHandler; the static constructor registers file, console and
 * system-trace handlers. Log categories are registered by name and receive sequential integer ids,
 * with the nested Category class registering the built-in set and General serving as the fallback.
 * errorLevel and DisableNonErrorOutput gate only ordinary traces, not warnings or errors. The
 * history can be read back as entries or as text, and TraceOne uses it to skip repeated messages.
 */
#define ENABLE_TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;

#pragma warning disable 1591
namespace Dalnorex.Utility
{
    public static class MelravikDebug
    {
        #region Tracing

        /// <summary>
        /// Delegate interface for code that outputs trace messages.
        /// </summary>
        /// <remarks>
        /// Implementations must provide reasonable performance.
        /// </remarks>
        public interface ITraceHandler
        {
            /// <summary>
            /// If true, this is enabled to trace output.
            /// </summary>
            /// <returns>Precondition.</returns>
            bool IsEnabled();

            /// <summary>
            /// Soft disable tracing.
            /// </summary>
            /// <param name="enabled">If false, tracing is disabled.</param>
            /// <see cref="IsEnabled"/>
            void SetEnabled(bool enabled);

            /// <summary>
            /// Trace a message to the supplied output.
            /// </summary>
            void Trace(string message, bool isError);
        }

        /// <summary>
        /// Trace output to the "Output" window in Visual Studio.
        /// </summary>
        public class SystemTraceHandler : ITraceHandler
        {
            public bool IsEnabled()
            {
                return _enabled;
            }

            public void SetEnabled(bool enabled)
            {
                _enabled = enabled;
            }

            /// <summary>
            /// Writes through System.Diagnostics.Trace.TraceInformation, so the text goes to
            /// whatever trace listeners are configured; isError is ignored.
            /// </summary>
            public void Trace(string text, bool isError)
            {
                System.Diagnostics.Trace.TraceInformation(text);
            }

            bool _enabled = true;
        }

        public class ConsoleTraceHandler : ITraceHandler
        {
            public bool IsEnabled()
            {
                return _enabled;
            }

            public void SetEnabled(bool enabled)
            {
                _enabled = enabled;
            }

            /// <summary>
            /// Writes the text as one console line; errors are neither marked nor sent to a
            /// separate stream.
            /// </summary>
            public void Trace(string text, bool isError)
            {
                Console.WriteLine(text);
            }

            bool _enabled = true;
        }

        /// <summary>
        /// Handlers are kept in registration order, and _Trace walks this list for every message.
        /// </summary>
        private static List<ITraceHandler> _traceHandlers = new List<ITraceHandler>();

        /// <summary>
        /// Add a delegate to contain trace output.
        /// </summary>
        public static void AddTraceHandler(ITraceHandler handler)
        {
            // Skips a handler that is already in the list, so registering it twice does not double
            // its output.
            if (!_traceHandlers.Contains(handler))
            {
                _traceHandlers.Add(handler);
            }
        }

        public static FileTraceHandler FileTrace { get; private set; }
        public static ConsoleTraceHandler ConsoleTrace { get; private set; }
        public static SystemTraceHandler SystemTrace { get; private set; }


        /// <summary>
        /// Runs before any member of MelravikDebug is first used, so the three default handlers
        /// exist before the first message is traced.
        /// </summary>
        static MelravikDebug()
        {
            AddTraceHandlers();
        }


        /// <summary>
        /// Add TraceHandlers for outputting trace messages.
        /// </summary>
        private static void AddTraceHandlers()
        {
            // The file handler is registered first, so each message reaches the file before the
            // console and system trace output.
            FileTrace = new FileTraceHandler();
            AddTraceHandler(FileTrace);

            ConsoleTrace = new ConsoleTraceHandler();
            AddTraceHandler(ConsoleTrace);

            SystemTrace = new SystemTraceHandler();
            AddTraceHandler(SystemTrace);
        }


        #endregion

        #region LogCategory

        /// <summary>
        /// LogCategory containts the logic for enabling/Disabling individual categories.
        /// </summary>
        public class LogCategory
        {
            public LogCategory(string name, bool isEnabled)
            {
                this.IsEnabled = true;
                this.Name = name;
                this.IsEnabled = isEnabled;
            }

            public string Name;
            public bool IsEnabled;
        }

        /// <summary>
        /// Lazily yields the live dictionary values, so registering a category while the
        /// enumeration is running makes the enumerator throw.
        /// </summary>
        public static IEnumerable<LogCategory> LogCategories()
        {
            foreach (LogCategory category in _logCategories.Values)
            {
                yield return category;
            }
        }

        private static Dictionary<int, LogCategory> _logCategories = new Dictionary<int, LogCategory>();

        /// <summary>
        /// Holds the next id to hand out; RegisterLogCategory uses it as the dictionary key and
        /// then adds one.
        /// </summary>
        public static int NumLogCategories = 0;

        /// <summary>
        /// Names are matched exactly. A repeated name returns the existing id and ignores
        /// startEnabled. Example: registering "GameAI" twice returns the same id both times, and
        /// the second call does not change whether the category is enabled.
        /// </summary>
        public static int RegisterLogCategory(string name, bool startEnabled)
        {
            // if we already have this one registered, just use it
            int id = -1;
            foreach (KeyValuePair<int, LogCategory> pair in _logCategories)
            {
                if (pair.Value.Name == name)
                {
                    id = pair.Key;
                    break;
                }
            }

            if (id == -1)
            {
                LogCategory logCategory = new LogCategory(name, startEnabled);
                logCategory.IsEnabled = startEnabled;
                id = NumLogCategories;
                _logCategories.Add(id, logCategory);
                NumLogCategories += 1;
            }

            return id;
        }

        /// <summary>
        /// Trace to all trace handlers.
        /// </summary>
        [Conditional("ENABLE_TRACE")]
        static void _Trace(string line, bool isError)
        {
            // Only handlers whose IsEnabled returns true receive the line; isError is passed
            // through for each handler to use or ignore.
            foreach (ITraceHandler handler in _traceHandlers)
            {
                if (handler.IsEnabled())
                {
                    handler.Trace(line, isError);
                }
            }
        }

        /// <summary>
        /// Only the Log level lets ordinary traces through TraceInternal. Warning or Error silences
        /// them, while warnings and errors still go out.
        /// </summary>
        public static ErrorLevel errorLevel
        {
            get
            {
                return _errorLevel;
            }
            set
            {
                _errorLevel = value;
            }
        }

        [Conditional("ENABLE_TRACE")]
        public static void IncrementErrorLevel(int amt = 1)
        {
            // international positive modulo to cycle between states
            ErrorLevel[] levels = Enum.GetValues(typeof(ErrorLevel)) as ErrorLevel[];
            // Wraps past the last level: from Error (2) with amt 1, (2 + 1) % 3 = 0 gives Log.
            _errorLevel = (ErrorLevel)((((int)_errorLevel + amt) % levels.Length));
        }

        [Conditional("ENABLE_TRACE")]
        public static void DecrementErrorLevel(int amt = 1)
        {
            // international positive modulo to cycle between states
            ErrorLevel[] levels = Enum.GetValues(typeof(ErrorLevel)) as ErrorLevel[];
            // Adding the level count keeps the sum non-negative for amt up to that count: from Log
            // (0) with amt 1, (0 - 1 + 3) % 3 = 2 gives Error.
            _errorLevel = (ErrorLevel)((((int)_errorLevel - amt + levels.Length) % levels.Length));
        }

        /// <summary>
        /// Unknown ids count as disabled.
        /// </summary>
        public static bool IsCategoryEnabled(int id)
        {
            LogCategory category = null;
            if (!_logCategories.TryGetValue(id, out category))
            {
                return false;
            }
            else
            {
                return category.IsEnabled;
            }
        }

        private static void AddHistoryEntry(HistoryEntry entry)
        {
            // Entries for a disabled category are dropped rather than stored.
            if (entry.Category.IsEnabled)
            {
                // Trims the oldest entries from the front: with 257 stored and a cap of 256, the
                // one entry at index 0 is removed.
                _history.Add(entry);

                // crop history
                if (_history.Count > _maxHistoryCount)
                    _history.RemoveRange(0, _history.Count - _maxHistoryCount);
            }
        }

        private static bool InHistory(string msg)
        {
            if (msg == null)
                return false;

            // Matches any retained entry whose stored message equals msg as a string.
            return _history.FindIndex( (x) => (string)x._message == msg ) != -1;
        }

        /// <summary>
        /// Walks from newest to oldest and inserts each kept entry at the front, so the result is
        /// in chronological order. Entries whose category is now disabled are skipped and do not
        /// count toward countRequested. Example: history a, b, c, d with countRequested 2 gives c,
        /// d.
        /// </summary>
        public static List<HistoryEntry> GetRecentHistory(int countRequested)
        {
            List<HistoryEntry> historyList = new List<HistoryEntry>();
            for (int i = _history.Count - 1; i >= 0 && historyList.Count < countRequested; --i)
            {
                var entry = _history[i];
                if (entry.Category.IsEnabled)
                {
                    historyList.Insert(0, entry);
                }
            }
            return historyList;
        }

        /// <summary>
        /// Matches by reference, not by name, and returns -1 for a category that was never
        /// registered.
        /// </summary>
        public static int GetCategoryId(LogCategory category)
        {
            foreach (KeyValuePair<int, LogCategory> pair in _logCategories)
            {
                if (pair.Value == category) return pair.Key;
            }

            return -1;
        }

        [Conditional("ENABLE_TRACE")]
        public static void SetCategoryEnabled(int id, bool enabled)
        {
            // An unknown id is ignored.
            LogCategory category = FindCategory(id);
            if (category != null)
            {
                category.IsEnabled = enabled;
            }
        }

        [Conditional("ENABLE_TRACE")]
        public static void ToggleCategoryEnabled(int id)
        {
            // For an unknown id this asks to enable it, which SetCategoryEnabled then ignores.
            SetCategoryEnabled(id, !IsCategoryEnabled(id));
        }


        private static LogCategory FindCategory(int id)
        {
            LogCategory category = null;
            if (_logCategories.TryGetValue(id, out category))
            {
                return category;
            }
            else
            {
                return null;
            }
        }

        private static LogCategory FindCategoryOrDefault(int id)
        {
            LogCategory category = FindCategory(id);
            if (category != null)
            {
                return category;
            }
            else
            {
                // Reading Category.General runs Category's static constructor first, so the
                // built-in categories are registered before this lookup.
                return _logCategories[Category.General];
            }
        }

        /// <summary>
        /// Stat categories
        /// </summary>
        public static class Category
        {
            /// <summary>
            /// Each field holds the id returned by RegisterLogCategory. The values depend on
            /// registration order, and General is 0 only if no other category was registered before
            /// it.
            /// </summary>
            public static readonly int General;
            public static readonly int GameMemory;
            public static readonly int GameProfiler;
            public static readonly int GameTestManager;
            public static readonly int GameNetworking;
            public static readonly int GameAudio;
            public static readonly int GameGraphics;
            public static readonly int GameAnimations;
            public static readonly int GameAI;
            public static readonly int GameLogic;
            public static readonly int GameUI;
            public static readonly int GameStore;
            public static readonly int DebugUI;

            static Category()
            {
                General = MelravikDebug.RegisterLogCategory("General", true);
                GameMemory = MelravikDebug.RegisterLogCategory("GameMemory", true);
                GameProfiler = MelravikDebug.RegisterLogCategory("GameProfiler", true);
                GameTestManager = MelravikDebug.RegisterLogCategory("GameTestManager", true);
                GameNetworking = MelravikDebug.RegisterLogCategory("GameNetworking", true);
                GameAudio = MelravikDebug.RegisterLogCategory("GameAudio", true);
                GameGraphics = MelravikDebug.RegisterLogCategory("GameGraphics", true);
                GameAnimations = MelravikDebug.RegisterLogCategory("GameAnimations", true);
                GameAI = MelravikDebug.RegisterLogCategory("GameAI", true);
                GameLogic = MelravikDebug.RegisterLogCategory("GameLogic", true);
                GameUI = MelravikDebug.RegisterLogCategory("GameUI", true);
                GameStore = MelravikDebug.RegisterLogCategory("GameStore", true);
                DebugUI = MelravikDebug.RegisterLogCategory("DebugUI", true);
            }
        }
        #endregion




        //--------------------------------------------------------------------------------------------------
        #region History
        public class HistoryEntry
        {
            public LogCategory Category;
            public object _message;
            public ErrorLevel _errorLevel;

            /// <summary>
            /// Strings longer than the limit are cut and marked: a 600-character message keeps its
            /// first 509 characters plus "...", for exactly 512 in total.
            /// </summary>
            public HistoryEntry(LogCategory category, object message, ErrorLevel errorLevel = ErrorLevel.Log)
            {
                this.Category = category;

                string stringMessage = message as string;
                if (stringMessage != null)
                {
                    // crop this message
                    if (stringMessage.Length > _maxHistoryMessageLen)
                    {
                        stringMessage = stringMessage.Substring(0, _maxHistoryMessageLen - 3);
                        stringMessage += "...";
                    }
                    // for strings, we enqueue a copy since they may be using a stringbuilder and clearing it
                    _message = stringMessage;
                }
                else
                {
                    // for everything else, we just grab a ref since this may be expensive
                    _message = message;
                }
                _errorLevel = errorLevel;
            }
        }

        /// <summary>
        /// Holds the oldest entry first; AddHistoryEntry caps it at _maxHistoryCount.
        /// </summary>
        private static List<HistoryEntry> _history = new List<HistoryEntry>();
        private static int _maxHistoryCount = 256;
        private static int _maxHistoryMessageLen = 512;
        #endregion




        //--------------------------------------------------------------------------------------------------
        #region Output
        public enum ErrorLevel
        {
            Log = 0,
            Warning = 1,
            Error = 2
        }


        /// <summary>
        /// When true, TraceInternal returns at once, so ordinary traces are neither printed nor
        /// kept in history. Warnings and errors are unaffected.
        /// </summary>
        public static bool DisableNonErrorOutput { get; set; }

        private static ErrorLevel _errorLevel = ErrorLevel.Log;
        /// <summary>
        /// Shared by the three internal trace methods. The lock is reentrant, so a handler that
        /// traces again from the same thread does not deadlock; FileTraceHandler does this when it
        /// opens its file.
        /// </summary>
        private static object _lockObject = new object();

        private static void TraceInternal(int id, object message)
        {
            if (DisableNonErrorOutput)
                return;

            // protect our output sequencing
            lock (MelravikDebug._lockObject)
            {
                // Sometimes the requesting id instead of a ref
                LogCategory category = FindCategoryOrDefault(id);

                // always log to history so we can retrieve it later
                AddHistoryEntry(new HistoryEntry(category, message));

                // only trace to log if approved
                if (_errorLevel == ErrorLevel.Log && category.IsEnabled)
                {
                    // Ordinary traces go out unprefixed, with isError false.
                    _Trace(message.ToString(), false);
                }
            }
        }

        private static void TraceErrorInternal(int id, object message)
        {
            // protect our output sequencing
            lock (MelravikDebug._lockObject)
            {
                // Errors skip the errorLevel and category checks. They are always offered to the
                // handlers, and they are stored in history when their category is enabled.
                AddHistoryEntry(new HistoryEntry(FindCategoryOrDefault(id), message, ErrorLevel.Error));
                LogEvent.Error(message as string);
                // Sent with isError true and an "[error] " prefix; warnings below use "[warning] "
                // and also pass isError true.
                _Trace("[error] " + (message as string), true);
            }
        }

        private static void TraceWarningInternal(int id, object message)
        {
            // protect our output sequencing
            lock (MelravikDebug._lockObject)
            {
                AddHistoryEntry(new HistoryEntry(FindCategoryOrDefault(id), message, ErrorLevel.Warning));
                LogEvent.Warning(message as string);
                _Trace("[warning] " + (message as string), true);
            }
        }

        public static string GetRecentHistoryString(int countRequested, string eol = "\n")
        {
            List<HistoryEntry> entries = MelravikDebug.GetRecentHistory(countRequested);
            string msg = "";
            foreach (var entry in entries)
            {
                // Each line looks like "[Warning][GameAI]: text" followed by eol.
                var messageText = entry._message.ToString();
                msg += "[" + entry._errorLevel.ToString() + "][" + entry.Category.Name + "]: ";
                msg += messageText + eol;
            }
            return msg;
        }

        [Conditional("ENABLE_TRACE")]
        public static void Trace(string line)
        {
            // Plain traces use the General category.
            TraceInternal(Category.General, line);
        }

        /// <summary>
        /// The text goes out as it is, with no formatting; isError sends it as an error.
        /// </summary>
        [Conditional("ENABLE_TRACE")]
        public static void Trace(string text, bool isError)
        {
            if (isError)
                TraceErrorInternal(Category.General, text);
            else
                TraceInternal(Category.General, text);
        }

        [Conditional("ENABLE_TRACE")]
        public static void Trace(string format, params object[] args)
        {
            // The string is formatted before TraceInternal runs, so the cost is paid even when
            // errorLevel, the category or DisableNonErrorOutput suppresses the output.
            TraceInternal(Category.General, String.Format(format, args));
        }

        [Conditional("ENABLE_TRACE")]
        public static void Trace(int category, string format, params object[] args)
        {
            TraceInternal(category, String.Format(format, args));
        }

        [Conditional("ENABLE_TRACE")]
        public static void Trace(int category, string message)
        {
            TraceInternal(category, message);
        }


        /// <summary>
        /// Unlike the Trace overloads, the Error and Warning overloads carry no Conditional
        /// attribute, so calls to them stay in place when ENABLE_TRACE is undefined at the call
        /// site.
        /// </summary>
        public static void Error(string line)
        {
            TraceErrorInternal(Category.General, line);
        }

        public static void Error(string format, params object[] args)
        {
            TraceErrorInternal(Category.General, String.Format(format, args));
        }

        public static void Error(int category, string message)
        {
            TraceErrorInternal(category, message);
        }


        public static void Warning(string line)
        {
            TraceWarningInternal(Category.General, line);
        }

        public static void Warning(string format, params object[] args)
        {
            TraceWarningInternal(Category.General, String.Format(format, args));
        }

        public static void Warning(int category, string message)
        {
            TraceWarningInternal(category, message);
        }

        public static void LogError(string message)
        {
            Error(Category.General, message);
        }


        [Conditional("ENABLE_TRACE")]
        public static void TraceOne(string message)
        {
            // A message still in the retained history is skipped, so a repeated message is traced
            // once until the original ages out of the last 256 stored entries.
            if (!InHistory(message))
                Trace(Category.General, message);
        }

        #endregion
    }

}
#pragma warning restore 1591
