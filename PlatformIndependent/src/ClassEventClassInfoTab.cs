/*
 * Shows the class offered by a class event: its name, shield, talent trees and bonus colours, the
 * player's level in that class and the player's gem total. The class code is derived from the
 * event's gacha troop id. Init builds the static info once. RefreshData re-reads the levels and
 * gems, and enables the customize button only when the player owns the class.
 */
using UnityEngine;

public class ClassEventClassInfoTab : LiveEventsMenuTab {

    public UILabel ClassName;
    public UITexture ClassShield;

    public UILabel ClassLevel;
    public UILabel ChampionLevel;
    public UILabel Talents;
    public UILabel Colors;

    public GWButton CustomizeButton;
    public UISprite Talent1;
    public UISprite Talent2;
    public UISprite Talent3;
    public UILabel PlayerGems;

    LiveEventsReward currentRewardDisplay;
    HeroClassProgress heroClassProgress;

    HeroClassData ClassData;

    public override void Init(GWMenuElement parent) {
        base.Init(parent);
        InitInfo();
       
    }

    public override void Activate() {
        base.Activate();
        
    }

    public override void RefreshData() {
        base.RefreshData();

        if (liveEventsData == null) {
            return;
        }

        PlayerGems.text = HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.Gems);
        UpdateProgress();
        // This replaces the button state that InitInfo set from class progress, so after a refresh
        // ownership alone decides the button.
        CustomizeButton.Disabled = !GWGameState.Inst.UserData.HasClass(GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop));
    }

    protected void InitInfo() {
        string classCode = GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop);
        ClassData = GWGameState.Inst.WorldData.GetHeroClass(classCode);

        if (ClassData != null) {
            ClassName.TextId(ClassData.Name);
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassShield, ClassData.Code, null));

            string talentText = string.Empty;
            // Joins the tree names with commas and no trailing separator, so three trees give "A,
            // B, C".
            for (int i = 0; i < ClassData.TalentTrees.Length; i++) {
                talentText += LocalizationMgr.GetText(HelperFunctions.GetLocalizedTalentTreeName(ClassData.TalentTrees[i]));
                talentText += i == ClassData.TalentTrees.Length - 1 ? string.Empty : ", ";
            }

            Talents.text = talentText;

            // Indexes the first three trees directly, so the class needs at least three talent
            // trees.
            Talent1.spriteName = "talent_" + ClassData.TalentTrees[0].ToLowerInvariant();
            Talent2.spriteName = "talent_" + ClassData.TalentTrees[1].ToLowerInvariant();
            Talent3.spriteName = "talent_" + ClassData.TalentTrees[2].ToLowerInvariant();

            GemColor gemColor = ClassData.BonusGemColor;
            GemColor weaponColor = ClassData.BonusWeaponColor;
            // The weapon colour is appended only when it differs from the gem colour, so a class
            // with one colour for both shows it once.
            Colors.text = LocalizationMgr.GetText(GemColorFunctions.GetColorLocalization(gemColor)) + (gemColor != weaponColor ? string.Format(", {0}", LocalizationMgr.GetText(GemColorFunctions.GetColorLocalization(weaponColor))) : string.Empty);
        }

        heroClassProgress = GWGameState.Inst.UserData.GetClassProgress(classCode);

        if (heroClassProgress != null) {
            ClassLevel.text = string.Format("{0}: {1}", LocalizationMgr.GetText("[LEVEL]"), HelperFunctions.LocalizeInt(heroClassProgress.Level));
            ChampionLevel.text = string.Format("{0}: {1}", LocalizationMgr.GetText("[CHAMPION_LEVEL]"), HelperFunctions.LocalizeInt(heroClassProgress.ChampionLevel));
        }
        // Disabled when the player has no progress record for this class.
        CustomizeButton.Disabled = heroClassProgress == null;
    }

    protected void UpdateProgress() {
        // Need to update progress in case the player leveled up the class
        string classCode = GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop);
        // Only the level labels are refreshed; a missing record leaves the previous text in place.
        heroClassProgress = GWGameState.Inst.UserData.GetClassProgress(classCode);

        if (heroClassProgress != null) {
            ClassLevel.text = string.Format("{0}: {1}", LocalizationMgr.GetText("[LEVEL]"), HelperFunctions.LocalizeInt(heroClassProgress.Level));
            ChampionLevel.text = string.Format("{0}: {1}", LocalizationMgr.GetText("[CHAMPION_LEVEL]"), HelperFunctions.LocalizeInt(heroClassProgress.ChampionLevel));
        }
    }

    public void LaunchClassUpgradeMenu() {
        // Opens the upgrade menu with the class data set by InitInfo, which is null if the class
        // code matched no hero class.
        GWMenuSuperSystem.Inst.LaunchUpgradeMenu(ClassData, TutorialMenu.TutorialStep.Unset);
    }
}
