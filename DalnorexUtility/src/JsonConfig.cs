using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalnorex.Utility
{

	/// <summary>
	/// A Config class where configuration values are stored in a json string.
	/// </summary>
	public class JsonConfig : IConfigManager
	{
		private Dictionary<string, string> _configData;

		public string this[string key]
		{
			get
			{
				string value;
				// A missing key leaves value null, which marks "not set" for FallbackConfig.
				_configData.TryGetValue(key, out value);
				return value;
			}
		}

		public JsonConfig(string data)
		{
			// The JSON must be a flat object whose values are all strings.
			_configData = JsonConverter.Converter.ToObject<Dictionary<string, string>>(data);
		}
	}
}
