using System;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Configuration options for Dalnorex.
	/// </summary>
	public static class AppGlobal
	{
		/// <summary>
		/// A delegate for getting boolean conditions within the pipeline.
		/// </summary>
		public delegate bool IsConditionDelegate();

		/// <summary>
		/// Configuration.
		/// </summary>
		public static IConfigManager Config = new NullConfig();
		/// <summary>
		/// Instance of the debug profiler (or replacement) to use in this app.
		/// </summary>
		public static IMicroProfiler Profiler = new NullProfiler();

		/// <summary>
		/// Delegate for determining whether app is paused.
		/// </summary>
		public static IsConditionDelegate IsPaused = delegate {
			// The default reports the app as never paused until a host replaces this delegate.
			return false;
		};
	}
}
