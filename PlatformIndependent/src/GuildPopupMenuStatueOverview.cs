/*
 * Builds a popup for one guild statue, chosen by the gem color that InitData passes along with the
 * guild data. InitialiseMenuData first works out the statue's current and next bonus tiers from
 * its level. It then fills the title, level, XP arc, mastery contribution, resource bonus and task
 * skill bonus panels. Images load asynchronously: bonus images through coroutines started on the
 * game state, mastery textures through load callbacks that tint or fit them. The skill bonus
 * counts as active only while the guild's stored time for that color is later than the server
 * time; otherwise its icon and value are greyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildPopupMenuStatueOverview : GWMenu
{
    /// <summary>
    /// Carries the guild and the statue color from the pushing code; InitialiseMenuData ignores any
    /// other menu data type.
    /// </summary>
    public class InitData : GWMenuData
    {
        public GuildData GuildData;
        public GemColor StatueColor;

        public InitData(GuildData guildData, GemColor statueColor)
        {
            GuildData = guildData;
            StatueColor = statueColor;
        }
    }

    public UILabel Title = null;

    public UISlider XpSlider = null;
    public GWArcProgressBar XpArcSlider;
    public UISprite XpSliderBackground = null;
    public UISprite XpSliderForeground = null;
    public UILabel XpSliderValue = null;

    public UILabel TitleLevel;
    public UISprite IconLevel;
    public UILabel Level;

    public UISprite IconMastery;
    public UITexture MasteryIcon;
    public UITexture MasteryBack;
    public UILabel ValueMastery;
    public UILabel TitleMastery;

    public UILabel TitleBonus;
    public UILabel ValueBonus;
    public UILabel SubtitleBonus;
    public UITexture IconBonus;

    public UILabel TitleSkillBonus;
    public UILabel ValueSkillBonus;
    public UILabel SubtitleSkillBonus;
    public UISprite IconSkillBonus;

    /// <summary>
    /// The guild whose statue is shown.
    /// </summary>
    private GuildData GuildData;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;
        if (initData == null)
        {
            // Null or other data types leave every widget unchanged.
            return;
        }

        GuildData guildData = initData.GuildData;
        GuildData = guildData;
        int colorAsInt = (int)initData.StatueColor;
        // The color as int indexes StatueData and StatueLevels, the same per-color arrays the
        // statues tab reads.
        GuildStatueData statueData = guildData.StatueData[colorAsInt];
        GuildStatueBonus currentBonuses = null;
        GuildStatueBonus nextBonuses = null;
        // nextBonuses stays null when the current tier is the last one.
        GetStatueBonuses(statueData, guildData.StatueLevels[colorAsInt], out currentBonuses, out nextBonuses);

        XpArcSlider.Color = initData.StatueColor.GemColorToColor(false);
        SetManaIcon(colorAsInt);

        // The Bonus string picks which image coroutine fills IconBonus; both tribute types share
        // the tribute image, and an unknown string leaves the icon as it was.
        switch (statueData.Bonus)
        {
            case "TributeAmount": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTributeImage(IconBonus)); break;
            case "XP": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetXPImage(IconBonus)); break;
            case "Souls": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(IconBonus)); break;
            case "Glory": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGloryImage(IconBonus)); break;
            case "TributeChance": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTributeImage(IconBonus)); break;
            case "MapTurns": GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTreasureMapImage(IconBonus)); break;
            default: break;
        }

        Title.TextId(string.Format("[GUARDIAN_{0}]", colorAsInt));

        TitleLevel.TextId("[LEVEL]");
        Level.text = guildData.StatueLevels[colorAsInt].LocalizeInt();

        int xpProgress = guildData.GetStatueXpCurrentProgress(colorAsInt);
        // Clamped to at least 1 so the fill ratio never divides by zero; progress 40 of 200 gives
        // a fill of 0.2. The label below shows the clamped value too.
        int xpToLevel = Mathf.Max(guildData.GetStatueXpToNextLevel(colorAsInt), 1);
        XpArcSlider.AnimateFill((float)xpProgress / (float)xpToLevel, 0.25f);
        XpSliderValue.text = string.Format("XP: {0}/{1}", xpProgress, xpToLevel);

        TitleMastery.TextId(string.Format("[TEXT_STAT_{0}]", colorAsInt));
        ValueMastery.text = string.Format("+{0}", GWGameState.Inst.UserData.GetGemMasteryContributionFromGuild((GemColor)statueData.Mastery));

        TitleBonus.TextId(string.Format("[{0}_BONUS]", statueData.Bonus.ToUpper()));
        
        // MapTurns and Glory are flat amounts shown as "+N"; every other bonus type is shown as a
        // percentage.
        if (statueData.Bonus == "MapTurns" || statueData.Bonus == "Glory")
        {
            ValueBonus.text = string.Format("+{0}", currentBonuses.Data);
        }
        else
        {
            ValueBonus.text = string.Format("{0}%", currentBonuses.Data);
        }
        // At the highest tier there is no next range, so the subtitle is cleared.
        if (nextBonuses != null)
        {
            SubtitleBonus.text = string.Format("{0} {1} {2}", "[NEXT_BONUS_AT]".Localize(), "[LEVEL_ABBREVIATED]".Localize(), nextBonuses.LevelMin.LocalizeInt());
        }
        else
        {
            SubtitleBonus.text = string.Empty;
        }

        var taskSkillSprite = "icon_skill_" + statueData.TaskSkillBonus.ToLower();
        // TaskBonuses holds one stored time per color; a color past the array's end or a null
        // entry gives 0. Subtracting the server time turns the value into time left: stored 1000
        // with server time 940 leaves 60, which is active, while 0 goes negative and is inactive.
        var skillBonusTime = colorAsInt < GuildData.TaskBonuses.Length ? GuildData.TaskBonuses[colorAsInt].GetValueOrDefault() : 0;
		skillBonusTime -= GWGameState.Inst.CurrentServerTime;
		var isSkillBonusActive = skillBonusTime > 0;
        IconSkillBonus.spriteName = taskSkillSprite;
		if(!isSkillBonusActive)
			IconSkillBonus.color = new Color32(94,94,94,255);
        ValueSkillBonus.text = string.Format("+{0}", statueData.TaskSkillBonusAmount);
        TitleSkillBonus.TextId(string.Format("[{0}_BONUS]", statueData.TaskSkillBonus.ToUpper()));

        // Active bonuses show the time left; otherwise the subtitle prompts the player to complete
        // that color's task.
        if (isSkillBonusActive && skillBonusTime != 0)
        {
            SubtitleSkillBonus.text = string.Format("{0} {1}", "[SKILL_BONUS_FOR]".Localize(), skillBonusTime.UTCTimePeriodToShortTimePeriodString());
        }
        else
        {
            // The text id is built from the upper-cased enum name, so GemColor.Red gives
            // "[COMPLETE_RED_TASK]" before localizing.
            SubtitleSkillBonus.text = string.Format("[COMPLETE_{0}_TASK]", ((GemColor)colorAsInt).ToString().ToUpper()).Localize();
        }

		Color themeColor = initData.StatueColor.GemColorToColor(false);
		ValueBonus.color = themeColor;
        ValueMastery.color = themeColor;
		// ValueSkillBonus gets a color only in the inactive case, when it is set to the same grey
		// as the icon.
		if (!isSkillBonusActive) {
			themeColor = new Color32(94,94,94,255); 
			ValueSkillBonus.color = themeColor;
		}
    }

    /// <summary>
    /// Both textures come from one MasteryCards atlas path chosen by asset quality. Once loaded,
    /// the circle is tinted with the gem color and the icon is fitted centred in its widget. Index
    /// 2 gives the sprite "icon_sm_02".
    /// </summary>
    private void SetManaIcon(int colorIndex)
    {
        // This local is what the two load callbacks capture.
        int colorAsInt = colorIndex;
        string filePath = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
        MasteryBack.SetTextureName(filePath, "spell_mastery_circle_big", false, delegate ()
        {
            MasteryBack.color = ((GemColor)colorAsInt).GemColorToColor();
        });
        MasteryIcon.SetTextureName(filePath, "icon_sm_0" + colorAsInt, false, delegate ()
        {
            MasteryIcon.FitInWidget(filePath, "icon_sm_0" + colorAsInt, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
        });
    }

    /// <summary>
    /// Both tribute types map to one sprite, and any unrecognised type, including XP, falls back to
    /// "xpstar_purple".
    /// </summary>
    private string GetBonusSpriteName(string bonusType)
    {
        switch (bonusType)
        {
            case "TributeChance":
            case "TributeAmount":
                return "tribute";
            case "MapTurns":
                return "treasuremaps";
            case "Glory":
                return "glory";
            case "Souls":
                return "soul";
            default:
                return "xpstar_purple";
        }
    }

    /// <summary>
    /// Scans every tier. The last tier whose inclusive LevelMin..LevelMax range holds the level
    /// becomes current, and the tier after it in array order becomes next. With tiers 1-4 and 5-9,
    /// level 5 gives the second tier as current and no next tier.
    /// </summary>
    private void GetStatueBonuses(GuildStatueData statueData, int statueLevel, out GuildStatueBonus currentBonuses, out GuildStatueBonus nextBonuses)
    {
        currentBonuses = null;
        nextBonuses = null;
        GuildStatueBonus[] bonuseAmounts = statueData.BonusAmount;

        for (int i = 0; i < bonuseAmounts.Length; ++i)
        {
            if (statueLevel >= bonuseAmounts[i].LevelMin && statueLevel <= bonuseAmounts[i].LevelMax)
            {
                currentBonuses = bonuseAmounts[i];
                // This guard leaves nextBonuses null when the matching tier is the last one.
                if (i + 1 < bonuseAmounts.Length)
                {
                    nextBonuses = bonuseAmounts[i + 1];
                }
            }
        }
    }
}
