using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Container for two lists of strings and floats. Used to serialize match results into same length sorted lists.
/// </summary>
[JsonConverter(typeof(StringFloatKvpListConverter))]
public class StringFloatKvpList
{
	public List<string> Keys { get; private set; }
	public List<float> Vals { get; private set; }


	public StringFloatKvpList()
	{
		Keys = new List<string>();
		Vals = new List<float>();
	}

	/// <summary>
	/// Appends to both lists together, so Keys and Vals stay the same length and index i pairs
	/// them. The converter relies on this.
	/// </summary>
	public void Add(string key, float val)
	{
		Keys.Add(key);
		Vals.Add(val);
	}
}
