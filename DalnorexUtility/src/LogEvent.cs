/*
 * Broadcasts logging calls: each call is forwarded unchanged to every IEventLogHandler in
 * Handlers, in list order. With an empty list, a call does nothing.
 */
using System.Collections.Generic;


namespace Dalnorex.Utility
{
		public static class LogEvent
		{
				/// <summary>
				/// Public and mutable. Changing the list while a call is iterating it makes the
				/// foreach throw InvalidOperationException, and a handler that throws stops the
				/// handlers after it.
				/// </summary>
				public static List<IEventLogHandler> Handlers = new List<IEventLogHandler>();

				public static void Error(string message)
				{
					foreach (var handler in Handlers) handler.Error(message);
				}

				public static void Error(string format, params object[] args)
				{
						foreach (var handler in Handlers) handler.Error(format,args);
				}

				public static void Information(string message)
				{
						foreach (var handler in Handlers) handler.Information(message);
				}

				public static void Information(string format, params object[] args)
				{
						foreach (var handler in Handlers) handler.Information(format, args);
				}

				public static void Warning(string message)
				{
						foreach (var handler in Handlers) handler.Warning(message);
				}

				public static void Warning(string format, params object[] args)
				{
						foreach (var handler in Handlers) handler.Warning(format, args);
				}

				public static void Event(LogEventType type, string message)
				{
						foreach (var handler in Handlers) handler.Event(type, message);
				}

				public static void Event(LogEventType type, string format, params object[] args)
				{
						// The format and arguments are passed through unformatted, so each handler
						// does its own formatting.
						foreach (var handler in Handlers) handler.Event(type,format, args);
				}
		}
}
