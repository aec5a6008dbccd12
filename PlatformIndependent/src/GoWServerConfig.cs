using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Server addresses read from the server status file: the game functions, the asset servers in the
/// order they are tried, and the help pages by id.
/// </summary>
public class GoWServerConfig
{
	/// <summary>
	/// Base address of the asset server in use. Empty until the status file has been read; asset
	/// downloads wait for it.
	/// </summary>
	public static string DATA_SERVER_ASSETS_URL = string.Empty;

	public string ParseURL;

	public string[] AssetsURLs;

	public Dictionary<string, string> ExternalLinks;

	/// <summary>
	/// Which of AssetsURLs is in use.
	/// </summary>
	[JsonIgnore]
	public int AssetsURLIndex;
}
