/*
 * Writes log messages to a Windows event log on the local machine under the given log and source,
 * mapping each severity to an event entry type. The LogEventType overloads pass the whole flag
 * value as the event ID and turn its type bits into an entry type through TranslateType.
 */
using System;
using System.Diagnostics;

namespace Dalnorex.Utility
{
    public class WindowsEventLogHandler : IEventLogHandler
    {
        private EventLog Log;

        public WindowsEventLogHandler(string log = "Application", string source = "Application")
        {
            // Environment.MachineName addresses the local machine by name.
            Log = new EventLog(log, Environment.MachineName, source);
        }
        public void Error(string message)
        {
            Log.WriteEntry(message, EventLogEntryType.Error);
        }

        public void Error(string format, params object[] args)
        {
            // string.Format throws FormatException for a bad format or too few arguments, and
            // nothing is written.
            Log.WriteEntry(string.Format(format, args), EventLogEntryType.Error);
        }

        public void Information(string message)
        {
            Log.WriteEntry(message, EventLogEntryType.Information);
        }

        public void Information(string format, params object[] args)
        {
            Log.WriteEntry(string.Format(format, args), EventLogEntryType.Information);
        }

        public void Warning(string message)
        {
            Log.WriteEntry(message, EventLogEntryType.Warning);
        }

        public void Warning(string format, params object[] args)
        {
            Log.WriteEntry(string.Format(format, args), EventLogEntryType.Warning);
        }

        public void Event(LogEventType type, string message)
        {
            // The event ID is the full flag value and the category is the level bits:
            // Warning|Level2 (0x82) gives ID 130 and category 128.
            Log.WriteEntry(message, TranslateType(type), (int)type, (short)((int)type & (int)(LogEventType.Levels)));
        }

        public void Event(LogEventType type, string format, params object[] args)
        {
            // Unlike the plain overload, this one passes no category.
            Log.WriteEntry(string.Format(format, args), TranslateType(type), (int)type);
        }

        private EventLogEntryType TranslateType(LogEventType flags)
        {
            // Only the type bits are compared. A mix such as Warning|Error (0x6) matches no case
            // and falls to the default, so it becomes Information.
            switch (flags & LogEventType.Types)
            {
                default:
                case LogEventType.None:
                case LogEventType.Information:
                    return EventLogEntryType.Information;
                case LogEventType.Warning:
                    return EventLogEntryType.Warning;
                case LogEventType.Error:
                    return EventLogEntryType.Error;
            }
        }
    }
}
