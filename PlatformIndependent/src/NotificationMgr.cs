/*
 * Reports notifications as enabled only when user data exists and its "GeneralInactive" tag check
 * passes; the retention methods do nothing.
 */
using UnityEngine;

public class NotificationMgr : MonoBehaviour
{
	public static bool NotificationsEnabled
	{
		get
		{
			if (GWGameState.Inst.UserData != null)
			{
				return GWGameState.Inst.UserData.IsNotificationEnabledForTag("GeneralInactive", 0);
			}
			return false;
		}
	}

	public static void ScheduleRetentionNotifications()
	{
	}

	public static void CancelRetentionNotifications()
	{
	}
}
