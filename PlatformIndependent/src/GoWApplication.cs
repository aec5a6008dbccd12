using System;
using System.Globalization;

/// <summary>
/// Application-wide settings: build platform, server environment, debug cheats and the server
/// addresses. The game-function and asset addresses come from the server status file
/// (GoWServerManager); where that file is fetched from, and the analytics address, are settings
/// read from the environment at start and can be set directly before the first request.
/// </summary>
public static class GoWApplication
{
	public enum eEnvironment
	{
		Local = -1,
		Dev = 0,
		Staging = 1,
		Production = 2,
	}

	/// <summary>
	/// The int value is sent to the server as "Platform"; the name is part of asset file names and
	/// bundle paths.
	/// </summary>
	public enum Platforms
	{
		Steam,
		iOS,
		Android,
		PS4,
		XboxOne,
		Switch,
		Count,
	}

	public static bool CHEATS = false;

	public static Platforms PLATFORM = Platforms.Android;

	public static eEnvironment EnvironmentID = eEnvironment.Production;

	/// <summary>
	/// Base URL of the game functions ("call_function" is appended). Filled from the server status
	/// file by OverwriteParseURL.
	/// </summary>
	public static string PARSE_WEB_URL = string.Empty;
	public static string PARSE_APPID = string.Empty;
	public static string PARSE_APPKEY = string.Empty;

	/// <summary>
	/// Setting GOW_STATUS_SERVER_URL: the folder the server status files are fetched from. When
	/// set, it replaces everything before the file name in the status addresses the game asks for;
	/// when empty, those addresses are used as they are.
	/// </summary>
	public static string STATUS_SERVER_URL = Environment.GetEnvironmentVariable("GOW_STATUS_SERVER_URL") ?? string.Empty;

	/// <summary>
	/// Settings GOW_DELTADNA_API_URL and GOW_DELTADNA_KEY: the analytics collector. With no URL,
	/// no analytics are sent.
	/// </summary>
	public static string DELTADNA_API_URL = Environment.GetEnvironmentVariable("GOW_DELTADNA_API_URL") ?? string.Empty;
	public static string DELTADNA_KEY = Environment.GetEnvironmentVariable("GOW_DELTADNA_KEY") ?? string.Empty;

	public static string FACEBOOK_APPID = string.Empty;
	public static string FACEBOOK_LINK = string.Empty;

	/// <summary>
	/// Country code sent with the new-player analytics event.
	/// </summary>
	public static string LOCALE = GetSystemRegion();

	private static bool NewVersionDialogShown = false;

	private static string GetSystemRegion()
	{
		try
		{
			return RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}
		catch (ArgumentException)
		{
			// The system reports no region.
			return string.Empty;
		}
	}

	public static void SetEnvironment(eEnvironment environment)
	{
		EnvironmentID = environment;
	}

	/// <summary>
	/// Local saves and downloaded assets of each environment live in their own folder; production
	/// uses the top folder.
	/// </summary>
	public static string ToPCMobSaveDataString(eEnvironment environment)
	{
		return (environment == eEnvironment.Production) ? string.Empty : environment.ToString();
	}

	/// <summary>
	/// Points the game functions at the server named by the current server config.
	/// </summary>
	public static void OverwriteParseURL()
	{
		GoWServerConfig config = (GWMaster.Inst == null) ? null : GWMaster.Inst.ServerConfig;
		if (config != null && !string.IsNullOrEmpty(config.ParseURL))
		{
			PARSE_WEB_URL = config.ParseURL;
		}
	}

	/// <summary>
	/// Sets the asset address from the current server config. With useNextServer the next asset
	/// server in the config's list is taken; false is returned when there is no other server left.
	/// </summary>
	public static bool OverwriteAssetsURLs(bool useNextServer)
	{
		GoWServerConfig config = (GWMaster.Inst == null) ? null : GWMaster.Inst.ServerConfig;
		if (config == null || config.AssetsURLs == null || config.AssetsURLs.Length == 0)
		{
			return false;
		}

		int index = config.AssetsURLIndex;
		if (useNextServer)
		{
			if (index + 1 >= config.AssetsURLs.Length)
			{
				return false;
			}
			index++;
		}

		config.AssetsURLIndex = Math.Max(0, Math.Min(index, config.AssetsURLs.Length - 1));
		GoWServerConfig.DATA_SERVER_ASSETS_URL = config.AssetsURLs[config.AssetsURLIndex];
		return true;
	}

	/// <summary>
	/// Help and community pages are named by an id; the server config maps ids to addresses. An id
	/// it does not list is taken to be an address already.
	/// </summary>
	public static string GetExternalLink(string linkId)
	{
		GoWServerConfig config = (GWMaster.Inst == null) ? null : GWMaster.Inst.ServerConfig;
		string link;
		if (linkId != null && config != null && config.ExternalLinks != null && config.ExternalLinks.TryGetValue(linkId, out link))
		{
			return link;
		}
		return linkId;
	}

	/// <summary>
	/// Tells the player once per session that the server wants a newer client.
	/// </summary>
	public static void ShowNewVersionAvailableDialog()
	{
		if (NewVersionDialogShown)
		{
			return;
		}
		NewVersionDialogShown = true;
		MessageDialog.ShowMessage("[NEW_VERSION_AVAILABLE]", "[NEW_VERSION_AVAILABLE_MESSAGE]");
	}
}
