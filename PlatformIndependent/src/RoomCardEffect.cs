/*
 * Effect-style room card showing a chest-upgrade icon, the treasure multiplier, the chest upgrade
 * chance and an effect description. RoomCard's load sequence calls SetText through RefreshData. It
 * then waits on the coroutine that SetCardTexture returns before marking the card ready.
 */
using UnityEngine;

public class RoomCardEffect : RoomCard
{
    public UITexture ChestIcon;

    public UILabel TreasureIncrease;
    public UILabel ChestIncreaseChance;
    public UILabel EffectDescription;

    public override void RefreshData()
    {
        base.RefreshData();
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    protected override Coroutine SetCardTexture()
    {
        if (CurrentRoomDataProgress == null)
        {
            ChestIcon.gameObject.SetActive(false);
            return null;
        }

        ChestIcon.gameObject.SetActive(true);

        DelveDataProgress delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
        // Shows the next chest level, capped at the feature maximum. With a maximum of 4,
        // ChestLevel 2 gives 3 and ChestLevel 4 gives 4; outside delve mode or without progress
        // the level is 1.
        int chestLevel = Mathf.Min(
            (GWGameState.Inst.IsDelveMode() && delveProgress != null ? delveProgress.ChestLevel : 0) + 1,
            GWGameState.Inst.Features.DelveMaxChestLevel
            );
        return IconTextureHelper.SetTextureFromType(RewardType.DelveChestUpgrade, chestLevel, ChestIcon);
    }

    protected override void SetText()
    {
        float treasureIncrease = 0f;
        float chestChance = 0f;
        string description = "-";

        // Progress values take priority over the plain room data; with neither, the card shows a
        // x1 multiplier, 0% and a dash.
        if (CurrentRoomDataProgress != null)
        {
            treasureIncrease = CurrentRoomDataProgress.GetTreasureIncrease();
            chestChance = CurrentRoomDataProgress.GetChestUpgradeChance();
            description = CurrentRoomDataProgress.RoomData.EffectDescription;
        }

        else if (CurrentRoomData != null)
        {
            treasureIncrease = CurrentRoomData.TreasureMultiplierIncrease;
            chestChance = CurrentRoomData.ChestUpgradeChance;
            description = CurrentRoomData.EffectDescription;
        }

        // Converts a percentage bonus into a multiplier, e.g. 25 becomes 1.25.
        treasureIncrease = (1 + (treasureIncrease / 100));
        TreasureIncrease.text = "x" + treasureIncrease.LocalizeFloat('#', 2);

        ChestIncreaseChance.text = chestChance + "%";

        EffectDescription.TextId(description);
    }
}
