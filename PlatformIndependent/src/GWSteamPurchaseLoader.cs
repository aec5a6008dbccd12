/*
 * Starts a Steam purchase by sending "init_steam_purchase" with the environment id. The Steam
 * response and order id from the reply are exposed as properties. Each request first resets
 * SteamResponse, OrderId and LoadComplete, so callers can poll LoadComplete to tell when the reply
 * for the current request has arrived.
 */
using UnityEngine;
using System.Collections;
using Port;
using System.Collections.Generic;

public class GWSteamPurchaseLoader : GWParseLoader<GWSteamPurchaseLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public string SteamResponse;
        public long OrderId;
    }

    public override string FunctionName => "init_steam_purchase";

    public string SteamResponse { get; protected set; }
    public long OrderId { get; protected set; }
    public bool LoadComplete { get; protected set; }

    /// <summary>
    /// Resetting here clears the results of any previous purchase: OrderId -1 stands for no order
    /// yet, and LoadComplete stays false until the reply is handled.
    /// </summary>
    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("Env", (int)GoWApplication.EnvironmentID);

        SteamResponse = null;
        OrderId = -1;
        LoadComplete = false;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // LoadComplete is set only in this method, so a request that never reaches it leaves the
        // flag false.
        LoadComplete = true;
        SteamResponse = loadResult.result.SteamResponse;
        OrderId = loadResult.result.OrderId;
        yield break;
    }

    public static GWSteamPurchaseLoader Inst
    {
        get
        {
            return (GWSteamPurchaseLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWSteamPurchaseLoader);
        }
    }

    public Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    /// <summary>
    /// Waits for any load already in progress to finish, then starts a new one, so two requests
    /// never overlap on this loader.
    /// </summary>
    private IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }

        yield return Load();
    }
}
