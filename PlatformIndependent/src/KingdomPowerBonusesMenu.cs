/*
 * Lists every kingdom power level with its description and marks the levels the kingdom has
 * reached. The kingdom id arrives through InitData in InitialiseMenuData; OnPush then builds one
 * item per level from NumKingdomPowerLevels and selects the first item.
 */
using UnityEngine;

public class KingdomPowerBonusesItem : GWMenuChild {

    public UISprite KingdomPowerSprite;
    public UISprite Background;
    public GameObject CompletedGroup;

    public UILabel Title;
    public UILabel Subtitle;

    public void SetData(int powerRank, bool completed) {
        CompletedGroup.SetActive(completed);
        Background.spriteName = "group_inner";
        // Completed levels use "group_inner_pos" as the background; others use "group_inner".
        if (completed) {
            Background.spriteName += "_pos";
        }
        // Rank 3 gives "power_03" and the description key "[POWER_LEVEL_03_DESC]".
        KingdomPowerSprite.spriteName = "power_" + powerRank.ToString("00");


        Title.TextId("[POWER_LEVEL_N]", powerRank);
        Subtitle.TextId(string.Format("[POWER_LEVEL_{0}_DESC]", powerRank.ToString("00")));
    }
}

public class KingdomPowerBonusesMenu : GWMenu
{
    public GWButtonScrollingList PowerList;
    public KingdomPowerBonusesItem KingdomPowerBonusPrefab;

    private KingdomPowerBonusesItem[] KingdomPowerBonuses;
    private int KingdomId;

    public override void InitialiseMenuData(GWMenuData menuData) {
        InitData data = menuData as InitData;
        // Missing data, or data of another type, logs an error and closes the menu without setting
        // KingdomId.
        if (data == null) {
            Debug.LogError("Pass in kingdom id!");
            CloseMenu();
            return;
        }
        KingdomId = data.KingdomId;
    }

    public override void OnPush() {
        KingdomPowerBonuses = new KingdomPowerBonusesItem[GWGameState.Inst.Features.NumKingdomPowerLevels];
        KingdomPowerBonusesItem powerBonus;
        GWProgress kingdomProgress = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomId);
        // A kingdom with no progress data counts as level 0, so no item is marked completed.
        int kingdomPowerLevel = kingdomProgress != null ? kingdomProgress.PowerRank : 0;
        for (int i = 0; i < KingdomPowerBonuses.Length; ++i) {
            powerBonus = Instantiate(KingdomPowerBonusPrefab) as KingdomPowerBonusesItem;
            powerBonus.Init(this);
            PowerList.AddNewEntry(powerBonus);

            // Levels are 1-based; at power level 3, the items for levels 1 to 3 are marked
            // completed.
            powerBonus.SetData(i + 1, (i + 1) <= kingdomPowerLevel);

            KingdomPowerBonuses[i] = powerBonus;
        }

        // Force update
        PowerList.ItemSizer.ForceRefresh();

        // At least one power level must exist here, or index 0 is out of range.
        InitialSelectedElement = KingdomPowerBonuses[0];
        SelectedElement = InitialSelectedElement;
    }

    public class InitData : GWMenuData {
        public int KingdomId;

        public InitData(int kingdomId) {
            KingdomId = kingdomId;
        }
    }
}
