/*
 * Shows a level-up screen that moves each stat from its old to its new value, then either returns
 * to the previous menu or, for the hero, goes on to a mastery choice. Init takes two StatGroups,
 * stores their difference and shows the old values. StartStatAnimations must be called afterwards
 * to play the sound, unlock exiting and reveal each increased stat in turn. StatRows, StatGroup
 * and the stat background colours are all indexed in StatType order, so the rows must be listed as
 * attack, armor, magic, health. Closing sets MenuClosing, which also blocks further input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpMenu : GWMenu {
    public enum StatType {
        Attack,
        Armor,
        Magic,
        Health
    }

    [System.Serializable]
    public class StatRow {
        public UILabel StatValue;
        public UILabel IncrementValue;
        public GameObject IncrementGroup;
        public UITexture StatBackground;
        public UITexture StatKingdom;
        public string KingdomFilebase;
        public string StatName;
        public ParticleEffect IncreaseEffect;
    }

    /// <summary>
    /// Holds four stats in an array indexed by StatType, so the named properties and GetStat read
    /// the same slots.
    /// </summary>
    public class StatGroup {
        private int[] Stats = new int[4];

        public StatGroup(int attack, int armor, int magic, int health) {
            Attack = attack;
            Armor = armor;
            Magic = magic;
            Health = health;
        }

        public int Attack {
            get {
                return Stats[(int)StatType.Attack];
            }
            set {
                Stats[(int)StatType.Attack] = value;
            }
        }

        public int Armor {
            get {
                return Stats[(int)StatType.Armor];
            }
            set {
                Stats[(int)StatType.Armor] = value;
            }
        }

        public int Magic {
            get {
                return Stats[(int)StatType.Magic];
            }
            set {
                Stats[(int)StatType.Magic] = value;
            }
        }

        public int Health {
            get {
                return Stats[(int)StatType.Health];
            }
            set {
                Stats[(int)StatType.Health] = value;
            }
        }

        public int GetStat(LevelUpMenu.StatType statType) {
            return Stats[(int)statType];
        }

        /// <summary>
        /// Subtracts stat by stat: new (12, 5, 4, 20) minus old (10, 5, 3, 20) gives (2, 0, 1, 0).
        /// </summary>
        public static StatGroup operator -(StatGroup lhs, StatGroup rhs) {
            return new StatGroup(lhs.Attack - rhs.Attack, lhs.Armor - rhs.Armor, lhs.Magic - rhs.Magic, lhs.Health - rhs.Health);
        }

        public static bool operator !=(StatGroup lhs, StatGroup rhs) {
            return lhs.Attack != rhs.Attack || lhs.Armor != rhs.Armor || lhs.Health != rhs.Health || lhs.Magic != rhs.Magic;
        }

        /// <summary>
        /// Compares values, while Equals and GetHashCode keep the base reference behaviour.
        /// </summary>
        public static bool operator ==(StatGroup lhs, StatGroup rhs) {
            return lhs.Attack == rhs.Attack && lhs.Armor == rhs.Armor && lhs.Health == rhs.Health && lhs.Magic == rhs.Magic;
        }

        public override bool Equals(System.Object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    public List<StatRow> StatRows = new List<StatRow>();

    public UISprite Effects;
    public UILabel Title;
    public UIWidget StatsGroup;
    public UILabel HelpText;
    public GameObject HelpGroup;

    public float StatAnimationLength = 0.5f;
    public float ContinueDelay = 1f;

    private bool IsQuest;
    private bool IgnoreRewardsScreen;

    private StatGroup OldStats;
    private StatGroup NewStats;
    private StatGroup IncrementStats;

    private bool IsHero;
    private bool CanExit;

    protected bool MenuClosing;
    /// <summary>
    /// Input stays blocked once ExitMenu has begun, so a second press cannot close the menu twice.
    /// </summary>
    public override bool InputBlocked {
        get {
            return base.InputBlocked || this.MenuClosing;
        }
    }

    /// <summary>
    /// The handler is added here and removed in OnDestroy, so the event, reached through the type,
    /// no longer calls a destroyed menu.
    /// </summary>
    private void Start() {
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
    }

    private void OnDestroy() {
        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
    }

    public void Init(StatGroup oldStats, StatGroup newStats, bool isHero = false, bool isQuest = false, bool ignoreRewardsScreen = false, int troopLevel = 0)
    {
        this.OldStats = oldStats;
        this.NewStats = newStats;
        // The increments decide later which rows animate; only positive entries do.
        this.IncrementStats = this.NewStats - this.OldStats;
        this.IsHero = isHero;
        // Exit stays locked until PlayStatAnimations has waited StatAnimationLength.
        this.CanExit = false;
        this.IsQuest = isQuest;
        this.IgnoreRewardsScreen = ignoreRewardsScreen;

        if (this.IsHero) {
            // The hero title reads the user's new level; a troop uses the troopLevel argument,
            // which defaults to 0.
            this.Title.text = LocalizationMgr.GetText("[LEVEL]") + " " + GWGameState.Inst.UserData.LevelNew.ToString();
        }
        else {
            this.Title.text = LocalizationMgr.GetText("[LEVEL]") + " " + troopLevel.ToString();
        }

        int nextHeroStatsGainedLevel = GWGameState.Inst.UserData.GetNextHeroStatGainedLevel();

        // Help text appears only for the hero when a next stat level exists; otherwise the help
        // group, if assigned, is hidden.
        if (this.IsHero && nextHeroStatsGainedLevel > 0) {
            // Show when next stat increase is
            string nextHeroStatLevelText = LocalizationMgr.GetText("[NEXT_SKILL_LEVEL_INCREASE_AT]", GWGameState.Inst.UserData.GetNextHeroStatGainedLevel().ToString());
            this.HelpText.text = nextHeroStatLevelText;
        }
        else if (this.HelpGroup != null) {
            this.HelpGroup.SetActive(false);
        }

        SetToBaseStats();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        // Returns true on every path, so this menu consumes all controller events.
        if (this.InputBlocked) {
            return true;
        }

        // Confirm or back is ignored until CanExit turns true.
        if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton) {
            if (this.CanExit) {
                this.ExitMenu();
            }
        } else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick) {
            this.ShowHelp();
        }

        return true;
    }

    public void StartStatAnimations() {
        this.StartCoroutine(PlayStatAnimations());
    }

    private void SetToBaseStats() {
        // Row i reads stat (StatType)i, so StatRows must not hold more than four rows.
        for (int i = 0; i < this.StatRows.Count; i++) {
            StatRow row = this.StatRows[i];

            // Shows the old values first; PlayStatIncreaseAnimation later overwrites the increased
            // rows with the new values.
            string statText = this.OldStats.GetStat((StatType)i).ToString() + " " + LocalizationMgr.GetText(row.StatName);
            row.StatValue.text = statText;


            string kingdomTextureName = HelperFunctions.GetHeroBackdropTextureName(row.KingdomFilebase);
            SetBackgroundAsync(row.StatKingdom, HelperFunctions.GetTroopCardTextureFilePath(kingdomTextureName), kingdomTextureName, 1f, 0.9f);

            // Colours are applied in the load callback, once the texture is in place.
            row.StatBackground.SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big", alterTextureSize: true, onTextureLoaded: ColorStatBackgrounds);
        }
    }

    private void ColorStatBackgrounds() {
        for (int i = 0; i < this.StatRows.Count; i++) {
            StatRow row = this.StatRows[i];

            // Colours follow row position, matching the StatType order.
            switch (i) {
                case 0: // attack
                    row.StatBackground.color = new Color(0.48f, 0.05f, 0.07f, 1);
                    break;
                case 1: // armor
                    row.StatBackground.color = new Color(0.05f, 0.29f, 0.48f, 1);
                    break;
                case 2: // magic
                    row.StatBackground.color = new Color(0.43f, 0.05f, 0.48f, 1);
                    break;
                case 3: // health
                    row.StatBackground.color = new Color(0.05f, 0.48f, 0.24f, 1);
                    break;
                default:
                    break;
            }
        }
    }

    IEnumerator PlayStatAnimations() {
        SoundManager.Inst.PlayByPath("Sounds/FX/LevelUp");

        yield return new WaitForSeconds(this.StatAnimationLength);
        // Exit unlocks before the per-stat animations, so the player can leave while they still
        // play.
        this.CanExit = true;

        for (int i = 0; i < this.StatRows.Count; i++) {
            // Rows play one after another, each waiting for the previous one to finish.
            yield return this.StartCoroutine(PlayStatIncreaseAnimation((StatType)i));
        }
    }

    IEnumerator PlayStatIncreaseAnimation(StatType statType) {
        // Stats with no increase are skipped at once, with no wait: for increments (2, 0, 1, 0)
        // only attack and magic animate.
        if (this.IncrementStats.GetStat(statType) > 0) {
            StatRow statRow = this.StatRows[(int)statType];
            string statText = this.NewStats.GetStat(statType).ToString() + " " + LocalizationMgr.GetText(statRow.StatName);
            statRow.StatValue.text = statText;
            statRow.IncrementValue.TextId(this.IncrementStats.GetStat(statType).ToString());
            statRow.IncrementGroup.SetActive(true);

            ParticleEffect.Create(statRow.IncreaseEffect, statRow.IncrementGroup.transform, this.Effects, pitch: 150);
            SoundManager.Inst.PlayByPath("Sounds/FX/LevelUpStat");

            yield return new WaitForSeconds(this.StatAnimationLength);
        }
    }

    public void ExitMenu() {
        // Guards against a second exit while the menu is closing.
        if (this.MenuClosing) {
            return;
        }

        MenuClosing = true;

        if (this.IsHero) {
            // A deactivated object cannot run its own coroutines in Unity, so the mastery step
            // runs on GWGameState.
            this.gameObject.SetActive(false);
            GWGameState.Inst.StartCoroutine(this.ShowMasteryChoice());
        }
        else {
            // A troop level-up just pops this menu.
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
        }
    }

    IEnumerator ShowMasteryChoice() {
        var choices = GWGameState.Inst.UserData.GetMasteryChoices();

        var runningCoroutines = new List<Coroutine>();

        // Both textures start loading together and are then awaited in turn, so the wait lasts
        // about as long as the slower load.
        runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(HelperFunctions.GetTroopCardTextureFilePath(MasteryCard.GetMasteryChoiceBackground(choices.LeftChoice)), null));
        runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(HelperFunctions.GetTroopCardTextureFilePath(MasteryCard.GetMasteryChoiceBackground(choices.RightChoice)), null));

        for (int i = 0; i < runningCoroutines.Count; i++) {
            yield return runningCoroutines[i];
        }
        // This menu is no longer needed it has our stats already
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
        // IsQuest and IgnoreRewardsScreen from Init are passed on to the mastery choice.
        GWMenuSuperSystem.Inst.LaunchMasteryChoice(choices.LeftChoice, choices.RightChoice, this.IsQuest, this.IgnoreRewardsScreen);
    }

    public void ShowHelp() {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("hero_level"));
    }

    public static StatGroup GetStatGroupFromTroopProgress(GWTroopDataProgress progress) {
        // Uses stats without bonuses, with spell power filling the Magic slot.
        return new StatGroup(progress.GetAttackNoBonus(), progress.GetArmorNoBonus(), progress.GetSpellPowerNoBonus(), progress.GetHealthNoBonus());
    }

    public static StatGroup GetStatGroupFromClassLevel(HeroClassData classData, int level) {
        // Reads the hero stats for the class at the given level, mapping spell power to Magic.
        TroopStatBonuses stats = GWGameState.Inst.UserData.GetHeroStatsAs(classData.Code, level);
        return new StatGroup(stats.Attack, stats.Armor, stats.SpellPower, stats.Health);
    }

    /// <summary>
    /// Virtual so a subclass can change how stat backdrops are loaded; SetToBaseStats does not wait
    /// on the returned coroutine.
    /// </summary>
    protected virtual Coroutine SetBackgroundAsync(UITexture background, string fileName, string fileBase, float xOffsetPercent = 0f, float yOffsetPercent = 0f, bool showDownloadNotification = true) {
        return HelperFunctions.SetTextureAndOffset(background, fileName, fileBase, xOffsetPercent, yOffsetPercent, showDownloadNotification, HelperFunctions.ImageRatio.Automatic, 0.6f);
    }

    private void OnControlSchemeChanged(GameController.InputType newInputType) {
    }
}
