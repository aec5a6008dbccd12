/*
 * Holds what a PvP match awarded and reports it to analytics. SendRewardDataToAnalytics collects a
 * currency delta for each positive amount of gems, souls, gold, glory and keys, wraps the list
 * under the "virtualCurrencies" key and passes it with the caller's ids to
 * GoWUtilities.SendTransactionEvent.
 */
using System.Collections.Generic;
using Port;

/// <summary>
/// Contains the reward data for a PvP match 
/// </summary>
public class GWPvPRewardData
{
    public int Victories;
    public int Souls;
    public int Gold;
    public int Glory;
    public int Gems;
    public int Keys;
    public int Defeats;

    public void SendRewardDataToAnalytics(string transactorId, string transactionType, string transactionName)
    {
        var inCurrencies = new List<GenericObject>();
        // Amounts of zero or below add nothing, so a match with no rewards still sends an event,
        // with an empty currency list.
        if (Gems > 0)
        {
            HelperExtensions.DeltaAddVirtualCurrencyGems(inCurrencies, Gems);
        }
        if (Souls > 0)
        {
            HelperExtensions.DeltaAddVirtualCurrencySouls(inCurrencies, Souls);
        }
        if (Gold > 0)
        {
            HelperExtensions.DeltaAddVirtualCurrencyGold(inCurrencies, Gold);
        }
        if (Glory > 0)
        {
            HelperExtensions.DeltaAddVirtualCurrencyGlory(inCurrencies, Glory);
        }
        if (Keys > 0)
        {
            HelperExtensions.DeltaAddVirtualCurrencyKeyType(inCurrencies, RewardKeyType.GoldKeys, Keys);
        }

        GenericObject popUpCustomData = new GenericObject(new object[] { "virtualCurrencies", inCurrencies });
        GoWUtilities.SendTransactionEvent(null, popUpCustomData, transactorId, transactionType, transactionName);


    }

}
