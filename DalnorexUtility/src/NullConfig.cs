namespace Dalnorex.Utility
{
	/// <summary>
	/// A default implementation of the config class that does nothing.
	/// </summary>
	public class NullConfig : IConfigManager
	{
		/// <summary>
		/// Returns a null object
		/// </summary>
		/// <param name="key">The config key (ignored).</param>
		/// <returns>Null, always null.</returns>
		public string this[string key]
		{
			get
			{
				// Always null, so every key falls through in FallbackConfig, and CounterTracking
				// uses an empty prefix.
				return null;
			}
		}
	}
}
