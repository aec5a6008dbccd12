/*
 * Adds gold, souls and XP bonus labels to the single-reward display, shown only for skin rewards.
 * After the base help text is set, the skin is looked up by reward id. Non-skin rewards or an
 * unknown skin hide all three labels; otherwise each shows a localised bonus.
 */
using UnityEngine;

public class RewardSinglePopupArmorDisplayItem : RewardSinglePopupDisplayItem
{
    public UILabel GoldBonus;
    public UILabel SoulsBonus;
    public UILabel XPBonus;

    protected override void SetHelpText(GWShopData.RewardTypes rewardType, bool isSubscription)
    {
        base.SetHelpText(rewardType, isSubscription);

        if (rewardType != GWShopData.RewardTypes.Skin)
        {
            EnableBonusDisplay(false);
            return;
        }

        EnableBonusDisplay(true);

        AvatarSkin skin = GWGameState.Inst.WorldData.GetAvatarSkin(Reward.RewardId);
        if (skin == null)
        {
            EnableBonusDisplay(false);
            return;
        }

        GoldBonus.TextId("[COSTUME_GOLD_BONUS]", HelperFunctions.LocalizeInt(skin.Bonus_Gold));
        SoulsBonus.TextId("[COSTUME_SOUL_BONUS]", HelperFunctions.LocalizeInt(skin.Bonus_Souls));
        XPBonus.TextId("[COSTUME_XP_BONUS]", HelperFunctions.LocalizeInt(skin.Bonus_XP));
    }

    /// <summary>
    /// Each label is null-checked, so prefabs may omit any of them.
    /// </summary>
    protected void EnableBonusDisplay(bool enable)
    {
        if (GoldBonus != null)
        {
            GoldBonus.gameObject.SetActive(enable);
        }

        if (SoulsBonus != null)
        {
            SoulsBonus.gameObject.SetActive(enable);
        }

        if (XPBonus != null)
        {
            XPBonus.gameObject.SetActive(enable);
        }
    }
}
