using System.Collections.Generic;

/// <summary>
/// The start-up config. The defaults log in with the player's own saved account on the production
/// environment and open the world map.
/// </summary>
public class GoWConfigData
{
	public List<GoWConfigEntry> Entries = new List<GoWConfigEntry>();

	public List<GoWApplication.eEnvironment> EnvironmentsShownInDebugLoginMenu = new List<GoWApplication.eEnvironment>
	{
		GoWApplication.eEnvironment.Local,
		GoWApplication.eEnvironment.Dev,
		GoWApplication.eEnvironment.Staging,
		GoWApplication.eEnvironment.Production,
	};

	/// <summary>
	/// Log in with the config's active entry.
	/// </summary>
	public bool LoginToMainConfigUser = false;

	/// <summary>
	/// Log in with the main local user saved on this device.
	/// </summary>
	public bool LoginToMainLocalUser = true;

	public GoWApplication.eEnvironment DefaultNewUserEnvironment = GoWApplication.eEnvironment.Production;

	public bool ShowWorldMap = true;

	/// <summary>
	/// Console region, part of the analytics platform name on PS4.
	/// </summary>
	public string Region = string.Empty;
}
