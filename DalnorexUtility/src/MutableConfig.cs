using System.Collections.Generic;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Mutable config utilizes a string to string dictionary to store configuration data.
	/// </summary>
	public class MutableConfig : IConfigManager
	{
		private Dictionary<string, string> _configOptions = new Dictionary<string, string>();

		/// <summary>
		/// Gets or sets the config value.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		public string this[string key]
		{
			get 
			{
				string value = null;
				_configOptions.TryGetValue(key, out value);
				return value;
			}
			set 
			{
				// Assigning null stores null, which then reads the same as a missing key.
				_configOptions[key] = value;
			}
		}
	}
}
