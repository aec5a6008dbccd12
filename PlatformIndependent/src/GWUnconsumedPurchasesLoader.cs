/*
 * Asks the "get_unconsumed_purchases" server function which purchases are unconsumed for this
 * platform and environment, then runs each one through its matching shop entry. The reply is a
 * list of shop reference names. OnLoadFinished waits for shop data, then walks GWShopDataMgr's
 * entries and calls Purchase once per matching name. Between purchases it pauses for menu
 * transitions, dialogs and result menus. DoRequest goes through DoRequestOneAtATime, which uses
 * runningRequest so only one request runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GWUnconsumedPurchasesLoader : GWParseLoader<GWUnconsumedPurchasesLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public string[] UnconsumedItems;
    }

    public override string FunctionName { get { return "get_unconsumed_purchases"; } }

    private bool runningRequest { get; set; }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        int platform = (int)GoWApplication.PLATFORM;
        pData.Set("Platform", platform);
        pData.Set("Env", (int)GoWApplication.EnvironmentID);
    }

    protected override IEnumerator OnLoadFinished(GWUnconsumedPurchasesLoader.Data loadResult)
    {
        // Copied into a list so that names can be removed as they are handled.
        List<string> items = new List<string>(loadResult.result.UnconsumedItems);

        if (items.Count == 0)
            yield break;

        while (!GWShopDataMgr.IsAllShopDataReady)
            yield return null;


        // Names that match no shop entry stay in the list and are never purchased.
        foreach (GWShopData shopData in GWShopDataMgr.Inst.ShopDatas)
        {
            // A loop rather than an if, so repeated names are each consumed: ["Pack","Pack"] gives
            // two Purchase calls, because Remove drops one copy per pass.
            while (items.Contains(shopData.ReferenceName))
            {
                while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
                    yield return null;

                while (MessageDialog.ShowingDialog)
                    yield return null;

                Debug.Log("[GWUnconsumedPurchasesLoader] Consuming " + shopData.ReferenceName);

                items.Remove(shopData.ReferenceName);
                // LoaderIsBusy is static on GWLoader, so this clears it for every loader, not only
                // this one.
                GWLoader.LoaderIsBusy = false;
                yield return shopData.Purchase("Shop", "PURCHASE");

                // The purchase may bring up menus notifying the user
                // (e.g. "UnlocksListMenu", "RoundResultsMenu"). To prevent those menus from piling up all on top of each other,
                // wait until they are closed before progressing.
                yield return GWMaster.Inst.StartCoroutine(WaitForUnlockMenuToPop());
            }
        }

    }

    public static GWUnconsumedPurchasesLoader Inst
    {
        get { return (GWUnconsumedPurchasesLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWUnconsumedPurchasesLoader); }
    }

    private IEnumerator DoRequestOneAtATime()
    {
        // No yield falls between this check and setting the flag, so when several callers wait,
        // only the first to resume in a frame goes on.
        while (runningRequest)
        {
            yield return null;
        }

        runningRequest = true;
        yield return Load();
        runningRequest = false;

    }
    public Coroutine DoRequestLocal()
    {
        return StartCoroutine(DoRequestOneAtATime());
    }

    public static Coroutine DoRequest()
    {
        return Inst.DoRequestLocal();
    }

    /// <summary>
    /// Waits until neither the unlocks list menu nor the round results menu is open
    /// </summary>
    private IEnumerator WaitForUnlockMenuToPop()
    {
        UnlocksListMenu unlockListMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<UnlocksListMenu>();
        RoundResultsMenu roundResultsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<RoundResultsMenu>();

        while (unlockListMenu != null || roundResultsMenu != null)
        {
            yield return null;
            unlockListMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<UnlocksListMenu>();
            roundResultsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<RoundResultsMenu>();

        }
    }
}
