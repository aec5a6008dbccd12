using System;
using System.Collections.Generic;

namespace Dalnorex.Utility
{
	/// <summary>
	/// A static class for incrementing and decrementing counters across multiple systems
	/// </summary>
	public static class CounterTracking
	{
		/// <summary>
		/// List of counter handlers.
		/// </summary>
		public static List<ICounterHandler> Handlers = new List<ICounterHandler>();

		/// <summary>
		/// Cached on first read, so later changes to the config's "AppPrefix" are ignored.
		/// </summary>
		private static string _prefix;

		public static string Prefix
		{
			get
			{
				if (_prefix == null)
				{
					// A missing key caches an empty string, which stops the config from being read
					// again.
					_prefix = AppGlobal.Config["AppPrefix"] ?? string.Empty;
				}
				return _prefix;
			}
		}

		/// <summary>
		/// Increments a counter
		/// </summary>
		/// <param name="counter">Counter being incremented.</param>
		/// <param name="value">Amount being incremented by.</param>
		public static void IncrementCounter(string counter, int value = 1, bool use_prefix = false)
		{
			if (use_prefix)
			{
				counter = Prefix + counter;
			}

			// Handlers must not be changed while this loop runs.
			foreach (var handler in Handlers)
			{
				if (!handler.Enabled) continue;
				try
				{
					handler.IncrementCounter(counter, value);
				}
				catch (Exception)
				{
					// One exception from a handler disables it, and the other handlers still
					// receive the counter.
					handler.Enabled = false; // disable reporting, assume something is wrong
				}
			}
		}

		/// <summary>
		/// Decrements a counter
		/// </summary>
		/// <param name="counter">Counter being decremented.</param>
		/// <param name="value">Amount being decremented by.</param>
		public static void DecrementCounter(string counter, int value = 1, bool use_prefix = false)
		{
			if (use_prefix)
			{
				counter = Prefix + counter;
			}

			foreach (var handler in Handlers)
			{
				if (!handler.Enabled) continue;
				try
				{
					handler.DecrementCounter(counter, value);
				}
				catch (Exception)
				{
					handler.Enabled = false; // disable reporting, assume something is wrong
				}
			}
		}
	}
}
