/*
 * Fills the underworld tab of a player profile. Total faction renown decides whether the no-renown
 * group or the faction list shows, and the owned/used kingdom count for map index 1 goes into a
 * coloured label. Each released kingdom on that map with positive renown is collected. Those at
 * status 2 or more add their fourth renown task level to the treasure hoard highest, total and
 * average. Up to three collected factions, in descending renown, each get a small info entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProfileMenuTabUnderworld : ProfileMenuTab
{
    public GWSizer FactionSmallInfoParent;
    public FactionInfoSmall FactionInfoSmallPrefab;
    public UILabel TotalFactionRenownLabel;
    public UILabel FactionCountLabel;
    public GameObject NoFactionRenownGroup;
    public UILabel HighestTreasureHoardLevelLabel;
    public UILabel AverageTreasureHoardLevelLabel;
    public UILabel TotalTreasureHoardLevelsLabel;

    const int MAX_FACTIONS_DISPLAYED = 3;

    protected override IEnumerator InitProfileDataAsync(GWUserData userData)
    {
        int totalFactionRenown = userData.TotalFactionRenown;

        // The two groups are complementary: renown of zero or less shows only the no-renown group.
        NoFactionRenownGroup.SetActive(0 >= totalFactionRenown);

        FactionSmallInfoParent.gameObject.SetActive(0 < totalFactionRenown);

        TotalFactionRenownLabel.TextId(HelperFunctions.LocalizeInt(totalFactionRenown));

        // Map index 1 is used for every underworld kingdom lookup below.
        int underworldMapIndex = 1;
        string factionCount = HelperFunctions.ColourString(ParentProfileMenu.CountsColour,
            HelperFunctions.LocalizeInt(userData.CountKingdomsOwned(underworldMapIndex)) + "/" +
            GWGameState.Inst.KingdomDataMgr.GetNumKingdomsUsed(underworldMapIndex));

        FactionCountLabel.TextId("[FACTIONS:N]", factionCount);

        int highestTreasureHoardLevel = 0;
        int totalTreasureHoardLevel = 0;
        int validFactionCount = 0;

        List<Coroutine> runningCoroutines = new List<Coroutine>();

        if (0 < totalFactionRenown)
        {
            List<int> allFactionsWithRenown = new List<int>();
            List<KingdomData> kingdomList = KingdomDataMgr.Inst.GetReleasedKingdoms(underworldMapIndex);
            for (int i = 0; i < kingdomList.Count; i++)
            {
                GWProgress kingdomData = userData.GetKingdomProgressData(kingdomList[i].Id);

                if (kingdomData == null || kingdomData.Renown <= 0)
                {
                    continue;
                }

                allFactionsWithRenown.Add(kingdomList[i].Id);

                if (2 <= kingdomData.Status)
                {
                    // Index 3 of RenownTaskLevels is read as the treasure hoard level, and missing
                    // or shorter arrays count as 0.
                    int treasureHoardLevel = kingdomData.RenownTaskLevels != null && kingdomData.RenownTaskLevels.Length > 3 ? kingdomData.RenownTaskLevels[3] : 0;

                    highestTreasureHoardLevel = Mathf.Max(highestTreasureHoardLevel, treasureHoardLevel);
                    totalTreasureHoardLevel += treasureHoardLevel;
                    ++validFactionCount;
                }
            }

            // FactionSort reads renown from ParentProfileMenu.HeroProfileData, not from the
            // userData argument.
            allFactionsWithRenown.Sort(FactionSort);

            for (int i = 0; i < allFactionsWithRenown.Count && i < MAX_FACTIONS_DISPLAYED; ++i)
            {
                // A new child entry is instantiated per faction, at most MAX_FACTIONS_DISPLAYED of
                // them.
                FactionInfoSmall smallInfo = FactionSmallInfoParent.gameObject.InstantiateChild(FactionInfoSmallPrefab);
                smallInfo.SetData(userData, allFactionsWithRenown[i]);

            }

            FactionSmallInfoParent.ForceRefresh();
        }

        // This is an integer average, and Max(1, …) avoids dividing by zero when no faction
        // qualifies. Example: levels 3 and 4 give 7 / 2 = 3.
        AverageTreasureHoardLevelLabel.text = HelperFunctions.LocalizeInt(totalTreasureHoardLevel / Mathf.Max(1, validFactionCount));
        HighestTreasureHoardLevelLabel.text = HelperFunctions.LocalizeInt(highestTreasureHoardLevel);
        TotalTreasureHoardLevelsLabel.text = HelperFunctions.LocalizeInt(totalTreasureHoardLevel);

        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            yield return runningCoroutines[i];
        }
    }

    /// <summary>
    /// Orders higher renown first. Equal renown returns a random sign, so tied factions can come
    /// out in varying order.
    /// </summary>
    private int FactionSort(int a, int b)
    {
        GWUserData heroData = ParentProfileMenu.HeroProfileData;
        int aRenown = heroData.GetKingdomRenown(a);
        int bRenown = heroData.GetKingdomRenown(b);

        if (aRenown == bRenown)
        {
            return Random.value < 0.5f ? -1 : 1;
        }
        else
        {
            return bRenown.CompareTo(aRenown);
        }
    }
}
