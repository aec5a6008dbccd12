/// <summary>
/// One notice from the server status file. nType 0 means nothing to report; 1 to 3 are rising
/// severities.
/// </summary>
public class ServerStatus
{
	public int nType;

	/// <summary>
	/// Localization key or text of the notice.
	/// </summary>
	public string DescriptionLocalized;

	/// <summary>
	/// Page with more about the notice; empty when there is none.
	/// </summary>
	public string sURL;
}
