/*
 * Saves notification settings through the "update_settings" server function. SetupRequestData
 * converts GWGameState's notification data into a parallel array of save records. It sends that
 * array with the enabled list, the UrbanAirship channel id and the platform. OnLoadFinished
 * applies the returned hero data, then takes the server's NotificationsEnabled. DoRequest waits
 * for any running load on the registered instance before calling Load.
 */
using System.Collections;
using System.Collections.Generic;
using Port;
using UnityEngine;

public class GWUpdateSettingsLoader : GWParseLoader<GWUpdateSettingsLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }
    public class Result
    {
        public object NewHeroData;
        public int[] NotificationsEnabled;
    }

    public override string FunctionName { get { return "update_settings"; } }

    public NotificationSaveData[] NotificationDataToSave;

    protected override void SetupRequestData(GenericObject pData)
    {
        // Rebuilt on every request at the source's length; null entries stay null at their index,
        // so positions still line up.
        NotificationDataToSave = new NotificationSaveData[GWGameState.Inst.NotificationData.Length];
        for (int i = 0; i < GWGameState.Inst.NotificationData.Length; i++)
        {
            if (GWGameState.Inst.NotificationData[i] != null)
            {
                NotificationDataToSave[i] = ConvertToNotificationSaveData(GWGameState.Inst.NotificationData[i]);


                if (GWGameState.Inst.NotificationData[i].SubTypes != null)
                {
                    // Subtypes are converted one level deep; converted subtype records carry no
                    // SubTypes of their own.
                    NotificationDataToSave[i].SubTypes = new NotificationSaveData[GWGameState.Inst.NotificationData[i].SubTypes.Length];

                    for (int j = 0; j < GWGameState.Inst.NotificationData[i].SubTypes.Length; j++)
                    {
                        NotificationDataToSave[i].SubTypes[j] = ConvertToNotificationSaveData(GWGameState.Inst.NotificationData[i].SubTypes[j]);
                    }
                }
            }
        }
        pData.Set("NotificationDataToSave", NotificationDataToSave);
        pData.Set("NotificationsEnabled", GWGameState.Inst.UserData.NotificationsEnabled);

        pData.Set("ChannelId", UrbanAirshipUtilities.GetChannelId());

        int platform = (int)GoWApplication.PLATFORM;
        pData.Set("Platform", platform);
    }

    private NotificationSaveData ConvertToNotificationSaveData(NotificationData notificationData) {
        var saveData = new NotificationSaveData();

        // Two flags as ints, device first: Device true and Web false give {1, 0}.
        saveData.Enabled = new int[]
        {
            notificationData.Device ? 1 : 0,
            notificationData.Web ? 1 : 0,
        };

        return saveData;
    }

    protected override IEnumerator OnLoadFinished(GWUpdateSettingsLoader.Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        // Assigned after SetUserData finishes, so this list is the last value written to the user
        // data.
        GWGameState.Inst.UserData.NotificationsEnabled = loadResult.result.NotificationsEnabled;
    }

    public static GWUpdateSettingsLoader Inst
    {
        get { return (GWUpdateSettingsLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWUpdateSettingsLoader); }
    }

    public static Coroutine DoRequest()
    {
        return GWUpdateSettingsLoader.Inst.StartCoroutine(GWUpdateSettingsLoader.Inst.DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }

        yield return Load();
    }       

    public class NotificationSaveData
    {
        public int[] Enabled;
        public NotificationSaveData[] SubTypes;
    }
}
