/// <summary>
/// Holds a notification setting, web and device flags with their original values, and sub-types.
/// </summary>
public class NotificationData
{
	public string Name;
	public string Tag;
	public bool Active;
	public NotificationData[] SubTypes;
	public bool Web;
	public bool Device;
	public bool WebOriginal;
	public bool DeviceOriginal;
}
