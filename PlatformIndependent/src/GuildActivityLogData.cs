/// <summary>
/// One guild activity log entry from the server. ActivityId indexes the activity log categories and
/// backgrounds, Data fills the entry's text and Date is in epoch seconds.
/// </summary>
public class GuildActivityLogData
{
	public int ActivityId;
	public string[] Data;
	public long Date;
	public string BackgroundFileBase;
	public string UserId;
	public string NameCode;
}
