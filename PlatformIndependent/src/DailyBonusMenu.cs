/*
 * Plays the daily bonus screen as a timed sequence of animated panels. Start hides every panel and
 * launches ShowBonuses on the game-state object. ShowBonuses loads the bonus data, picks
 * background and troop art, fills every panel through the Init methods, then runs the Show
 * coroutines one after another. Each Show phase fades out PreviousGroup, animates its own widgets,
 * and usually waits in WaitForNextScreen until input sets ShowNextScreen. The glory phase sets
 * CanExit, after which confirm or back closes the menu and the North button opens the store, while
 * any collectable VIP rewards are fetched and shown last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Port;

using GameDataBlock = System.Collections.Generic.Dictionary<string, object>;
using GameDataBlockPair = System.Collections.Generic.KeyValuePair<string, object>;

public class DailyBonusMenu : GWMenu
{
    #region Unity Inspector Variables

    public UIWidget CommonGroup;
    public UITexture Background;
    public UITexture LeftTroop;
    public UITexture RightTroop;

    public UILabel EventTitle;
    public UILabel EventEnds;

    public UILabel CurrencyValue;

    public UIWidget DailyGoldGroup;

    public UIWidget LoyaltyGroup;
    /// <summary>
    /// One entry per loyalty day slot; slot i shows day i + 2, so the first slot is day 2.
    /// InitLoyalty indexes BonusData.GoldPerDay with the same i, so that array needs at least this
    /// many entries.
    /// </summary>
    public LoyaltyDay[] LoyaltyDays;

    /// <summary>
    /// Widgets for one loyalty day slot; the banner and checkmark are shown for days before the
    /// current login count.
    /// </summary>
    [System.Serializable]
    public class LoyaltyDay
    {
        public UISprite Background;
        public UISprite PurpleBanner;
        public UISprite Checkmark;
        public UILabel Title;
        public UILabel Value;
    }

    public UIWidget GuildGroup;
    public UILabel GuildTitle;
    public UILabel GuildRank;
    public UITexture GuildIcon;
    public UILabel GuildBonus;
    public UILabel GuildMessage;

    public UIWidget EndEventGroup;
    public UILabel EndEventTitle;
    public UISprite EndEventIcon;
    public UILabel EndEventBonus;
    public UILabel EndEventReset;
    public UILabel EndEventMessage;

    public UIWidget GloryGroup;
    public UILabel GloryTitle;
    public UILabel GlorySubTitle;
    public UIWidget GloryIcon;
    public UITexture GloryPvPIcon;
    public UILabel GloryPvPRank;
    public UILabel GloryReward;
    public UILabel GloryMessage;
    public UISprite GloryFrame;
    public UILabel GloryTotal;

    public UIWidget CurrencyDisplay;

    /// <summary>
    /// Ingot panel widgets; ExtraIngots is filled at runtime by InitIngots, with one display per
    /// extra ingot type.
    /// </summary>
    [System.Serializable]
    public class DailyBonusIngots
    {
        public UIWidget Parent;
        public UILabel Title;
        public UILabel Subtitle;
        public GWSizer ExtraIngotsSizer;
		public UIWidget ExtraIngotsWidget;
        public GWButtonCurrencyDisplay ExtraIngotsDisplayPrefab;
        public UITexture MainIngotTexture;
		public UILabel MainIngotLabel;
        public UILabel ExtraIngotsMessage;

        [HideInInspector]
        public GWButtonCurrencyDisplay[] ExtraIngots;

        /// <summary>
        /// Sets the ingot panel's text and icons together; Start uses it to zero them, and it
        /// leaves the Parent widget and the sizer untouched.
        /// </summary>
        public void SetAllAlpha(float alpha) {
            Title.alpha = alpha;
            Subtitle.alpha = alpha;
            ExtraIngotsWidget.alpha = alpha;
			MainIngotLabel.alpha = alpha;
            MainIngotTexture.alpha = alpha;
			ExtraIngotsMessage.alpha = alpha;
		}
    }
    public DailyBonusIngots IngotsGroup;
    #endregion

    /// <summary>
    /// The panel currently on screen; each Show phase fades it out before revealing its own panel.
    /// It stays null until the first phase that sets it.
    /// </summary>
    private UIWidget PreviousGroup;
    /// <summary>
    /// Set once the loader returns in ShowBonuses; every Init and Show method reads it, so none of
    /// them may run before that point.
    /// </summary>
    private DailyBonusData BonusData;
    /// <summary>
    /// Handshake between input and WaitForNextScreen: input sets it, and the waiting coroutine
    /// consumes and clears it.
    /// </summary>
    private bool ShowNextScreen;
    /// <summary>
    /// True only when the weekly reset grants a reward; ShowEndEvent skips itself otherwise.
    /// </summary>
    private bool CanShowEndEvent;
    /// <summary>
    /// CurrencyTotal is the value the counter is heading to; CurrencyCurrent is where the current
    /// count started, taken from the previous total.
    /// </summary>
    private int CurrencyTotal;
    private int CurrencyCurrent;
    /// <summary>
    /// Becomes true only at the end of ShowGlory. It switches confirm and back from advancing
    /// panels to closing the menu, and it enables the store shortcut.
    /// </summary>
    private bool CanExit;
    /// <summary>
    /// Set once the menu is closing or opening the store, so OnControllerEvent swallows further
    /// input.
    /// </summary>
    private bool Exiting;

	/// <summary>
	/// Activates every panel but zeroes its alpha, so the later fades start from invisible. The
	/// guild, end-event and glory panels are zeroed per widget because their Show phases fade each
	/// piece separately. The sequence coroutine runs on the game-state object rather than on this
	/// menu.
	/// </summary>
	void Start()
    {
        // Hide all the groups to start
        this.CommonGroup.alpha = 0f;

        this.DailyGoldGroup.gameObject.SetActive(true);
        this.DailyGoldGroup.alpha = 0f;

        this.LoyaltyGroup.gameObject.SetActive(true);
        this.LoyaltyGroup.alpha = 0f;

        this.GuildGroup.gameObject.SetActive(true);
        this.GuildTitle.alpha = 0f;
        this.GuildRank.alpha = 0f;
        this.GuildIcon.alpha = 0f;
        this.GuildBonus.alpha = 0f;
        this.GuildMessage.alpha = 0f;

        this.EndEventGroup.gameObject.SetActive(true);
        this.EndEventTitle.alpha = 0f;
        this.EndEventIcon.alpha = 0f;
        this.EndEventBonus.alpha = 0f;
        this.EndEventReset.alpha = 0f;
        this.EndEventMessage.alpha = 0f;

        this.GloryGroup.gameObject.SetActive(true);
        this.GloryTitle.alpha = 0f;
        this.GlorySubTitle.alpha = 0f;
        this.GloryIcon.alpha = 0f;
        this.GloryReward.alpha = 0f;
        this.GloryMessage.alpha = 0f;
        this.GloryFrame.alpha = 0f;

        this.IngotsGroup.Parent.gameObject.SetActive(true);
        this.IngotsGroup.SetAllAlpha(0f);
		// Zeroed so that the first CountUpCurrency call, which starts from a total of zero, fades
		// the currency readout in.
		this.CurrencyDisplay.alpha = 0f;

		GWGameState.Inst.StartCoroutine(ShowBonuses());
    }

    /// <summary>
    /// Clears the exit lock so that a menu enabled again accepts input.
    /// </summary>
    void OnEnable()
    {
        Exiting = false;
    }

    /// <summary>
    /// Fills every panel's content up front, before any panel is shown, so each Show phase only
    /// animates. It is called once from ShowBonuses after BonusData is loaded.
    /// </summary>
    void InitBonuses()
    {
        // If there's a weekly reset, show the event ending phase instead of the guild phase
        CanShowEndEvent = BonusData.WeeklyReset != null && BonusData.WeeklyReset.ResetReward;

        InitEventInfo();

        InitLoyalty();
        InitGuildBonus();
        InitEndEvent();
        InitIngots();
        InitGlory();
    }

    /// <summary>
    /// Main sequence: load, choose art, fill panels, then run the phases in order. Each phase is
    /// awaited, so phases never overlap.
    /// </summary>
    IEnumerator ShowBonuses()
    {
        GWDoDailyBonusLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWDoDailyBonusLoader)) as GWDoDailyBonusLoader;
        
        yield return DoWithLoadingScreen(loader.Load());

        BonusData = loader.DailyBonusData;

        // With no data there is nothing to show, so the menu closes itself and the sequence ends
        // before any panel is touched.
        if (BonusData == null)
        {
            yield return MenuSystem.PopActiveMenu(true);
            yield break;
        }

        NewsData eventData = GWGameState.Inst.GetCurrentEventNewsItem();

        // Fallback art names, used when neither the current event nor the bonus data supplies one.
        string kingdomFileBase = "K00";
        string leftTroopFileBase = "Troop_Quest_K00";
        string rightTroopFileBase = "Troop_Quest_K16";

        if (eventData != null)
        {
            // Fill in the current event info, which takes priority
            BonusData.EventName = eventData.HeadingTextLocalised;

            // A missing kingdom or troop record keeps the fallback name instead of leaving the
            // texture without a name.
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(eventData.KingdomId);
            if (kingdomData != null)
            {
                kingdomFileBase = kingdomData.FileBase;
            }

            if (eventData.LeftTroopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            {
                GWTroopData leftTroop = GWTroopDataMgr.Inst.GetTroopData(eventData.LeftTroopId);
                leftTroopFileBase = (leftTroop != null) ? leftTroop.FileBase : leftTroopFileBase;
            }

            // RightTroopId is nullable; a missing id becomes -1 before the same minimum-id check
            // that the left troop uses.
            if (eventData.RightTroopId.GetValueOrDefault(-1) >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            {
                GWTroopData rightTroop = GWTroopDataMgr.Inst.GetTroopData(eventData.RightTroopId.GetValueOrDefault());
                rightTroopFileBase = (rightTroop != null) ? rightTroop.FileBase : rightTroopFileBase;
            }
        }
        else
        {
            // Without an event, each non-empty name from the bonus data replaces its fallback.
            if (!string.IsNullOrEmpty(BonusData.Background))
            {
                kingdomFileBase = BonusData.Background;
            }

            if (!string.IsNullOrEmpty(BonusData.LeftTroop))
            {
                leftTroopFileBase = BonusData.LeftTroop;
            }

            if (!string.IsNullOrEmpty(BonusData.RightTroop))
            {
                rightTroopFileBase = BonusData.RightTroop;
            }
        }
        
        // Hide the menu icon and load the troops/background we need
        GWMenuSuperSystem.Inst.PushLoadingScreen();

        // The loading screen stays up only while the background texture loads; the troop textures
        // below are set without waiting.
        yield return HelperFunctions.SetTextureAndCalculateUVs(this.Background, HelperFunctions.GetBackgroundTextureFilePath(kingdomFileBase), kingdomFileBase);

        GWMenuSuperSystem.Inst.PopLoadingScreen();

        this.LeftTroop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(leftTroopFileBase), leftTroopFileBase);
        this.RightTroop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(rightTroopFileBase), rightTroopFileBase);

        // InitBonuses must follow the data changes above, because InitEventInfo reads EventName,
        // which an active event overwrites.
        InitBonuses();

        // Appear
        HelperFunctions.FadeWidget(this.CommonGroup, this.CommonGroup.alpha, 1f, 0.25f);

        // Show the Guild bonus
        yield return StartCoroutine(ShowGuildBonus());

        yield return StartCoroutine(ShowIngots());

        // Show the Glory reward
        yield return StartCoroutine(ShowGlory());

        // Starts only after ShowGlory has returned, so CanExit is already set while VIP rewards
        // are collected.
        yield return StartCoroutine(ShowVIPRewards());
    }

    // Event Info
    void InitEventInfo()
    {
        // UpdateEndTime keeps refreshing the countdown every second until the end time passes.
        UILabelExtensionEx.TextId(this.EventTitle, this.BonusData.EventName);
        
        StartCoroutine(UpdateEndTime());
    }

    // Daily Reward
    IEnumerator ShowDailyGold()
    {
        // Marks the daily gold panel as the one the next phase fades out, then counts the readout
        // up to FlatGoldBonus.
        PreviousGroup = this.DailyGoldGroup;

        UILabelExtensionEx.TextId(this.CurrencyValue, "0");

        // Appear
        HelperFunctions.FadeWidget(this.DailyGoldGroup, this.DailyGoldGroup.alpha, 1f, 0.25f);

        // Wait and update the gold
        StartCoroutine(CountUpCurrency(this.BonusData.FlatGoldBonus));

        yield return StartCoroutine(WaitForNextScreen());
    }

    // Loyalty Bonus
    void InitLoyalty()
    {
        // Reactivated and hidden again so the panel starts invisible.
        this.LoyaltyGroup.gameObject.SetActive(true);
        this.LoyaltyGroup.alpha = 0f;

        // Reset the initial screen
        string dayString = LocalizationMgr.Inst.GetEntry("[DAYS]");

        for (int i = 0; i < this.LoyaltyDays.Length; ++i)
        {
            // Slots begin at day 2. With DaysLoggedIn = 4, slots 0 and 1 (days 2 and 3) get a
            // banner and checkmark now, while slot 2 (day 4) is left for ShowLoyalty to animate.
            int dayIndex = i + 2;

            LoyaltyDay dailyGroup = this.LoyaltyDays[i];

            UILabelExtensionEx.TextId(dailyGroup.Title, string.Format("{0} {1}", dayIndex, dayString));
            UILabelExtensionEx.TextId(dailyGroup.Value, string.Format("+{0}", BonusData.GoldPerDay[i]));

            dailyGroup.PurpleBanner.gameObject.SetActive(dayIndex < this.BonusData.DaysLoggedIn);
            dailyGroup.Checkmark.gameObject.SetActive(dayIndex < this.BonusData.DaysLoggedIn);
        }
    }

    IEnumerator ShowLoyalty()
    {
        // A first-day login has no loyalty slot to reveal, so the phase is skipped.
        if (this.BonusData.DaysLoggedIn <= 1)
        {
            yield break;
        }

        // Reset the UI
        this.LoyaltyGroup.gameObject.SetActive(false);
        this.LoyaltyGroup.gameObject.SetActive(true);

        // Fade between the groups
        HelperFunctions.FadeWidget(this.DailyGoldGroup, this.DailyGoldGroup.alpha, 0f, 0.25f);
        HelperFunctions.FadeWidget(LoyaltyGroup, LoyaltyGroup.alpha, 1f, 0.25f);

        PreviousGroup = this.LoyaltyGroup;

        yield return new WaitForSeconds(0.25f);

        // Update the text
        StartCoroutine(CountUpCurrency(this.BonusData.GoldWithoutBonus));

        yield return new WaitForSeconds(0.25f);

        // Today's slot: DaysLoggedIn = 4 gives index 2, the day-4 slot that InitLoyalty left
        // unmarked. DaysLoggedIn must not exceed LoyaltyDays.Length + 1, or this index falls
        // outside the array.
        int dailyIndex = this.BonusData.DaysLoggedIn - 2;

        // Show the new day's bonus
        this.LoyaltyDays[dailyIndex].PurpleBanner.gameObject.SetActive(true);
        this.LoyaltyDays[dailyIndex].PurpleBanner.alpha = 0f;

        this.LoyaltyDays[dailyIndex].Checkmark.gameObject.SetActive(true);
        this.LoyaltyDays[dailyIndex].Checkmark.alpha = 0f;
        // Starting at 1% scale lets the easeOutBack tween pop the checkmark to full size with a
        // slight overshoot.
        this.LoyaltyDays[dailyIndex].Checkmark.transform.localScale = Vector3.one * 0.01f;

        HelperFunctions.FadeWidget(this.LoyaltyDays[dailyIndex].PurpleBanner, this.LoyaltyDays[dailyIndex].PurpleBanner.alpha, 1f, 0.8f);
        HelperFunctions.FadeWidget(this.LoyaltyDays[dailyIndex].Checkmark, this.LoyaltyDays[dailyIndex].Checkmark.alpha, 1f, 0.8f);
        iTween.ScaleTo(this.LoyaltyDays[dailyIndex].Checkmark.gameObject, iTween.Hash("isLocal", true,
                                                   "scale", Vector3.one,
                                                   "time", 0.8f,
                                                   "easetype", iTween.EaseType.easeOutBack));

        yield return StartCoroutine(WaitForNextScreen());
    }

    // Guild Bonus
    void InitGuildBonus()
    {
        this.GuildGroup.gameObject.SetActive(true);

        int guildRank = this.BonusData.GuildRank;

        // The rank label key is built from the number, e.g. GuildRank 3 gives [LEAGUE_RANK_3]; the
        // same rank picks the icon.
        UILabelExtensionEx.TextId(this.GuildRank, "[LEAGUE_RANK_" + guildRank + "]");

        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSimpleImage(this.GuildIcon, GuildLeagueData.GetGuildLeagueIconName(guildRank), "GuildUI/GuildPVPIcons"));
        
        // Shown as a plus sign, the seal count and the localized [BONUS_] entry, e.g. +50 followed
        // by that word.
        this.GuildBonus.TextId("+" + this.BonusData.SealsBonus + " " + LocalizationMgr.Inst.GetEntry("[BONUS_]"));
    }

    IEnumerator ShowGuildBonus()
    {
        // A negative guild rank or no seal bonus skips the phase entirely, leaving the previous
        // panel on screen for the next phase to fade.
        if (BonusData.GuildRank < 0 || BonusData.SealsBonus <= 0)
        {
            yield break;
        }

        // PreviousGroup is still null when no earlier phase has set it.
        if (this.PreviousGroup != null)
        {
            HelperFunctions.FadeWidget(this.PreviousGroup, this.PreviousGroup.alpha, 0f, 0.25f);
        }

        HelperFunctions.FadeWidget(this.GuildMessage, this.GuildMessage.alpha, 1f, 0.25f);

        PreviousGroup = this.GuildGroup;

        this.GuildIcon.alpha = 1f;
        // The icon grows from 1% to full size over 0.8s; the 0.6s wait lets the text start before
        // the icon finishes growing.
        this.GuildIcon.transform.localScale = Vector3.one * 0.01f;

        // Scale the guild icon
        HelperFunctions.ScaleTransform(GuildIcon.cachedTransform, 1f, 0.8f);

        yield return new WaitForSeconds(0.6f);

        // Fade in the seals
        HelperFunctions.FadeWidget(this.GuildTitle, this.GuildTitle.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.GuildRank, this.GuildRank.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.GuildBonus, this.GuildBonus.alpha, 1f, 0.5f);

        // ShiftWidget displaces each label and slides it back, so the title and rank rise into
        // place and the bonus drops into place while fading in.
        ShiftWidget(this.GuildTitle, -235f, 0.8f);
        ShiftWidget(this.GuildRank, -285f, 0.8f);
        ShiftWidget(this.GuildBonus, 285f, 0.8f);
        // Counts the readout from the previous running total up to SealsBonus.
        StartCoroutine(CountUpCurrency(this.BonusData.SealsBonus));

        yield return StartCoroutine(WaitForNextScreen());
    }

    // End Event Info
    void InitEndEvent()
    {
        // Without a weekly reset the end-event labels are left unchanged.
        if (this.BonusData.WeeklyReset == null)
        {
            return;
        }

        // The rank is shown as 15 minus the reward rank, e.g. ResetRewardRank 5 shows 10;
        // InitGlory uses the same conversion.
        UILabelExtensionEx.TextId(this.EndEventTitle, "[ENDWEEK_HEADING]", 15 - this.BonusData.WeeklyReset.ResetRewardRank);

        UILabelExtensionEx.TextId(this.EndEventBonus, "[PLUSNSOULS]", this.BonusData.WeeklyReset.ResetRewardSouls);
    }

    IEnumerator ShowEndEvent()
    {
        if (!CanShowEndEvent)
        {
            yield break;
        }

        // Fade between the groups
        HelperFunctions.FadeWidget(this.PreviousGroup, this.PreviousGroup.alpha, 0f, 0.25f);
        HelperFunctions.FadeWidget(this.EndEventMessage, this.EndEventMessage.alpha, 1f, 0.25f);

        PreviousGroup = EndEventGroup;

        this.EndEventIcon.transform.localScale = Vector3.one * 0.01f;
        this.EndEventIcon.alpha = 1f;

        // Scale the icon
        HelperFunctions.ScaleTransform(EndEventIcon.cachedTransform, 1f, 0.8f);

        yield return new WaitForSeconds(0.6f);

        // Fade in the text
        HelperFunctions.FadeWidget(this.EndEventTitle, this.EndEventTitle.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.EndEventBonus, this.EndEventBonus.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.EndEventReset, this.EndEventReset.alpha, 1f, 0.5f);

        // Same entrance as the guild panel: the icon pops in, then the labels slide back to their
        // resting places.
        ShiftWidget(this.EndEventTitle, -235f, 0.8f);
        ShiftWidget(this.EndEventBonus, 285f, 0.8f);
        ShiftWidget(this.EndEventReset, 285f, 0.8f);
        
        yield return StartCoroutine(WaitForNextScreen());
    }

    // Ingot Bonus
    void InitIngots()
    {
        // Nothing is built when there is no ingot array or CountUpValues reports none; ShowIngots
        // makes the same check and skips its phase.
        if ((this.BonusData.IngotsBonus == null) || (this.BonusData.IngotsBonus.CountUpValues() <= 0))
        {
            return;
        }

        int numExtraIngotTypes = 0;
        int largestIngotIndex = -1;
        // Walks from the highest index down, counting positive entries. E.g. {0, 3, 0, 2} gives
        // two types, with index 3 as the largest, so index 3 becomes the main ingot.
        for (int i = this.BonusData.IngotsBonus.Length-1; i >= 0; --i)
        {
            if (this.BonusData.IngotsBonus[i] <= 0)
            {
                continue;
            }

            ++numExtraIngotTypes;
            largestIngotIndex = Mathf.Max(largestIngotIndex, i);
		}

		// The help text key differs for a single ingot type versus several.
		this.IngotsGroup.ExtraIngotsMessage.TextId(numExtraIngotTypes > 1 ? "[DAILYBONUS_HELP_5]" : "[DAILYBONUS_HELP_6]");

		if (largestIngotIndex >= 0)
		{
            IconTextureHelper.SetTextureFromType(RewardType.Ingots, largestIngotIndex, this.IngotsGroup.MainIngotTexture, null);
			this.IngotsGroup.MainIngotLabel.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.Ingots, this.BonusData.IngotsBonus[largestIngotIndex], largestIngotIndex, false, true);
		}

        // Extras are all the positive entries below the main one; with {0, 3, 0, 2} the array
        // holds one display, for index 1.
        if (numExtraIngotTypes > 1)
        {
            this.IngotsGroup.ExtraIngots = new GWButtonCurrencyDisplay[numExtraIngotTypes - 1];
			int ingotIndex = 0;
            for (int i = largestIngotIndex-1; i >= 0; --i)
            {
                if (this.BonusData.IngotsBonus[i] <= 0)
                {
                    continue;
                }

                // Each display is created as a child of the sizer and named after the index cast
                // to TroopRarity.
                GWButtonCurrencyDisplay newIngotDisplay = this.IngotsGroup.ExtraIngotsSizer.gameObject.InstantiateChild<GWButtonCurrencyDisplay>(this.IngotsGroup.ExtraIngotsDisplayPrefab, (TroopRarity)i + " ingots");

                IconTextureHelper.SetTextureFromType(RewardType.Ingots, i, newIngotDisplay.Icon, null);
                newIngotDisplay.Label.text = HelperFunctions.LocalizeInt(this.BonusData.IngotsBonus[i]);

                this.IngotsGroup.ExtraIngots[ingotIndex++] = newIngotDisplay;
            }

            // Deferred to the end of the frame, after all the new displays have been created and
            // filled.
            HelperFunctions.DoActionAtEndOfFrame(this.IngotsGroup.ExtraIngotsSizer.ForceRefresh);
        }
    }

    IEnumerator ShowIngots()
	{
        if ((this.BonusData.IngotsBonus == null) || (this.BonusData.IngotsBonus.CountUpValues() <= 0))
		{
			yield break;
		}

        if (this.PreviousGroup != null)
        {
            HelperFunctions.FadeWidget(this.PreviousGroup, this.PreviousGroup.alpha, 0f, 0.25f);
        }

        // The main ingot scales up from zero with an overshoot while fading in; the later pieces
        // follow on fixed waits.
        this.PreviousGroup = this.IngotsGroup.Parent;
        this.IngotsGroup.MainIngotTexture.transform.localScale = Vector3.zero;
        HelperFunctions.ScaleTransform(this.IngotsGroup.MainIngotTexture.transform, 1f, 0.8f, -1f, iTween.EaseType.easeOutBack);
        HelperFunctions.FadeWidget(this.IngotsGroup.MainIngotTexture, this.IngotsGroup.MainIngotTexture.alpha, 1f, 0.2f);

        yield return new WaitForSeconds(0.3f);

        HelperFunctions.FadeWidget(this.IngotsGroup.Title, this.IngotsGroup.Title.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.IngotsGroup.Subtitle, this.IngotsGroup.Subtitle.alpha, 1f, 0.5f);

        ShiftWidget(this.IngotsGroup.Title, -235f, 0.8f);
        ShiftWidget(this.IngotsGroup.Subtitle, -285f, 0.8f);

        yield return new WaitForSeconds(0.4f);

        HelperFunctions.FadeWidget(this.IngotsGroup.MainIngotLabel, this.IngotsGroup.MainIngotLabel.alpha, 1f, 0.5f);
        ShiftWidget(this.IngotsGroup.MainIngotLabel, 285f, 0.8f);

        yield return new WaitForSeconds(0.2f);

        HelperFunctions.FadeWidget(this.IngotsGroup.ExtraIngotsMessage, this.IngotsGroup.ExtraIngotsMessage.alpha, 1f, 0.5f);

        // ExtraIngots is only created when there are at least two ingot types, so a single type
        // skips the staggered reveal.
        if (this.IngotsGroup.ExtraIngots != null)
        {
            yield return new WaitForSeconds(0.6f);

            for (int i = 0; i < this.IngotsGroup.ExtraIngots.Length; ++i)
            {
                // Each display is zeroed first and then faded in with a delay of i * 0.1s, so the
                // displays appear one after another.
                this.IngotsGroup.ExtraIngots[i].SetAlpha(0f);

                this.IngotsGroup.ExtraIngots[i].FadeWidget(1f, 0.4f, i * 0.1f);
            }

            this.IngotsGroup.ExtraIngotsWidget.alpha = 1f;
            // Waits out the last fade: with 3 extras the last one starts at 0.2s and lasts 0.4s,
            // and the wait is 0.4 + 0.3 = 0.7s.
            yield return new WaitForSeconds(0.4f + this.IngotsGroup.ExtraIngots.Length * 0.1f);
        }

        yield return StartCoroutine(WaitForNextScreen());
    }

    // Glory Bonus
    void InitGlory()
    {
        // The weekly rank is converted the same way as the end-event rank, e.g. Rank 4 gives
        // division 11 and the key [PVP_RANK_11].
        int rank = this.BonusData.WeeklyRank["Rank"];
        int divisionRank = 15 - rank;
        this.GloryPvPRank.TextId("[PVP_RANK_" + divisionRank + "]");
        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetPvPRankImage(this.GloryPvPIcon, divisionRank));

        // Today's tokens go in the reward line and the weekly total in the glory total label, both
        // formatted with LocalizeInt.
        this.GloryReward.TextId("[BATTLE_BONUS_REWARD]", HelperFunctions.LocalizeInt(this.BonusData.WeeklyTokensToday));

        this.GloryTotal.TextId("[N_GLORY]", HelperFunctions.LocalizeInt(this.BonusData.WeeklyTokensGained)); 
    }

    IEnumerator ShowGlory()
    {
        // This phase has no skip condition, so it runs every time, and it is the one that ends the
        // panel sequence.
        if (this.PreviousGroup != null)
        {
            HelperFunctions.FadeWidget(this.PreviousGroup, this.PreviousGroup.alpha, 0f, 0.25f);
        }

        HelperFunctions.FadeWidget(this.GloryMessage, this.GloryMessage.alpha, 1f, 0.25f);

        PreviousGroup = this.GloryGroup;

        this.GloryIcon.transform.localScale = Vector3.one * 0.01f;
        this.GloryIcon.alpha = 1f;

        // Scale the icon
        HelperFunctions.ScaleTransform(GloryIcon.cachedTransform, 1f, 0.8f);

        yield return new WaitForSeconds(0.6f);

        // Fade in the text
        HelperFunctions.FadeWidget(this.GloryTitle, this.GloryTitle.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.GlorySubTitle, this.GlorySubTitle.alpha, 1f, 0.5f);
        HelperFunctions.FadeWidget(this.GloryReward, this.GloryReward.alpha, 1f, 0.5f);

        ShiftWidget(this.GloryTitle, -235f, 0.8f);
        ShiftWidget(this.GlorySubTitle, -285f, 0.8f);
        ShiftWidget(this.GloryReward, 285f, 0.8f);

        yield return new WaitForSeconds(0.8f);

        HelperFunctions.FadeWidget(this.GloryFrame, this.GloryFrame.alpha, 1f, 0.5f);
        // The frame slides in from 640 units below, starting after a 0.8s wait that matches the
        // text slide.
        ShiftWidget(this.GloryFrame, -640f, 1f);

        yield return new WaitForSeconds(0.6f);

        // Unlike the other phases, this one does not wait for input. It unlocks exiting instead,
        // so the next confirm or back closes the menu.
        this.CanExit = true;

        yield break;
    }

    // VIP Rewards
    public IEnumerator ShowVIPRewards()
    {
        if (!GWGameState.Inst.UserData.CanCollectVIP)
        {
            yield break;
        }

        // The collect request runs behind the loading screen; its unlocks are then read from the
        // shared GWSimpleLoader results.
        yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("collect_vip", null, null));

        foreach (UnlockData unlock in GWSimpleLoader.Inst.Results.UnlockData)
        {
            // Tag the source so it can be played back properly
            unlock.FromVIP = true;
        }

        // The unlocks are tagged, queued on the game state and recorded before Results is cleared,
        // because all three steps read the same array through GWSimpleLoader.Inst.Results.
        GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);

        RecordVIPCollection(GWSimpleLoader.Inst.Results.UnlockData); // Record with stats

        // Clean up our reference, so we can use the loader again immediately
        GWSimpleLoader.Inst.Results = null;

        GWMenuSuperSystem.Inst.ShowAllUnlocks();

        // Polls every 0.3s, so this coroutine, and with it ShowBonuses, only ends once the unlocks
        // list menu has been closed.
        while (null != GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(UnlocksListMenu)))
        {
            // Wait until the unlocks list is gone to move on
            yield return new WaitForSeconds(0.3f);
        }
    }

    void RecordVIPCollection(UnlockData[] data)
    {
        // Builds an analytics payload with a reward entry named VIP_COLLECTION and the products
        // taken from the collected unlocks, then sends it as an itemCollected event.
        GenericObject analyticsData = new GenericObject();
        GenericObject analyticsRewardProducts = new GenericObject();

        GoWUtilities.GetProductsFromUnlocks(data, analyticsRewardProducts);

        GenericObject analyticsRewardData = new GenericObject(
            "rewardName", "VIP_COLLECTION",
            "rewardProducts", analyticsRewardProducts
        );

        analyticsData.Set("reward", analyticsRewardData);

        GoWUtilities.SendEvent("itemCollected", analyticsData, true, true);
    }

    // Helpers

    void ShiftWidget(UIWidget widget, float dY, float duration)
    {
        // Jumps the widget dY units along y, then tweens it back to where it was over the given
        // duration. A negative dY makes it rise into place and a positive one makes it drop into
        // place.
        Vector3 startingPos = widget.transform.localPosition;

        widget.transform.localPosition = new Vector3(startingPos.x, startingPos.y + dY);

        HelperFunctions.MoveToTransform(widget.cachedTransform, startingPos, duration);
    }

    // Updates the UI to show how much time is left
    IEnumerator UpdateEndTime()
    {
        while (true)
        {
            // EndTime is an epoch value and the remaining time is recomputed on each pass: nDiff
            // decides whether the event is over, and difTime supplies the days, hours and minutes
            // shown.
            System.DateTime endTime = TimeUtil.EpochToDateTime(this.BonusData.EndTime, true);
            System.DateTime curTime = System.DateTime.Now;

            System.TimeSpan difTime = endTime - curTime;
            long nDiff = this.BonusData.EndTime - TimeUtil.DateTimeToEpoch(System.DateTime.Now);

            if (nDiff <= 0) // already ran out of time
            {
                UILabelExtensionEx.TextId(this.EventEnds, "[EVENT_HAS_ENDED]");
                // Stops refreshing once the event has ended, leaving the ended message on screen.
                yield break;
            }
            else // display
            {
                EventEnds.UpdateText("[EVENT_ENDS_IN]", difTime.Days, difTime.Hours, difTime.Minutes);
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    // Updates the UI to show the total kingdom gold, and plays an animation to begin counting up
    IEnumerator CountUpCurrency(int newTotal)
    {
        SoundManager.Inst.PlayByPath("Sounds/FX/CollectGold");

        // The previous target becomes the start, so successive calls continue from where the last
        // count aimed, e.g. a first call to 50 starts from 0 and the next starts from 50.
        this.CurrencyCurrent = this.CurrencyTotal;
        this.CurrencyTotal = newTotal;

        // A starting value of zero or less means the readout is still hidden, so it fades in.
        if (this.CurrencyCurrent <= 0)
        {
            HelperFunctions.FadeWidget(this.CurrencyDisplay, this.CurrencyDisplay.alpha, 1f, 0.15f);
        }

        // Count up
        float progress = 0f;
        while (progress < 1f)
        {
            // Progress advances by frame time, so a count takes about one second whatever the
            // frame rate; e.g. counting from 0 to 200 shows 100 halfway.
            progress = Mathf.Min(1f, Time.deltaTime + progress);

            int curVal = this.CurrencyCurrent + (int)(progress * (this.CurrencyTotal - this.CurrencyCurrent));

            UILabelExtensionEx.TextId(this.CurrencyValue, curVal.ToString());

            yield return HelperFunctions.waitForEndOfFrame;
        }

        // The per-frame cast truncates toward zero, so the exact total is written once more at the
        // end.
        UILabelExtensionEx.TextId(this.CurrencyValue, this.CurrencyTotal.ToString()); // Clean off any edge conditions
    }

    // Hold for the player to read the values
    IEnumerator WaitForNextScreen()
    {
        // A press made while a phase is still animating leaves the flag set, so the following wait
        // returns at once. Clearing the flag afterwards makes one press advance one screen.
        while (ShowNextScreen == false)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }
        ShowNextScreen = false;
    }

    // UI Input
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Once exiting starts, all input is swallowed.
        if (this.Exiting)
        {
            return true;
        }

        // Confirm and back both advance, or close the menu once CanExit is set; North opens the
        // store only once exiting is allowed.
        if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton)
        {
            ContinueToNextScreenOrExit();
        }
        else if (this.CanExit && (controllerEvent.Button == GameController.Buttons.North))
        {
            ExitAndOpenStoreRewardsTab();
        }

        return true; // Suppress Sounds when special buttons are pushed
    }

    // UI Events

    public void ExitAndOpenStoreRewardsTab()
    {
        // Guarded again because this public method can also be called from outside
        // OnControllerEvent.
        if (!this.CanExit)
        {
            return;
        }

        this.Exiting = true;
        // Exiting blocks further input; the menu itself is not popped here.
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Rewards);
    }

    public void ContinueToNextScreenOrExit()
    {
        // Before CanExit is set, a press only advances to the next panel; after it, the menu
        // closes and Exiting blocks further presses.
        if (this.CanExit)
        {
            this.Exiting = true;
            MenuSystem.PopActiveMenu(true);
        }
        else
        {
            this.ShowNextScreen = true;
        }
    }
}
