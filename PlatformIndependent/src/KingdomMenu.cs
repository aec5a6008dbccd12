/*
 * Builds and runs a tabbed information menu for the player's current kingdom. When the menu is
 * pushed, Init sets KingdomID, whose setter loads every per-kingdom record; it then fills the
 * header and the level, income, tribute and lore tabs, and gives each tab panel this menu.
 * Level-up and set-home first check gold on the client, then run a network coroutine inside
 * ShowLevelUpEffects. During that call WaitingForNetworkResponse blocks input, and Init runs again
 * afterwards to refresh every tab. The income breakdown labels cycle through a never-ending
 * coroutine guarded by AnimatingBreakdowns. A chain of tutorial callbacks highlights parts of the
 * level tab, then switches to the Power tab and waits for its own tutorial, while TutorialRunning
 * swallows controller input.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class KingdomMenu : GWTabPanelMenu
{
    //UI Elements
    public LevelElements Level;
    public IncomeElements Income;
    public TributeElements Tribute;
    public LoreElements Lore;
 
    public UILabel Header;
    public UITexture TroopPortrait;
    /// <summary>
    /// Local x positions for the troop portrait: it slides out to TroopPortraitStart, then slides
    /// in from TroopPortraitStart to TroopPortraitEnd.
    /// </summary>
    public float TroopPortraitStart;
    public float TroopPortraitEnd;

    public GameObject KingdomStarGroup;
    public UITexture KingdomStarIcon;
    public ParticleSystem KingdomIconParticles;

    //Breakdowns
    public int CurrentIncomeBreakdownIndex;

    //Tabs
    public enum KingdomTabs
    {
        /// <summary>
        /// Values are cast to and from the base class's integer tab indices, so their order must
        /// match TabButtons; the tutorial code hardcodes Power as index 3.
        /// </summary>
        Level,
        Income,
        Tribute,
        Power,
        Lore,

        /// <summary>
        /// Count follows the real tabs, so its integer value, 5, equals the number of tabs.
        /// </summary>
        Count,
    }
    
    public KingdomMenuTabPanelPower PowerTabPanel;
    public GWSizer TabButtonsSizer;
    /// <summary>
    /// Only AnimateBreakdowns sets this to true, and nothing here sets it back, so after the first
    /// start both the reset fades and any second cycling loop are skipped.
    /// </summary>
    bool AnimatingBreakdowns = false;
    /// <summary>
    /// True while a level-up or set-home request is running; InputBlocked ORs it in.
    /// </summary>
    bool WaitingForNetworkResponse = false;
    /// <summary>
    /// Keeps ShowNewTroop calls from overlapping while a portrait swap is still animating.
    /// </summary>
    bool ShowingNewTroop = false;

    public KingdomTabs ActiveTab = KingdomTabs.Level;
    public KingdomTabs InitialTab = KingdomTabs.Level;
    public override int ActiveTabIndex { get { return (int)ActiveTab; } set { ActiveTab = (KingdomTabs)value; } }
    public override int InitialTabIndex { get { return (int)InitialTab; } set { InitialTab = (KingdomTabs)value; } }

    //Kingdom stuff
    int _KingdomID = 0;
    /// <summary>
    /// Setting the ID reloads all cached kingdom data at once. KingdomLevel must be assigned before
    /// KingdomLevelEffect, because the effect table is indexed by it; for example, level 3 reads
    /// KingdomLevelEffect[3].
    /// </summary>
    public int KingdomID
    {
        get { return _KingdomID; }
        set
        {
            _KingdomID = value;
            Kingdom = KingdomDataMgr.Inst.GetKingdomData(_KingdomID);
            KingdomLevelData = GWGameState.Inst.EconomyModel.KingdomLevelData[_KingdomID];
            KingdomLevel = GWGameState.Inst.UserData.KingdomLevels[_KingdomID];
            KingdomLevelEffect = GWGameState.Inst.EconomyModel.KingdomLevelEffect[KingdomLevel];
            KingdomTribute = GWGameState.Inst.EconomyModel.KingdomTributeData[_KingdomID];
        }
    }
    KingdomData Kingdom;
    int KingdomLevel = 0;
    [HideInInspector]
    public GWProgress KingdomProgress { get { return GWGameState.Inst.UserData.GetKingdomProgressData(_KingdomID); } }
    [HideInInspector]
    public int KingdomPowerRank 
    { 
        get 
        {
            return KingdomProgress.PowerRank;
        }
    }
    KingdomLevelData KingdomLevelData;
    
    KingdomLevelEffect KingdomLevelEffect;
    KingdomTributeData KingdomTribute;

    Color skillBonusColor;

    public override bool InputBlocked
    {
        // Input also counts as blocked while a network action is running, which is how the
        // level-up and set-home coroutines lock the menu.
        get { return base.InputBlocked || WaitingForNetworkResponse; }
    }

    public override void OnPush()
    {
        // Stores the label's authored color before Init, because InitializeLevelTab may paint the
        // label grey; the stored color is restored once a skill bonus becomes active.
        skillBonusColor = Level.SkillMessage.color;
        Init();
        base.OnPush();

        KingdomDataMgr.CheckKingdomCountTrophies();

        // The star group appears only during ShowLevelUpEffects, so it starts hidden.
        KingdomStarGroup.SetActive(false);
    }
    void Init()
    {
        // Init also runs again after each network action, so the ID is reread from user data and
        // every tab is rebuilt from fresh values.
        KingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
        InitializeCommonElements();
        InitializeAllTabs();
        if (GWGameState.Inst.UserData.ShouldRunKingdomLevelTutorial(KingdomID))
        {
            RunKingdomLevelTutorial();
        }
    }
    //Tab initialization--------
    void InitializeAllTabs()
    {
        InitializeLevelTab();
        InitializeIncomeTab();
        InitializeTributeTab();
        InitializeLoreTab();
        // TabButtons comes from the base class. Each button that has a panel gets this menu as its
        // owner, and kingdom-specific panels also reload their data.
        foreach (GWTabToggle tabButton in TabButtons)
        {
            if (tabButton.ActivatedPanel != null)
            {
                tabButton.ActivatedPanel.Init(this);
                if (tabButton.ActivatedPanel as KingdomMenuTabPanel != null)
                {
                    (tabButton.ActivatedPanel as KingdomMenuTabPanel).RefreshData();
                }
            }
        }
    }

    void InitializeCommonElements()
    {
        Header.TextId(Kingdom.Name);
    }
    //Tab Initialization---------
    void InitializeLevelTab()
    {


        Level.Level.TextId(KingdomLevel.ToString());
        Level.LevelSizer.ForceRefresh();
        // The tribute percentage depends on both the level effect and the current power rank.
        int chance = KingdomLevelEffect.GetTributeChanceForPowerRank(KingdomPowerRank);
        Level.Tribute.TextId("[N_PERCENT]", chance.ToString());

        //ManaCircle
        Level.MasteryBackground.SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big", false, true, new Rect(), ()=>{
            Level.MasteryBackground.color = HelperFunctions.GemColorToColor((GemColor)KingdomLevelData.Color);
        });
        // This coroutine is hosted on the game state object rather than on this menu. The icon
        // name is built as "icon_sm_0" plus the color number; for example, color 3 gives
        // "icon_sm_03".
        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSimpleImage(
            Level.MasteryIcon,
            "icon_sm_0" + KingdomLevelData.Color,
            "MasteryCards"));
        Level.MasteryBonus.TextId("+%1", KingdomLevelEffect.Mastery);
        Level.MasteryBonus.color = HelperFunctions.GemColorToColor((GemColor)KingdomLevelData.Color);

        string skillIcon = "icon_skill_" + KingdomLevelData.Stat;
        int skillBonus = KingdomLevelEffect.Stat;
        // A stat bonus of zero or less leaves this message in place and greys out both the icon
        // and the text.
        string skillMessage = "[ACTIVATES_AT_LV10]";
        if (skillBonus > 0)
        {
            int[] bonusValues = GWGameState.Inst.EconomyModel.KingdomPowerSkillIncrease;
            int[] bonusPowerRanks = GWGameState.Inst.EconomyModel.KingdomPowerSkillIncreaseLevel;

            // Scans the rank thresholds from the highest down and takes the value of the first one
            // the rank meets. For example, thresholds {0,5,10} with values {1,2,3} and rank 7: 10
            // is skipped and 5 matches, giving 2. If no threshold matches, the level effect's Stat
            // stays. The two arrays are read as parallel.
            for (int i = bonusPowerRanks.Length - 1; i >= 0; i--)
            {
                if (KingdomPowerRank >= bonusPowerRanks[i])
                {
                    skillBonus = bonusValues[i];
                    break;
                }
            }
            
            // Restores the color captured in OnPush in case an earlier refresh greyed it.
            Level.SkillMessage.color = skillBonusColor;
            skillMessage = "+%1";
            Level.SKillIcon.color = Color.white;
        }
        else
        {
            Level.SkillMessage.color = Color.grey;
            Level.SKillIcon.color = Color.grey;
        }
        Level.SKillIcon.spriteName = skillIcon;
        Level.SkillMessage.TextId(skillMessage, skillBonus);

        // Level 10 is treated as the cap here. The button is hidden at the cap, and otherwise it
        // shows the cost of the next level; for example, level 4 reads KingdomLevelCost[5].
        bool maxLevel = KingdomLevel == 10;
        Level.LevelUpMessage.TextId(maxLevel ? "[MAX_KINGDOM_LEVEL]" : "[LEVEL_UP]");
        Level.LevelUpButton.gameObject.SetActive(!maxLevel);
        if (!maxLevel)
        {
            int cost = GWGameState.Inst.EconomyModel.KingdomLevelCost[KingdomLevel + 1];
            Level.LevelUpButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, cost));
        }

        // The rerun button appears only after the first kingdom info tutorial step is complete.
        Level.RerunTutorialButton.SetActive(GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.KingdomInfoGeneral1));
    }


    void InitializeIncomeTab()
    {
        GWUserData userData = GWGameState.Inst.UserData;
        GWEconomyModel ecoData = GWGameState.Inst.EconomyModel;
        int citadelBase = ecoData.DailyIncomeCitadel_Gold;
        int kingdomBase = ecoData.DailyIncomeKingdom_Gold;
        int totalIncome = userData.GetTotalGoldPerDay();
        int thisKingdomIncome = userData.GetKindgomGoldPerDay(KingdomID, false);
        // Other kingdoms' income is whatever remains of the total. For example, a total of 500,
        // this kingdom 120 and citadel base 100 gives 280.
        int otherKingdomIncome = totalIncome - thisKingdomIncome - citadelBase;

        Income.OverallAmount.TextId("+" + totalIncome.ToString("N0"));
        Income.OverallBreakdownLabels[0].TextId(LocalizationMgr.Inst.GetEntry("[BASE_INCOME]") + " +" + citadelBase.ToString("N0"));
        Income.OverallBreakdownLabels[1].TextId(LocalizationMgr.Inst.GetEntry("[THIS_KINGDOM]") + " +" + thisKingdomIncome.ToString("N0"));
        Income.OverallBreakdownLabels[2].TextId(LocalizationMgr.Inst.GetEntry("[OTHER_KINGDOMS]") + " +" + otherKingdomIncome.ToString("N0"));

        int powerRankIncome = GWGameState.Inst.EconomyModel.GetGoldPerDayForKingdomPowerRank(KingdomPowerRank);
        // Quest income is the remainder of this kingdom's income after its base and its power-rank
        // share. For example, 120 - 50 - 30 gives 40.
        int questIncome = thisKingdomIncome - kingdomBase - powerRankIncome;
        Income.ThisKingdomAmount.TextId("+" + thisKingdomIncome.ToString("N0"));
        Income.ThisKingdomBreakdownLabels[0].TextId(LocalizationMgr.Inst.GetEntry("[BASE_INCOME]") + " +" + kingdomBase.ToString("N0"));
        Income.ThisKingdomBreakdownLabels[1].TextId(LocalizationMgr.Inst.GetEntry("[QUESTS]") + " +" + questIncome.ToString("N0"));
        Income.ThisKingdomBreakdownLabels[2].TextId(LocalizationMgr.Inst.GetEntry("[KINGDOM_POWER]") + " +" + powerRankIncome.ToString("N0"));
        
        // The home flag sets both the label text and whether the set-home button is shown.
        bool isHome = userData.HomeKingdomId == KingdomID;
        Income.SetHomeLabel.TextId(isHome ? "[IS_HOME_DESCRIPTION]" : "[SET_AS_HOME]");
        Income.SetHomeButton.gameObject.SetActive(!isHome);
        Income.SetHomeButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, ecoData.SetHomeKingdom_Gold));

        // Called on every Init; the AnimatingBreakdowns guard keeps a second cycling loop from
        // starting.
        StartIncomeAnimations();
    }
    #region Income Breakdown Animations
    void StartIncomeAnimations()
    {
        InitializeBreakdowns();
        StartCoroutine(AnimateBreakdowns());
    }
    /// <summary>
    /// Fades label 0 in and labels 1 and 2 out almost instantly, matching AnimateBreakdowns, which
    /// starts at index 0.
    /// </summary>
    void InitializeBreakdowns()
    {
        if (AnimatingBreakdowns)
            return;

        for (int i = 0; i < 3; i++)
        {
            float visible = i == 0 ? 1 : 0;
            iTween.FadeTo(Income.OverallBreakdownLabels[i].gameObject, iTween.Hash("alpha", visible, "time", 0.01f, "easetype", iTween.EaseType.linear));
            iTween.FadeTo(Income.ThisKingdomBreakdownLabels[i].gameObject, iTween.Hash("alpha", visible, "time", 0.01f, "easetype", iTween.EaseType.linear));
        }   
    }
    /// <summary>
    /// Loops forever on this menu's own coroutine runner. Every 3 seconds it moves both breakdowns
    /// forward together, so the overall and this-kingdom panels always show the same index.
    /// </summary>
    IEnumerator AnimateBreakdowns()
    {
        if (AnimatingBreakdowns)
            yield break;
        AnimatingBreakdowns = true;
        int currentDisplayIndex = 0;
        while (true)
        {
            yield return new WaitForSeconds(3);
            // Cycles through 0, 1, 2 and back to 0; the label arrays must hold at least 3 entries.
            currentDisplayIndex = (currentDisplayIndex + 1) % 3;
            AnimateOverallBreakdown(currentDisplayIndex);
            AnimateThisKingdomBreakdown(currentDisplayIndex);
        }
    }
    /// <summary>
    /// Stops any running tweens on the incoming label, then fades it in over 0.2s while snapping it
    /// to the start position and easing it to the end position over 0.5s.
    /// </summary>
    void AnimateOverallBreakdown(int newDisplayIndex)
    {
        //animate in new label
        var newLabel = Income.OverallBreakdownLabels[newDisplayIndex].gameObject;
        iTween.Stop(newLabel);
        iTween.FadeTo(newLabel, iTween.Hash("alpha", 1, "time", 0.2f, "easetype", iTween.EaseType.linear));
        newLabel.transform.localPosition = Income.OverallBreakdownStartPos;
        iTween.MoveTo(newLabel, iTween.Hash("position", Income.OverallBreakdownEndPos, "isLocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeOutCirc));

        //animate out old label 
        var oldLabel = Income.OverallBreakdownLabels[(newDisplayIndex + 2) % 3].gameObject;
        iTween.Stop(oldLabel);
        iTween.FadeTo(oldLabel, iTween.Hash("alpha", 0, "time", 0.5f, "easetype", iTween.EaseType.linear));
    }
    /// <summary>
    /// Mirrors AnimateOverallBreakdown for this kingdom's labels, using its own start and end
    /// positions.
    /// </summary>
    void AnimateThisKingdomBreakdown(int newDisplayIndex)
    {
        //animate in new label
        var newLabel = Income.ThisKingdomBreakdownLabels[newDisplayIndex].gameObject;
        iTween.Stop(newLabel);
        iTween.FadeTo(newLabel, iTween.Hash("alpha", 1, "time", 0.2f, "easetype", iTween.EaseType.linear));
        newLabel.transform.localPosition = Income.ThisKingdomBreakdownStartPos;
        iTween.MoveTo(newLabel, iTween.Hash("position", Income.ThisKingdomBreakdownEndPos, "isLocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeOutCirc));

        //animate out old label 
        var oldLabel = Income.ThisKingdomBreakdownLabels[(newDisplayIndex + 2) % 3].gameObject;
        iTween.Stop(oldLabel);
        iTween.FadeTo(oldLabel, iTween.Hash("alpha", 0, "time", 0.5f, "easetype", iTween.EaseType.linear));
    }
    #endregion

    void InitializeTributeTab()
    {
        int chance = KingdomLevelEffect.GetTributeChanceForPowerRank(KingdomPowerRank);
        Tribute.TributeChance.TextId("[TRIBUTE_CHANCE_N]", chance);

        int gloryAmount = KingdomTribute.Glory;
        int goldAmount = KingdomTribute.Gold;
        int soulAmount = KingdomTribute.Souls;

        // Multipliers stack: home doubles the rewards, and the power-rank multiplier is raised to
        // at least 1 so it can never shrink them. For example, base glory 10 at home with
        // multiplier 1.5 gives a modifier of 3 and 30 glory.
        float modifier = 1;
        bool isHome = GWGameState.Inst.UserData.HomeKingdomId == KingdomID;
        if (isHome) 
        {
            modifier *= 2;
        }

        modifier *= Mathf.Max(1, KingdomTribute.GetKingdomPowerRewardMultiplier(KingdomPowerRank));

        gloryAmount = Mathf.RoundToInt(gloryAmount * modifier);
        goldAmount = Mathf.RoundToInt(goldAmount * modifier);
        soulAmount = Mathf.RoundToInt(soulAmount * modifier);

        // The guild bonus is a percentage turned into a fraction, and it is 0 when the player has
        // no guild or guild data is missing.
        float guildTributeBonus = (GWGameState.Inst.UserData.IsInGuild && GWGameState.Inst.GuildData != null) 
            ? GWGameState.Inst.GuildData.GetGuildTributeRewardBonus() / 100f
            : 0f;
        
        // The bonus is added on top of the already rounded value and is rounded separately. For
        // example, 30 glory with a 20% bonus gives 30 + 6 = 36.
        gloryAmount += Mathf.RoundToInt(gloryAmount * guildTributeBonus);
        goldAmount += Mathf.RoundToInt(goldAmount * guildTributeBonus);
        soulAmount += Mathf.RoundToInt(soulAmount * guildTributeBonus);

        Tribute.GloryTributeAmount.TextId(gloryAmount.ToString("N0"));
        // The home multiplier badge appears only for a resource the player actually receives at
        // home.
        Tribute.GloryTributeMultiplier.gameObject.SetActive(isHome && gloryAmount > 0);

        Tribute.GoldTributeAmount.TextId(goldAmount.ToString("N0"));
        Tribute.GoldTributeMultiplier.gameObject.SetActive(isHome && goldAmount > 0);

        Tribute.SoulTributeAmount.TextId(soulAmount.ToString("N0"));
        Tribute.SoulTributeMultiplier.gameObject.SetActive(isHome && soulAmount > 0);

        Tribute.HomeBonusIcon.spriteName = isHome ? "tributex2" : "tributex2_gray";
        Tribute.HomeBonusMessage.TextId(isHome ? "[HOME_BONUS_DESC]" : "[HOME_BONUS_DESC1]");
        Tribute.HomeBonusMessage.color = isHome ? Color.white : Color.grey;
        Tribute.SetHomeLabel.TextId(isHome ? "[IS_HOME_DESCRIPTION]" : "[SET_AS_HOME]");
        Tribute.SetHomeButton.gameObject.SetActive(!isHome);
        Tribute.SetHomeButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.EconomyModel.SetHomeKingdom_Gold));
    }

    void InitializeLoreTab()
    {
        //portrait
        Lore.KingdomIcon.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, Kingdom.MapIndex), Kingdom.FileBase, false, true, new Rect(), ()=>{
            Lore.KingdomIcon.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, Kingdom.MapIndex), Kingdom.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
        });

        //Lore
        Lore.KingdomName.TextId(Kingdom.Name);
        Lore.KingdomSubtitle.TextId(Kingdom.ByLine);
        Lore.KingdomDescription.TextId(Kingdom.Description);

        GemColor[] prefColors = Kingdom.GetPreferredManaColors();
        // Limits the loop to the shortest of the three arrays so no index runs past any of them.
        int numColors = Mathf.Min(new int[]{prefColors.Length, Lore.ManaColorIcons.Length, Lore.ManaColorBackgrounds.Length});
        for (int i = 0; i < numColors; i++)
        {
            HelperFunctions.SetMasteryIcon(Lore.ManaColorBackgrounds[i], Lore.ManaColorIcons[i], prefColors[i]);
        }

        Lore.TroopTypes.TextId(Kingdom.GetTroopTypeString());
    }
    #region Confirm HomeKingdom
    //attempts to set the kingdom as home
    public void TryToSetAsHome()
    {
        //check number of gold
        if (GWGameState.Inst.UserData.Gold < GWGameState.Inst.EconomyModel.SetHomeKingdom_Gold)
        {
            MessageDialog.ShowMessage("[MORE_GOLD]", "[NOT_ENOUGH_GOLD_SET_HOME]","[OK]");
            return;
        }
        StartCoroutine(SetAsHomeKingdom());
    }
    /// <summary>
    /// Gets the loader by type and sets the kingdom ID before Load. Load's coroutine is yielded
    /// inside ShowLevelUpEffects, then Init refreshes the home status on both the income and
    /// tribute tabs before input is unlocked.
    /// </summary>
    IEnumerator SetAsHomeKingdom()
    {
        WaitingForNetworkResponse = true;
        var setHomeLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSetHomeKingdomLoader)) as GWSetHomeKingdomLoader;
        setHomeLoader.KingdomId = Kingdom.Id;
        yield return StartCoroutine(ShowLevelUpEffects(setHomeLoader.Load(), "[CONNECTING...]"));
        Init();
        WaitingForNetworkResponse = false;
    }
    #endregion

    #region Confirm Level Up
    //attempts to level up the current kingdom
    public void TryToLevelUpKingdom()
    {
        // Level-up costs are indexed by the target level, that is, the current level + 1.
        int cost = GWGameState.Inst.EconomyModel.KingdomLevelCost[KingdomLevel + 1];

        if (GWGameState.Inst.UserData.Gold < cost)
        {
            MessageDialog.ShowMessage("[MORE_GOLD]", "[NOT_ENOUGH_GOLD_KLEVEL]","[OK]");
            return;
        }

        StartCoroutine(LevelUpKingdom());
    }
    /// <summary>
    /// Cost and target level are captured before the request, because Init reloads KingdomLevel
    /// afterwards and the analytics event needs the values that were sent.
    /// </summary>
    IEnumerator LevelUpKingdom()
    {
        WaitingForNetworkResponse = true;
        var ascendArgs = new Dictionary<string, object>();
        int goldCost = GWGameState.Inst.EconomyModel.KingdomLevelCost[KingdomLevel + 1];
        int level = (KingdomLevel + 1);

        ascendArgs.Add("KingdomId", Kingdom.Id);
        ascendArgs.Add("Level", level);
        ascendArgs.Add("GoldCost", goldCost);
        // Sends "levelup_kingdom" with the kingdom ID, target level and gold cost, and waits until
        // it completes behind the connecting effects.
        yield return StartCoroutine(ShowLevelUpEffects(GWSimpleLoader.LoadAction("levelup_kingdom", ascendArgs), "[LEVELLING_UP]"));
        Init();
        // check for serverwide message
        if(KingdomLevel >= GWGameState.Inst.EconomyModel.KingdomLevelCost.Length - 1) //reached max kingdom level
        {
            // send special event chat messge
            Chat.SendMessage("[CHAT_KINGDOM_LEVEL]", NewChat.ChatType.All,
                new string[]{ GWGameState.Inst.UserData.Name,
                              Kingdom.Name,
                              KingdomLevel.ToString() },
                NewChat.MessageType.Special);
            
        }
        //analytics
        Port.GoWUtilities.SendTransactionEvent(new Port.GenericObject(
            "virtualCurrencies",
            new List<Port.GenericObject>()
            {
                Port.DeltaDNA.CreateGoldVirtualCurrencyObject(goldCost),
            }
        ), new Port.GenericObject(), "Map", "KINGDOM_LEVEL_UP", string.Format("Level Up {0} {1}", Kingdom.Id, Kingdom.ReferenceName), new Port.GenericObject(
            "mapID", ((WorldMapManager.MapType)Kingdom.MapIndex).SafeToString(),
            "kingdomName", Kingdom.ReferenceName,
            "kingdomLevel", level
        ));

        WaitingForNetworkResponse = false;
        
        // During the tutorial, a finished level-up moves on to the Power tab highlight step.
        if (TutorialRunning)
        {
            KingdomLevelTutorial_Power();
        }
    }
    /// <summary>
    /// Shows the connecting menu, tints the particles with the kingdom's first preferred mana color
    /// at 30% alpha, and pops the star in from 0.3 scale. Then it waits for the action to finish,
    /// shrinks the star, closes the connecting menu and waits 0.3s so the shrink tween can finish
    /// before the group is hidden. At least one preferred mana color is required.
    /// </summary>
    IEnumerator ShowLevelUpEffects(Coroutine action, string connectionMessage)
    {
        GWMenuSuperSystem.Inst.LaunchConnectingMenu(connectionMessage, false);
        Color kingdomColor = HelperFunctions.GemColorToColor(Kingdom.GetPreferredManaColors()[0]);
        kingdomColor.a = 0.3f;
        var mainModule = KingdomIconParticles.main;
        mainModule.startColor = kingdomColor;
        KingdomStarIcon.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, Kingdom.MapIndex), Kingdom.FileBase, false, true, new Rect(), ()=>{
            KingdomStarIcon.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, Kingdom.MapIndex), Kingdom.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
        });
        KingdomStarGroup.SetActive(true);
        KingdomStarGroup.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        iTween.ScaleTo(KingdomStarGroup, iTween.Hash(
            "islocal", true,
            "scale", Vector3.one,
            "time", 0.3f,
            "easetype", iTween.EaseType.easeOutBack
        ));
        yield return action;

        
        iTween.ScaleTo(KingdomStarGroup, iTween.Hash(
            "islocal", true,
            "scale", Vector3.zero,
            "time", 0.3f,
            "easetype", iTween.EaseType.easeOutCubic
        ));
        GWMenuSuperSystem.Inst.PopConnectingMenu();
        
        yield return new WaitForSeconds(0.3f);
        KingdomStarGroup.SetActive(false);
    }
    #endregion

    #region New Troop
    public void ShowNewTroop()
    {
        // Calls made while a swap is running are ignored; the swap slides the portrait out, loads
        // a new troop, then slides it back in.
        if (ShowingNewTroop) return;
        StartCoroutine(ShowNewTroopAsync());
    }
    IEnumerator ShowNewTroopAsync()
    {
        ShowingNewTroop = true;
        yield return StartCoroutine(AnimateTroopPortraitOut());
        yield return StartCoroutine(SetNewTroopToPortrait());
        yield return StartCoroutine(AnimateTroopPortraitIn());
        ShowingNewTroop = false;
    }
  
    IEnumerator SetNewTroopToPortrait()
    {
        int newTroopID = -1;
        int retry = 0;
        // Draws random troop IDs until it finds one that is released and visible. Random.Range
        // with integers excludes its upper bound, so each index is valid. From the 20th draw on,
        // the drawn ID is accepted as it is.
        while (newTroopID < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
        {
            int troopID = Kingdom.TroopIds[UnityEngine.Random.Range(0, Kingdom.TroopIds.Length)];
            GWTroopData troopData = GWGameState.Inst.WorldData.GetTroop(troopID);
            if (troopData != null && troopData.IsReleased && !troopData.Invisible)
            {
                newTroopID = troopID;
            }
            if (++retry >= 20)
                newTroopID = troopID;
        }
        string troopImageName = HelperFunctions.GetTroopTextureFilePath(GWTroopDataMgr.Inst.GetTroopData(newTroopID).FileBase);
        yield return TroopPortrait.SetTextureName(troopImageName);
    }
    IEnumerator AnimateTroopPortraitOut ()
    {
        // Fades the portrait out while easing it to TroopPortraitStart on x, keeping its y.
        HelperFunctions.FadeWidget(TroopPortrait, TroopPortrait.alpha, 0, 0.15f, 0.1f);
        yield return HelperFunctions.MoveToTransform(TroopPortrait.cachedTransform, new Vector3(TroopPortraitStart, TroopPortrait.cachedTransform.localPosition.y), 0.3f, easetype: iTween.EaseType.easeOutCirc);
        
    }
    IEnumerator AnimateTroopPortraitIn()
    {
        // Snaps the portrait to the start x before it fades in and slides to TroopPortraitEnd, so
        // it always enters from the same side.
        Vector3 pos = TroopPortrait.cachedTransform.localPosition;
        pos.x = TroopPortraitStart;
        TroopPortrait.cachedTransform.localPosition = pos;
        HelperFunctions.FadeWidget(TroopPortrait, TroopPortrait.alpha, 1, 0.15f);
        yield return HelperFunctions.MoveToTransform(TroopPortrait.cachedTransform, new Vector3(TroopPortraitEnd, pos.y), 0.3f, easetype: iTween.EaseType.easeInCirc);
    }
    #endregion

    public void LaunchStore()
    {
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("kingdom"), null);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While the tutorial runs, every controller event is consumed here and never reaches the
        // base menu.
        if (TutorialRunning)
            return true;
        if (!InputBlocked)
        {
            if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
            {
                ShowHelp();
            }

            // On the Level tab, the West button offers a rerun of the tutorial, but only after the
            // first tutorial step has been completed; this check does not look at IsPressedEvent.
            if (ActiveTab == KingdomTabs.Level && 
                controllerEvent.Button == GameController.Buttons.West &&
                GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.KingdomInfoGeneral1))
            {
                RerunKingdomLevelUpTutorial();
                return true;
            }
        }
        // Blocked input is reported as unhandled rather than passed to the base class.
        return InputBlocked ? false : base.OnControllerEvent(controllerEvent);
    }

    public void RerunKingdomLevelUpTutorial()
    {
        MessageDialog.ShowMessage("[CONFIRM]", "[RERUN_KINGDOM_LEVEL_TUTORIAL]", "[NO]", "[YES]", RerunKingdomLevelUpTutorialConfirm);
    }
    void RerunKingdomLevelUpTutorialConfirm(int results)
    {
        // Any result other than 1 cancels the rerun.
        if (results != 1)
            return;
        //reset tutorial and run again
        GWUserData userData = GWGameState.Inst.UserData;
        // Marks every kingdom info step and every power tab step incomplete so the whole chain,
        // including the Power panel's own tutorial, replays.
        userData.SetTutorialIncomplete(
            TutorialMenu.TutorialStep.KingdomInfoGeneral1,
            TutorialMenu.TutorialStep.KingdomInfoGeneral2,
            TutorialMenu.TutorialStep.KingdomInfoTribute,
            TutorialMenu.TutorialStep.KingdomInfoMastery,
            TutorialMenu.TutorialStep.KingdomInfoSkillPoint,
            TutorialMenu.TutorialStep.KingdomInfoPower,
            TutorialMenu.TutorialStep.KingdomPowerGeneral,
            TutorialMenu.TutorialStep.KingdomPowerTasks,
            TutorialMenu.TutorialStep.KingdomPowerViewBonuses,
            TutorialMenu.TutorialStep.KingdomPowerComplete
        );

        RunKingdomLevelTutorial();
    }

    void RunKingdomLevelTutorial()
    {
        // TutorialRunning is set only when the tutorial menu actually launches. Clearing
        // SelectedElement takes the controller highlight off the menu.
        if (GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoGeneral1, 0, 0, 
            TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null,
            KingdomLevelTutorial_General2 , parentOnTop: true))
        {
            TutorialRunning = true;
            SelectedElement = null;
        }
    }

    void KingdomLevelTutorial_General2()
    {
        // Each step launches the next through its completion callback: General2, Tribute, Mastery,
        // Skill, then Power.
        GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoGeneral2, 0, 0,
            TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null,
            KingdomLevelTutorial_Tribute, parentOnTop: true);
    }

    void KingdomLevelTutorial_Tribute()
    {
        var tutorialObject = Level.TributeGroupBackground.gameObject;
        var pos = GetPositionOfChildRelativeToMenu(tutorialObject);
        // Aligns the tip with the left edge of the highlighted widget (its center minus half its
        // width), placed below it at a fixed y of -100.
        float xPos = pos.x - Level.TributeGroupBackground.width / 2f;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoTribute, ref tutorialObject,
            xPos, -100, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, KingdomLevelTutorial_Mastery);
    }

    void KingdomLevelTutorial_Mastery()
    {
        var tutorialObject = Level.GemMasteryGroupBackground.gameObject;
        var pos = GetPositionOfChildRelativeToMenu(tutorialObject);
        float xPos = pos.x - Level.GemMasteryGroupBackground.width / 2f;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoMastery, ref tutorialObject, 
            xPos, -100, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, KingdomLevelTutorial_Skill);
    }

    void KingdomLevelTutorial_Skill()
    {
        var tutorialObject = Level.SkillGroupBackground.gameObject;
        var pos = GetPositionOfChildRelativeToMenu(tutorialObject);
        float xPos = pos.x - Level.SkillGroupBackground.width / 2f;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoSkillPoint, ref tutorialObject, 
            xPos, -100, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, KingdomLevelTutorial_Power);
    }

    void KingdomLevelTutorial_Power()
    {
        // Index 3 is KingdomTabs.Power. If that button is missing, the chain stops here.
        int tabIndex = 3;
        GameObject tutorialObject = tabIndex < TabButtons.Count && TabButtons[tabIndex] != null ? TabButtons[tabIndex].gameObject : null;
        if (tutorialObject == null)
            return;
        var pos = GetPositionOfChildRelativeToMenu(tutorialObject);
        float yPos = pos.y - TabButtons[tabIndex].Background.height / 2f;
        // The sizer stays off while the tab is highlighted and is switched back on in
        // RunPowerTabTutorial.
        TabButtonsSizer.enabled = false;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomInfoPower, ref tutorialObject, 
            0, yPos, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Below, RunPowerTabTutorial);
    }

    void RunPowerTabTutorial()
    {
        int tabIndex = 3;
        // Puts the Power button back at sibling index 3 before re-enabling the sizer, then selects
        // the tab so its panel is shown.
        TabButtons[tabIndex].transform.SetSiblingIndex(tabIndex);
        TabButtonsSizer.enabled = true;
        TabButtons[tabIndex].Toggled = true;
        StartCoroutine(RunAndWaitForPowerTutorialComplete());
    }

    IEnumerator RunAndWaitForPowerTutorialComplete()
    {
        // Without a Power panel or its task items, the tutorial ends here and input is released.
        if (PowerTabPanel == null || PowerTabPanel.KingdomPowerTaskItems == null)
        {
            TutorialRunning = false;
            yield break;
        }

        PowerTabPanel.RunKingdomPowerTutorial();
        // Polls once per frame until the Power panel's tutorial finishes, then releases this
        // menu's input.
        while (PowerTabPanel.TutorialRunning)
            yield return null;
        TutorialRunning = false;
    }

    /// <summary>
    /// Set when the tutorial launches and cleared when the Power step ends; while true, controller
    /// input is swallowed and a finished level-up moves the tutorial forward.
    /// </summary>
    bool TutorialRunning = false;
    #region Structs
    [Serializable]
    public class LevelElements
    {
        //Level Tab
        public UILabel Level;
        public GWSizer LevelSizer;
        //Tribute
        public UILabel Tribute;

        //gem icon
        public UITexture MasteryBackground;
        public UITexture MasteryIcon;
        public UILabel MasteryBonus;
        //skill icon
        public UISprite SKillIcon;
        public UILabel SkillMessage;

        public UILabel LevelUpMessage;
        public GWButtonCurrency LevelUpButton;

        //tutorial objects
        public UIWidget TributeGroupBackground;
        public UIWidget GemMasteryGroupBackground;
        public UIWidget SkillGroupBackground;

        public GameObject RerunTutorialButton;
    };

    [Serializable]
    public class IncomeElements
    {
        public UILabel OverallAmount;
        /// <summary>
        /// Three labels per breakdown match the fixed count of 3 used by the fade-in setup and the
        /// modulo cycling.
        /// </summary>
        public UILabel[] OverallBreakdownLabels = new UILabel[3];
        public Vector3 OverallBreakdownStartPos;
        public Vector3 OverallBreakdownEndPos;

        public UILabel ThisKingdomAmount;
        public UILabel[] ThisKingdomBreakdownLabels = new UILabel[3];
        public Vector3 ThisKingdomBreakdownStartPos;
        public Vector3 ThisKingdomBreakdownEndPos;

        public UILabel SetHomeLabel;
        public GWButtonCurrency SetHomeButton;
    };

    [Serializable]
    public class TributeElements
    {
        public UILabel TributeChance;
        public UILabel GoldTributeAmount;
        public UILabel GoldTributeMultiplier;
        public UILabel GloryTributeAmount;
        public UILabel GloryTributeMultiplier;
        public UILabel SoulTributeAmount;
        public UILabel SoulTributeMultiplier;

        public UISprite HomeBonusIcon;
        public UILabel HomeBonusMessage;
        public UILabel SetHomeLabel;
        public GWButtonCurrency SetHomeButton;
    };

    [Serializable]
    public class LoreElements
    {
        public UITexture KingdomIcon;
        public UILabel KingdomName;
        public UILabel KingdomSubtitle;
        public UILabel KingdomDescription;
        public UILabel TroopTypes;

        /// <summary>
        /// The defaults hold 3, but the lore tab clamps its loop to the actual array lengths.
        /// </summary>
        public UITexture[] ManaColorIcons = new UITexture[3];
        public UITexture[] ManaColorBackgrounds = new UITexture[3];
    };
    #endregion
}
