/*
 * Builds the platform setup object for the platform layer. GetPlatformData takes the Android
 * variant, which fills in a store key and uses the running application's identifier as AppId. Only
 * if that result is non-null does it attach the stat list from GWStats, the achievement list from
 * GWAchievements and a fixed rich-presence table. The other per-platform builders return new
 * objects with no fields set.
 */
using PlatformIndependent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class GWPlatformInit
{
	public static PlatformInit GetPlatformData()
	{
		PlatformInit platformData = null;

        // attempt to load the Android data (fairly universal).
        platformData = GetAndroidData();

        // if we did find something, let's load our rich presences and user stats
        if (platformData != null)
        {
			platformData.UserStats = GWStats.GetStats();
			platformData.Achievements = GWAchievements.GetAchievements();
			platformData.RichPresenceItems = GetRichPresenceData();
		} 

		// This is null only when the chosen builder returned null, and then no stats, achievements
		// or rich presences are attached.
		return platformData;
    }

    private static PlatformInit GetSteamData()
    {
        SteamInit steamData = new SteamInit();
        return steamData;
    }

    private static PlatformInit GetPS4Data()
    {
        PlatformInit ps4Data = new PlatformInit();
        return ps4Data;
    }

    private static PlatformInit GetXB1Data()
    {
        PlatformInit xb1Data = new PlatformInit();
        return xb1Data;
    }

    private static PlatformInit GetSwitchData()
    {
        PlatformInit switchData = new PlatformInit();
        return switchData;
    }

    private static PlatformInit GetAndroidData()
    {
		return new PlatformInit()
		{
			APIKey = "YOUR_STORE_LICENSE_KEY",
			AppId = Application.identifier
		};
    }

    private static PlatformInit GetiOSData()
    {
        PlatformInit iOSData = new PlatformInit();
        return iOSData;
    }

    private static PlatformInit GetNotImplementedData()
    {
        // Logs the current Application.platform value by name. It returns an empty
        // ResourceFileNames array, so a caller iterating it loops zero times.
        Debug.LogError("Platform " + Application.platform.ToString() + " does not have a valid PlatformInit class. Please implement one!");
        return new PlatformInit() { ResourceFileNames = new string[0] };
    }

    public static RichPresenceObject[] GetRichPresenceData()
    {
        // Array order follows the Add calls, giving nine entries: index 0 is Arena and index 8 is
        // Explore. Each pairs a presence key with a bracketed string token.
        List<RichPresenceObject> richPresences = new List<RichPresenceObject>();

        richPresences.Add(new RichPresenceObject("Arena", "[Rich_Presence_String_00]"));
        richPresences.Add(new RichPresenceObject("Challenge", "[Rich_Presence_String_01]"));
        richPresences.Add(new RichPresenceObject("Defend", "[Rich_Presence_String_02]"));
        richPresences.Add(new RichPresenceObject("Invade", "[Rich_Presence_String_03]"));
        richPresences.Add(new RichPresenceObject("Quest", "[Rich_Presence_String_04]"));
        richPresences.Add(new RichPresenceObject("Shell", "[Rich_Presence_String_05]"));
        richPresences.Add(new RichPresenceObject("Shop", "[Rich_Presence_String_06]"));
        richPresences.Add(new RichPresenceObject("Treasure", "[Rich_Presence_String_07]"));
		richPresences.Add(new RichPresenceObject("Explore", "[Rich_Presence_String_08]"));

		return richPresences.ToArray();
    }
}
