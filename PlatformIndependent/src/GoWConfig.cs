/// <summary>
/// The start-up config in use, set up by GoWConfigComponent. Ready turns true once Data is read.
/// </summary>
public class GoWConfig
{
	public static GoWConfig Inst { get; internal set; }

	public static bool Ready { get; internal set; }

	public GoWConfigData Data;

	/// <summary>
	/// The config account for this device; null when the config lists none.
	/// </summary>
	public GoWConfigEntry ActiveEntry;
}
