/*
 * Keeps the list of trophies and awards them: the Award helpers test a condition against the local
 * user's data and pass it to AwardTrophyChecked, which looks the trophy up by exact name and skips
 * missing or already awarded ones. AwardTrophy marks a trophy awarded locally and then sends the
 * award request through GWAwardTrophyLoader. Awake starts with an empty Trophies list, so lookups
 * find nothing until it is filled.
 */
using UnityEngine;
using System.Collections.Generic;

public class GWTrophyMgr : MonoBehaviour
{
    private const int CHECK_TROPHIES_INTERVAL = 20;

    /// <summary>
    /// Returns null when no GWGameState exists, rather than throwing.
    /// </summary>
    public static GWTrophyMgr Inst
    {
        get
        {
            return (GWGameState.Inst == null) ? null : GWGameState.Inst.TrophyMgr;
        }
    }

    public List<GWTrophy> Trophies { get; set; }

    public int HeroLevel { get; private set; }

    public int TroopCount { get; private set; }

    public int KingdomCount { get; private set; }

    public int PvPRank { get; private set; }

    public bool ChangedTroopCount { get; private set; }

    public bool ForceCheckTroopCount { get; set; }

    public bool InGuild { get; private set; }

    public int HighestChallenge { get; private set; }

    public bool HaveEverPvPd { get; private set; }

    /// <summary>
    /// TrophyNames is already constructed by its field initializer when Awake runs, so the names
    /// can be appended here.
    /// </summary>
    private void Awake()
    {
        Trophies = new List<GWTrophy>();
        TrophyNames.Add("Double Digits");
        TrophyNames.Add("Silver Platter");
        TrophyNames.Add("Golden Jubilee");
        TrophyNames.Add("Centurion");
        TrophyNames.Add("Robber Baron");
        TrophyNames.Add("Arch Duke");
        TrophyNames.Add("Prince Regent");
        TrophyNames.Add("King of Kings");
        TrophyNames.Add("Rabble Rouser");
        TrophyNames.Add("Raid Leader");
        TrophyNames.Add("General");
        TrophyNames.Add("Student");
        TrophyNames.Add("Team Player");
        TrophyNames.Add("Challenger");
        TrophyNames.Add("Champion");
        TrophyNames.Add("Brawler");
        TrophyNames.Add("Fashionista");
        TrophyNames.Add("Mentor");
        TrophyNames.Add("Treasure Hunter");
        TrophyNames.Add("Mythical Creature");
        TrophyNames.Add("Power Up");
        TrophyNames.Add("The Hero's Journey");
        TrophyNames.Add("Professor Campbell Would Be Proud...");
        TrophyNames.Add("Champion of PvP");
        TrophyNames.Add("Obtainer of Rare Antiquities");
        TrophyNames.Add("Counselor");
        TrophyNames.Add("The Emperor");
        TrophyNames.Add("Team Synergy");
        TrophyNames.Add("I'm Not Scared Of The Boogeyman");
        TrophyNames.Add("Hordemaster");
        TrophyNames.Add("Game Breaker");
        TrophyNames.Add("The Other Side of Dawn");
        TrophyNames.Add("Sentinel Prime");
        TrophyNames.Add("Olympus Has Fallen");
        TrophyNames.Add("Gladiator");
        TrophyNames.Add("Reaver");
        TrophyNames.Add("Defender");
        TrophyNames.Add("Soul Legion");
        TrophyNames.Add("Dark Ritual");
        TrophyNames.Add("Onwards and Upwards");
        TrophyNames.Add("Master of Strength");
        TrophyNames.Add("Siegebreaker");
        TrophyNames.Add("Godslayer");
        TrophyNames.Add("Shiny Distraction");
        TrophyNames.Add("A Friend in Need");
        TrophyNames.Add("A Friend Indeed");
        TrophyNames.Add("I Have the Power");
        TrophyNames.Add("Now This is a Knife");
        TrophyNames.Add("We are the Champions");
        TrophyNames.Add("A Whole New (Under)World");
        TrophyNames.Add("Die Another Day");
        TrophyNames.Add("Kind of a Big Deal");
        TrophyNames.Add("Scrooge McMoa");
        TrophyNames.Add("Exalted");
        TrophyNames.Add("IDDQD");
        TrophyNames.Add("Millennial");
        TrophyNames.Add("Colonel Muster'd");
        TrophyNames.Add("The Land Down Under");
        TrophyNames.Add("People Know Me");
		TrophyNames.Add("It's Been an Honor");
		TrophyNames.Add("Real Housewives of Krystara");
        TrophyNames.Add("The Real MVP");
    }

    private List<string> TrophyNames = new List<string>();
    
    public bool AwardUserLevelAward(string checkName, int checkLevel)
    {
        return AwardTrophyChecked(checkName, (GWGameState.Inst.UserData.Level >= checkLevel));
    }

    /// <summary>
    /// Counts kingdoms owned on the given map type, the main map by default.
    /// </summary>
    public bool AwardMapTypeCountAward(string checkName, int checkCount, WorldMapManager.MapType mapType = WorldMapManager.MapType.Main)
    {
        return AwardTrophyChecked(checkName, (GWGameState.Inst.UserData.GetKingdomsOwned((int)mapType).Count >= checkCount));
    }

    /// <summary>
    /// Qualifies when the user's PvPTier is at or below checkRank; for example tier 3 meets a
    /// checkRank of 5.
    /// </summary>
    public bool AwardPvPRankAward(string checkName, int checkRank)
    {
        return AwardTrophyChecked(checkName, (GWGameState.Inst.UserData.PvPTier <= checkRank));
    }

    public bool AwardTroopLevelAward(string checkName, int checkAmount)
    {
        return AwardTrophyChecked(checkName, ( GWGameState.Inst.UserData.GetMaximumTroopLevel() >= checkAmount));
    }

    /// <summary>
    /// Qualifies once any troop the user owns reaches rarity 5 or higher.
    /// </summary>
    public bool AwardTroopAscendAward()
    {
        const string checkName = "Mythical Creature";
        return AwardTrophyChecked(checkName, (GWGameState.Inst.UserData.GetMaximumTroopRarity() >= 5));
    }

    /// <summary>
    /// Both checks run before combining, so a power of 5 or more can award both trophies in one
    /// call; the result is true if either was awarded.
    /// </summary>
    public bool AwardKingdomPowerAward(int highestKingdomPower)
    {
        const string checkName = "Power Up";
        var award1 = AwardTrophyChecked(checkName, (highestKingdomPower >= 2));

        const string checkName2 = "I Have the Power";
        var award2 = AwardTrophyChecked(checkName2, (highestKingdomPower >= 5));

        return (award1 || award2);
    }

    /// <summary>
    /// Awards the trophy with matching name, if award variable is true and the trophy has not
    /// already been awarded to the user.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="award">If set to <c>true</c> award.</param>
    public bool AwardTrophyChecked( string name, bool award = true )
    {
        if (!award)
        {
            return false;
        }

        GWTrophy trophy = null;
        if (trophy == null)
        {
            // The name match is exact and case-sensitive, unlike AwardTrophyByName.
            trophy = Trophies.Find(el => el.Name == name);
        }

        if (trophy == null)
        {
            return false;
        }

        if (trophy.Awarded)
        {
            return false;
        }

        // Returns true as soon as the award is started, without waiting for the returned request.
        AwardTrophy(trophy);
        return true;
    }

    /// <summary>
    /// Fires off a web request that awards the trophy. Also updates the local user state.
    /// </summary>
    /// <param name="trophyName">Trophy name.</param>
    public Coroutine AwardTrophyByName(string trophyName)
    {
        // Compares upper-cased names, so the lookup ignores case; an unknown name passes null and
        // AwardTrophy returns null.
        return AwardTrophy(Trophies.Find(trophy => trophy.Name.ToUpper() == trophyName.ToUpper()));
    }

    public Coroutine AwardTrophyById(int trophyId)
    {
        // An unknown id passes null, which AwardTrophy turns into a null result.
        return AwardTrophy(Trophies.Find(trophy => trophy.Id == trophyId));
    }

    /// <summary>
    /// Sets Awarded before sending the request, so further calls for the same trophy return null
    /// even while the request is pending.
    /// </summary>
    public Coroutine AwardTrophy(GWTrophy trophy)
    {
        if (trophy == null || trophy.Awarded)
        {
            return null;
        }

        trophy.Awarded = true;
        return GWAwardTrophyLoader.DoRequest(trophy.Id);
    }
}
