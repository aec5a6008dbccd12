/*
 * Logging sink contract with plain and format overloads for each severity, plus Event, which takes
 * LogEventType flags.
 */
using System;

namespace Dalnorex.Utility
{
    [Flags]
    public enum LogEventType
    {
        None = 0,
        Information = 0x01,
        Warning = 0x02,
        Error = 0x04,
        /// <summary>
        /// Types masks the three type bits (0x7) and Levels masks the three level bits (0x1c0), so
        /// Error|Level2 (0x84) splits into 0x04 and 0x80.
        /// </summary>
        Types = 0x7,
        Level1 = 0x40,
        Level2 = 0x80,
        Level3 = 0x100,
        Levels = 0x1c0
    }

    public interface IEventLogHandler
    {
        void Error(string message);
        void Error(string format, params object[] args);
        void Information(string message);
        void Information(string format, params object[] args);
        void Warning(string message);
        void Warning(string format, params object[] args);
        void Event(LogEventType type, string message);
        void Event(LogEventType type, string format, params object[] args);
    }
}
