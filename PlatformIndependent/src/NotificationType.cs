/// <summary>
/// Slots of GWUserData.NotificationsEnabled: slot 0 is the device, slot 1 the web alerts.
/// </summary>
public enum NotificationType
{
	WebAlerts = 1,
}

/// <summary>
/// Values stored in GWUserData.NotificationsEnabled; 1 means on.
/// </summary>
public enum NotificationState
{
	On = 1,
}
