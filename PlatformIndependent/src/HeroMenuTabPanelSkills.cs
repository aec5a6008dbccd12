/*
 * Fills the skills tab with one breakdown card each for attack, magic, life and armor. Each card
 * shows the total and the base, kingdom, guild and renown parts. Init reads user data once and
 * calls SetValues on SkillLabels elements 0 to 3 in that fixed order, each with its own background
 * offset. It then shows the level at which the next hero stat gain happens. Nothing in this class
 * updates the cards after Init.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Specifically covers the skills tab of the hero page, which shows all the skill breakdowns.
/// </summary>
public class HeroMenuTabPanelSkills : GWHeroMenuTabPanel
{
    /// <summary>
    /// Serializable so Unity can show and assign the SkillLabels array of these label sets in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class SkillBreakdownLabels
    {
        public UILabel Total;
        public UILabel Base;
        public UILabel Kingdom;
        public UILabel Guild;
        public UILabel Renown;
        public UITexture Background;
        public UITexture Circle;
        public GWSizer StatsSizer;
        public string BackgroundFileBase;

        /// <summary>
        /// Writes one card. Base, kingdom and renown are always shown, while the guild line is
        /// shown only when showGuildBonus is true. xOffset and yOffset go to the background texture
        /// as its offset.
        /// </summary>
        public void SetValues(string statTitle, int totalBonus, int baseBonus, int kingdomBonus,
                int guildBonus, int classBonus, int renownBonus,
                bool showGuildBonus, float xOffset = 0.5f, float yOffset = 0.5f)
        {
            // For example, totalBonus 1234 with "[ATTACK]" produces the localized number, a space,
            // and then the localized attack text.
            Total.text = HelperFunctions.LocalizeInt(totalBonus) + " " + LocalizationMgr.GetText(statTitle);
            Base.TextId("[BASE_STAT]", HelperFunctions.LocalizeInt(baseBonus));
            Kingdom.TextId("[KINGDOM_STAT]", HelperFunctions.LocalizeInt(kingdomBonus));
            Renown.TextId("[RENOWN_STAT]", HelperFunctions.LocalizeInt(renownBonus));

            if (showGuildBonus)
            {
                Guild.gameObject.SetActive(true);
                Guild.TextId("[GUILD_BONUS_STAT]", HelperFunctions.LocalizeInt(guildBonus));
            }
            else
            {
                Guild.gameObject.SetActive(false);
            }

            Circle.SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big");
            // Refreshing the sizer after the guild label has been shown or hidden lets the stats
            // layout reflect that change.
            StatsSizer.ForceRefresh();
            Background.SetTextureAndOffset(HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase),
                BackgroundFileBase, xOffset, yOffset);
        }

        /// <summary>
        /// Waits for the texture to load, then derives a uvRect from the atlas entry. If the
        /// entries can't be found, the uvRect is left as it was.
        /// </summary>
        protected virtual IEnumerator SetBackgroundAsync(UITexture background, string fileName, string fileBase,
                float xOffsetPercent,
                bool showDownloadNotification)
        {
            yield return background.SetTextureName(fileName, fileBase, false, false, new Rect(), () =>
            {
                GWTextureManager.Entry textureEntry;
                GWTextureAtlas.Entry texInfo;
                if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out textureEntry,
                            out texInfo))
                {
                    return;
                }

                if (texInfo != null)
                {
                    Rect textureOffset;
                    textureOffset = new Rect();
                    float textureWidth = background.mainTexture.width;
                    float textureHeight = background.mainTexture.height;
                    // For example, an atlas Height of 1024 gives 512. On a 400 by 200 background,
                    // which has a ratio of 2, with a 2048 by 2048 texture, the width is 1024 /
                    // 2048 = 0.5 and the height is 512 / 2048 = 0.25. The rect then starts at x 0
                    // and y 0.65.
                    float atlasWidth = texInfo.Height * 0.5f;
                    float bgScreenRatio = (float)background.width / (float)background.height;
                    textureOffset.width = (atlasWidth * bgScreenRatio) / textureWidth;
                    textureOffset.height = atlasWidth / textureHeight;
                    textureOffset.x = 0;
                    textureOffset.y = 0.65f;
                    background.uvRect = textureOffset;
                }
                return;
            });
        }
    }

    #region Member Variables: User Defined Values
    /// <summary>
    /// Will be treated in the array like: Attack, Magic, Life, Armour
    /// </summary>
    [Tooltip("Will be treated in the array like: Attack, Magic, Life, Armour")]
    public SkillBreakdownLabels[] SkillLabels;

    #region "Next Skill Level Up"
    public UILabel NextSkillIncreaseLabel;
    #endregion
    #endregion

    #region Init
    /// <summary>
    /// Initializes the menu.
    /// </summary>
    /// <param name="parent">The parent handler for any menu events in the menu.</param>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // Update everything here at the start for simplicity.
        GWUserData userData = GWGameState.Inst.UserData;
        // The totals come from the NoEvent getters of this GWHeroDataProgress, while the
        // individual parts are read directly from user data.
        var noEventData = new GWHeroDataProgress(false, "none");
        bool isCurrentlyInGuild = userData.IsInGuild;
        // Passed to SetValues as classBonus.
        TroopStatBonuses currentHeroStats = Hero.GetHeroClassStats(userData);
        // The array index decides which stat a card shows, so SkillLabels needs at least four
        // elements in attack, magic, life, armor order.
        SkillLabels[0].SetValues("[ATTACK]", noEventData.GetAttackNoEvent(),
                userData.Attack, userData.TroopAttackBonus, userData.GuildTroopAttackBonus, currentHeroStats.Attack,
                userData.RenownTroopAttackBonus,
                isCurrentlyInGuild, 0.2f, 0.5f);
        SkillLabels[1].SetValues("[MAGIC]", noEventData.GetSpellPowerNoEvent(),
                userData.SpellPower, userData.TroopMagicBonus, userData.GuildTroopMagicBonus,
                currentHeroStats.SpellPower, userData.RenownTroopMagicBonus,
                isCurrentlyInGuild, 0.5f, 0.85f);
        SkillLabels[2].SetValues("[LIFE]", noEventData.GetHealthNoEvent(),
                userData.MaxHealth, userData.TroopHealthBonus, userData.GuildTroopHealthBonus, currentHeroStats.Health,
                userData.RenownTroopHealthBonus,
                isCurrentlyInGuild, 0.5f, 0.5f);
        SkillLabels[3].SetValues("[ARMOR]", noEventData.GetArmorNoEvent(),
                userData.Armor, userData.TroopArmorBonus, userData.GuildTroopArmorBonus, currentHeroStats.Armor,
                userData.RenownTroopArmorBonus,
                isCurrentlyInGuild, 1f, 0.85f);
        NextSkillIncreaseLabel.TextId("[NEXT_SKILL_LEVEL_INCREASE_AT]", HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetNextHeroStatGainedLevel()));
    }
    #endregion
}
