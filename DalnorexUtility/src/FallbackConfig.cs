namespace Dalnorex.Utility
{
	/// <summary>
	/// A config that reads from a main config and falls back to a second config when a value is missing.
	/// </summary>
	public class FallbackConfig : IConfigManager
	{
		/// <summary>
		/// The config consulted first.
		/// </summary>
		public IConfigManager MainConfig { get; set; }

		/// <summary>
		/// The config consulted when the main config has no value.
		/// </summary>
		public IConfigManager Fallback { get; set; }

		/// <summary>
		/// Gets the config value.
		/// </summary>
		/// <param name="key">The config key.</param>
		public string this[string key]
		{
			get
			{
				// A null from the main config, meaning the key is absent, falls through to
				// Fallback. An empty string does not fall through. Both configs must be set.
				return MainConfig[key] ?? Fallback[key];
			}
		}
	}
}
