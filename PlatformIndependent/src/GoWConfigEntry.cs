/// <summary>
/// One account listed in the config: its login, the environment it lives in and a name to show
/// for it in the debug login menu.
/// </summary>
public class GoWConfigEntry
{
	public string Username;
	public string Password;
	public GoWApplication.eEnvironment Environment = GoWApplication.eEnvironment.Production;
	public string RefName;
	public bool BelongsToMe;
	public bool DisableSFX;
}
