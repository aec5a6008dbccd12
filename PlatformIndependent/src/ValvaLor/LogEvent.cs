using System.Collections.Generic;
using Dalnorex.Utility;

namespace ValvaLor
{
	/// <summary>
	/// Provides methods that route informational, warning, and error events that occur at runtime to implementations of <see cref="IEventLogHandler"/>.
	/// The methods indicated below should be used to record what is occurring at runtime (when specific code events take place).  Most of these methods allow for the inclusion of custom
	/// text and allow for the use of simple <see cref="string.Format(string, object[])"/>-type syntax.  All events are routed to each instance provided to this class's members.
	/// </summary>
	public static class LogEvent
	{
		/// <summary>
		/// The collection of <see cref="IEventLogHandler"/>s that will be notified of events via this class.
		/// </summary>
		public static List<IEventLogHandler> Handlers = new List<IEventLogHandler>();

		/// <summary>
		/// Fires a new error event with the given text.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Error(string message)
		{
			// Handlers run in list order. An exception from one handler stops the ones after it.
			// With an empty list the event is dropped silently. Adding or removing a handler from
			// inside a handler call breaks this foreach with InvalidOperationException.
			foreach (var handler in Handlers)
				handler.Error(message);
		}

		/// <summary>
		/// Fires a new error event with the given format and parameters.
		/// </summary>
		/// <param name="format">The format of the message.</param>
		/// <param name="args">The parameters to insert into the format string.</param>
		public static void Error(string format, params object[] args)
		{
			// The format and args are passed through unformatted, so each handler does its own
			// formatting. A malformed format string raises nothing here when no handler formats
			// it.
			foreach (var handler in Handlers)
				handler.Error(format, args);
		}

		/// <summary>
		/// Fires a new informational event with the given text.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Information(string message)
		{
			// Informational events follow the same ordering and exception rules as Error.
			foreach (var handler in Handlers)
				handler.Information(message);
		}

		/// <summary>
		/// Fires a new informational event with the given format and parameters.
		/// </summary>
		/// <param name="format">The format of the message.</param>
		/// <param name="args">The parameters to insert into the format string.</param>
		public static void Information(string format, params object[] args)
		{
			foreach (var handler in Handlers)
				handler.Information(format, args);
		}

		/// <summary>
		/// Fires a new warning event with the given text.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Warning(string message)
		{
			foreach (var handler in Handlers)
				handler.Warning(message);
		}

		/// <summary>
		/// Fires a new warning event with the given format and parameters.
		/// </summary>
		/// <param name="format">The format of the message.</param>
		/// <param name="args">The parameters to insert into the format string.</param>
		public static void Warning(string format, params object[] args)
		{
			// Warnings follow the same ordering and exception rules as Error.
			foreach (var handler in Handlers)
				handler.Warning(format, args);
		}

		/// <summary>
		/// Fires a new event with the given text.
		/// </summary>
		/// <param name="type">The event type.</param>
		/// <param name="message">The message.</param>
		public static void Event(LogEventType type, string message)
		{
			// The event type reaches each handler unchanged. Handlers decide how each LogEventType
			// is treated.
			foreach (var handler in Handlers)
				handler.Event(type, message);
		}

		/// <summary>
		/// Fires a new event with the given format and parameters.
		/// </summary>
		/// <param name="type">The event type.</param>
		/// <param name="format">The format of the message.</param>
		/// <param name="args">The parameters to insert into the format string.</param>
		public static void Event(LogEventType type, string format, params object[] args)
		{
			foreach (var handler in Handlers)
				handler.Event(type, format, args);
		}
	}
}
