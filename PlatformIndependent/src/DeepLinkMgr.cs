/*
 * Receives a deep link string, strips its URL prefix and stores the rest in DeepLinkReceived. Once
 * the world map is entered, it also hands the link to GWGameState and ignores further links for a
 * timeout.
 */
using System;
using UnityEngine;

public class DeepLinkMgr : MonoBehaviour
{
    public static string DeepLinkReceived = null;

    static bool ignoreDeepLink = false;

    // Use this for initialization
    void Start()
    {

    }

    static Action cdv;

    public void onDeeplink(string deepLink)
    {
        ProcessDeepLink(deepLink);
    }

    public static void ProcessDeepLink(string deepLink)
    {
        if (ignoreDeepLink)
            return;

        string dataString = deepLink.Replace("gemsofwar://?", string.Empty);
        DeepLinkReceived = dataString;

        // check if already in WorldMap
        if ((GWMaster.Inst != null && GWMaster.Inst.WorldMapIsEntered) 
            && (GWGameState.Inst != null))
        {
            GWGameState.Inst.HandleDeepLink();
            ignoreDeepLink = true;

            // The ignore window lasts Parse_Timeout seconds, or 15 seconds when no feature data is
            // loaded.
            float parseTimeout = GWGameState.Inst.Features != null ? GWGameState.Inst.Features.Parse_Timeout : 15;
            HelperFunctions.DoActionAfterDelay(() =>
            {
                ignoreDeepLink = false;
            }, parseTimeout);
        }
    }
}
