/*
 * Fills a pet upgrade popup with one panel per bonus tier from the economy's pet effect levels.
 * RefreshData gives each tier to a BonusInfoDisplay slot, sets it up from the pet's progress,
 * hides leftover slots, then relayouts the sizer. Each slot picks a status text and label tint
 * from its tier level and the pet's progress.
 */
using UnityEngine;
using System;

public class PetUpgradeMenuBonus : PetUpgradeMenuPopup
{
    [Serializable]
    public class BonusInfoDisplay
    {
        public GameObject ParentObject;
        public GWSizerBox SizerBox;
        public UILabel Title;
        public UILabel PetsRemaining;
        public UILabel BonusInfo;

        public void Init(PetDataProgress progress, int level, Color? disabledColor = null, Color? activeColor = null)
        {
            Title.TextId("[LEVEL_NUMBER]", level);
            BonusInfo.TextId(progress.GetBonusString(level));
            string petsRemainingName = string.Empty;
            bool ownsPet = progress.OwnsPet();
            int requiredAdditionalPetsToLevel = PetDataProgress.GetAscensionLevelRequiredForLevel(level);
            // Cost of the ascension step this tier needs, less Amount minus one. For example, a
            // cost of 5 with Amount 3 leaves 5 - 2 = 3.
            int amountRemaining = progress.GetUpgradeCostForPet(requiredAdditionalPetsToLevel) - (progress.Amount - 1);
            // Checks run in order: a tier past the max level needs ascension, a tier above the
            // current level needs levelling, and an unowned pet needs unlocking. Otherwise the
            // text stays empty.
            if (progress.GetCurrentMaxLevel() < level)
            {
                if (ownsPet && amountRemaining <= 0)
                {
                    petsRemainingName = "[LEVEL_ASCEND_PET]";
                }
                else
                {
                    petsRemainingName = ownsPet ? "[PET_REQUIREMENT_REMAINING]" : "[PET_REQUIREMENT]";
                }
            }
            else if (progress.Level < level)
            {
                petsRemainingName = "[LEVEL_PET]";
            }
            else if (!ownsPet)
            {
                petsRemainingName = "[PET_UNLOCK_BONUS]";
            }
            PetsRemaining.TextId(petsRemainingName, amountRemaining);
            Color? actualColor = null;
            if (progress.GetEffectBonus() == progress.GetEffectBonus(level))
            {
                actualColor = activeColor;
            }
            // A status text plus a given disabled colour overrides the active tint, so only a
            // reached tier takes ActiveColor.
            if (!string.IsNullOrEmpty(petsRemainingName) && disabledColor.HasValue)
            {
                actualColor = disabledColor;
            }
            // With neither tint chosen, the label colours are left as they were.
            if (actualColor != null)
            {
                Title.color = BonusInfo.color = actualColor ?? Color.white;
            }
            if (SizerBox != null)
            {
                SizerBox.CalculateBoundsOfAllChildObjects();
            }
        }
    };
    
    public BonusInfoDisplay[] BonusDisplays;
    public GWSizer BonusDisplaySizer;
    public Color InactiveColor;
    public Color ActiveColor;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        base.InitialiseMenuData(menuData);
        RefreshData();
    }

    protected override void RefreshData()
    {
        base.RefreshData();

        int[] effectArray = GWGameState.Inst.EconomyModel.PetEffect_Levels;
        // Using the smaller length keeps both arrays in range.
        int bonusCount = Mathf.Min(effectArray.Length, BonusDisplays.Length);
        int i = 0;
        for(i = 0; i < bonusCount; i++)
        {
            BonusDisplays[i].ParentObject.gameObject.SetActive(true);
            BonusDisplays[i].Init(PetProgress, effectArray[i], InactiveColor, ActiveColor);
        }
        // Picks up at the first unused slot.
        for(; i < BonusDisplays.Length; i++)
        {
            BonusDisplays[i].ParentObject.gameObject.SetActive(false);
        }

        // Relayouts once every slot's visibility and size is settled.
        BonusDisplaySizer.ForceRefresh();
    }
}
