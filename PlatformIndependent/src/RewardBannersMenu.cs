/*
 * Fills a horizontally scrolling list with reward banners for one of six reward schemes: PvP
 * tiers, PvP leaderboard, revenge, arena, tower of doom and guild war. Each Init method sets the
 * heading and footer text and starts a coroutine that flags the list bounds as dirty for two
 * seconds. It then turns every reward entry into a list of RewardIconData through a
 * CreateRewardsDictionary overload and reorders that list with SortPVPRewardsDictionary. Each
 * entry reuses the list entry at its index or creates one, then initialises it with a label,
 * reached state and progress. Update scrolls the list from controller input and recalculates the
 * bounds at most once per frame while they are flagged. MoreInformationTroopId is shared state:
 * the guild war and tower init paths set it, and the West button and icon click handlers read it,
 * mostly through LaunchSelectedItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardBannersMenu : GWMenu
{
    public Transform BannerParent;
    public GameObject RewardsBannerPrefab;
    public UILabel HeadingLabel;
    public UILabel FootingLabel;

    public GWScrollingList BannersList;

    public GameObject PVPTierIconPrefab;

    public float ScrollSpeed = 10;
    /// <summary>
    /// Set by ScrollBannerList and by the SetInitialBoundsDirty coroutine, and consumed by Update,
    /// which clears it and calls UpdateBounds once. It starts true so the first eligible frame
    /// recalculates the bounds.
    /// </summary>
    private bool updateBoundsDirty = true;
    /// <summary>
    /// Wins between revenge banners: the first banner asks for 5 wins, the next for 10, then 15,
    /// and so on.
    /// </summary>
    private const int REVENGE_REWARDS_WIN_INCREMENT = 5;
    /// <summary>
    /// -1 means no item is linked. OnControllerEvent only acts when the value is above zero, and
    /// LaunchSelectedItem ignores zero and negative ids.
    /// </summary>
    private int MoreInformationTroopId = -1;
    private UIRoot uiRoot;

    protected void Awake()
    {
        // Caches the first NGUI root so Update can compare the list width with its manualWidth; at
        // least one root must exist when Awake runs.
        uiRoot = UIRoot.list[0];
    }

    public void Update()
    {
        // Input is ignored unless this menu is on top and chat is closed. This early return also
        // skips the bounds refresh, so a pending dirty flag waits until the menu is on top again.
        if (MenuSystem.GetTopMenu() != this || GWMenuSuperSystem.Inst.IsChatMenuActive)
        {
            return;
        }

        // Scrolling is only possible when the laid-out banners are wider than the root's manual
        // width; narrower content never moves.
        if (BannersList.ItemSizer.Width > uiRoot.manualWidth)
        {
            // Adds both sticks' horizontal axes so either stick scrolls, and opposite pushes
            // cancel out. Past the 0.1 dead zone, a 0.5 push with ScrollSpeed 10 at deltaTime
            // 0.016 moves the scrollbar value by 0.08.
            float scrollDir = GameInput.Inst.PrimaryController.LeftStick.x + GameInput.Inst.PrimaryController.RightStick.x;
            if (Mathf.Abs(scrollDir) > 0.1f)
            {
                ScrollBannerList(scrollDir * (ScrollSpeed * Time.deltaTime));
            }
            else if (GameInput.Inst.PrimaryController.ButtonPressed(GameController.Buttons.DPadLeft))
            {
                // The D-pad is only read when the sticks sit inside the dead zone. It moves at
                // full ScrollSpeed, and left is checked before right.
                ScrollBannerList(-ScrollSpeed * Time.deltaTime);
            }
            else if (GameInput.Inst.PrimaryController.ButtonPressed(GameController.Buttons.DPadRight))
            {
                ScrollBannerList(ScrollSpeed * Time.deltaTime);
            }
        }

        if (updateBoundsDirty)
        {
            updateBoundsDirty = false;
            BannersList.UpdateBounds();
        }
    }

    private void ScrollBannerList(float scrollDelta)
    {
        // The delta is in scrollbar value units rather than pixels, so ScrollSpeed sets how far
        // along the full scroll range the list moves each second.
        BannersList.ScrollView.horizontalScrollBar.value += scrollDelta;
        // Moving the scrollbar changes what is visible, so the bounds are refreshed on the next
        // Update.
        updateBoundsDirty = true;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // West opens the linked item only after a guild war or tower init has set an id; otherwise
        // the event falls through to the base menu.
        if (controllerEvent.Button == GameController.Buttons.West && MoreInformationTroopId > 0)
        {
            LaunchSelectedItem(MoreInformationTroopId);
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
    
    public void InitPvPTierRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, GWGetPvPDataLoader.PvPReward[] rewardData)
    {
        // Every init starts this coroutine so the bounds keep refreshing while the newly
        // initialised banners settle their layout.
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        int currentScore = GWGameState.Inst.UserData.PvPScore;
        // Holds the previous shown tier's RankText, so each tier's progress is measured from where
        // the last one ended.
        int lastHighestTierValue = 0;

        for (int i = 0; i < rewardData.Length; i++)
        {
            // Entries with no count are skipped entirely, including the lastHighestTierValue
            // update at the end of the loop. The next tier's range therefore starts from the last
            // tier that was processed.
            if (rewardData[i].Count <= 0)
            {
                continue;
            }

            int[] orderData = rewardData[i].Order;
            int topValue = rewardData[i].RankText;
            List<RewardIconData> rewardEntries = CreateRewardsDictionary(rewardData[i]);
            rewardEntries = SortPVPRewardsDictionary(rewardEntries, orderData);
            
            if (rewardEntries != null && rewardEntries.Count > 0)
            {
                // Progress within the tier: with a previous top of 100, this top of 250 and a
                // score of 175, the range is 150 and the value is 75, giving 0.5. Scores outside
                // the range clamp to 0 or 1.
                int tierRange = topValue - lastHighestTierValue;
                int tierValue = currentScore - lastHighestTierValue;
                float progress = Mathf.Clamp01(tierValue / (float)tierRange);

                // Strictly greater: a score equal to the tier's RankText does not count the tier
                // as complete.
                bool tierComplete = topValue < currentScore;

                // Banners are addressed by data index i, so an existing entry is reused and
                // re-initialised, and a new one is only created past the current entry count.
                RewardsBanner banner = ((i >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(i)) as RewardsBanner;
                banner.Initialise(HelperFunctions.LocalizeInt(rewardData[i].RankText), rewardEntries, orderData, tierComplete, progress, rewardData[i].Specials, "icon_pvp_points", string.Empty);
                banner.SetBannerRank(tierComplete, rewardData[i].Rank);
                banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());

                PvPTierIcon tierIcon = ((GameObject)Instantiate(PVPTierIconPrefab)).GetComponent<PvPTierIcon>();
                // Tier numbers count down from the array length: with five entries, i = 0 gets
                // tier 5 and the last entry gets tier 1.
                tierIcon.SetTier(rewardData.Length - i, false);
                tierIcon.SetSprite(rewardData.Length - i, tierComplete);
                tierIcon.transform.SetParent(banner.transform);
                // Places the icon above the banner's centre, at half the banner sprite's height
                // plus an eighth of the icon's height, after it has been parented to the banner.
                tierIcon.transform.localPosition = new Vector3(0, banner.GetComponent<UISprite>().height / 2f + tierIcon.Height / 8f);
                tierIcon.SetDepth(5);
                tierIcon.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            }

            lastHighestTierValue = topValue;
        }
    }

    /// <summary>
    /// Initialises the PvP leaderboard rewards.
    /// </summary>
    /// <param name="screenTitleLocalizationCode">Screen title localization code.</param>
    /// <param name="screenFooterLocalizationCode">Screen footer localization code.</param>
    /// <param name="rewardData">Reward data.</param>
    /// <param name="pvpLeaderboardRank">Player's leaderboard rank.</param>
    public void InitPvPLeaderboardRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, GWGetPvPDataLoader.PvPReward[] rewardData, int pvpLeaderboardRank)
    {
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        // Define the initial looping range, indicates if we have a rank between 0 --> x or % --> %
        int lastHighestTierValue = -1;
        // Flags the final entry, which has no following entry to read a RankText from.
        bool lastIteration = false;


        for (int i = 0; i < rewardData.Length; i++)
        {
            lastIteration = i == rewardData.Length - 1;

            // Create icon list and re-order it as needed
            int[] orderData = rewardData[i].Order;
            // Each banner's upper bound comes from the next entry's RankText. With RankText values
            // 10, 50 and 100, i = 0 uses 50, i = 1 uses 100, and the last entry uses its own 100.
            int topValue = lastIteration ? rewardData[i].RankText : rewardData[i + 1].RankText;
            List<RewardIconData> rewardEntries = CreateRewardsDictionary(rewardData[i]);
            rewardEntries = SortPVPRewardsDictionary(rewardEntries, orderData);

            // The user has reached this rank if they have either won at least 1 reward or their last rank is better than the required ranking
            bool userInRank = lastHighestTierValue == -1 ? true : (lastHighestTierValue >= pvpLeaderboardRank);

            // Format the rank-range string
            string rankRange = lastHighestTierValue == -1 ? (topValue + 1) + "+" : (topValue + 1) + "-" + lastHighestTierValue;
            // Continuing that trace: i = 0 gets "51+", i = 1 gets "101-50", and the last entry
            // replaces the computed range with its own RankText, giving "100". The first banner
            // always counts as reached because lastHighestTierValue is still -1.
            rankRange = (lastIteration) ? rewardData[i].RankText.ToString() : rankRange;

            RewardsBanner banner = ((i >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(i)) as RewardsBanner;
            // Leaderboard banners always get a progress of 0 and no icon sprite name.
            banner.Initialise(rankRange, rewardEntries, orderData, userInRank, 0, rewardData[i].Specials, string.Empty, string.Empty);
            banner.SetBannerRank(userInRank, rewardData[i].Rank);
            banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());

            // Record last top rank value for next entry to use as a starting value
            lastHighestTierValue = topValue;
        }
    }

    /// <summary>
    /// Initialises the PvP revenge rewards.
    /// </summary>
    /// <param name="screenTitleLocalizationCode">Screen title localization code.</param>
    /// <param name="screenFooterLocalizationCode">Screen footer localization code.</param>
    /// <param name="rewardData">Reward data.</param>
    public void InitPvPRevengeRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, GWEconomyModel.DefenceReward[] rewardData)
    {
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        // We need to determine the order in which the icons will appear for each banner.  As several icons are missing from the standard data
        // (Pts, Lssn, Dspt) we need to manually update the link between idx and rewardItem for each banner we generate.
        int currentWinCount = REVENGE_REWARDS_WIN_INCREMENT; // We need to assume that the first win has already been claimed
        // The defend win count drives both the reached state and the partial progress of every
        // revenge banner.
        int playerWinCount = GWGameState.Inst.UserData.DefendWins;

        for (int i = 0; i < rewardData.Length; i++)
        {
            // We use a "normalised" reward order to remove blank entries from the center of the list
            int[] orderData;
            // Indexes refer to the three-item revenge list of Gold, Souls and Keys3. {1,0,2,3}
            // gives Souls, Gold, Keys3; {0,2,1,3} gives Gold, Keys3, Souls; {0,1,2,3} keeps the
            // list as it is. Index 3 is out of range and is ignored by the sort.
            if (rewardData[i].Souls > 0 && rewardData[i].Gold > 0)
            {
                orderData = new[] { 1, 0, 2, 3 };
            }
            else if (rewardData[i].Souls > 0)
            {
                orderData = new[] { 0, 2, 1, 3 };
            }
            else
            {
                orderData = new[] { 0, 1, 2, 3 };
            }

            List<RewardIconData> rewards = CreateRewardsDictionary(rewardData[i]);
            rewards = SortPVPRewardsDictionary(rewards, orderData);

            string rankLabel = currentWinCount.ToString() + " " + LocalizationMgr.GetText("[WINS]");
            // With 12 wins, the 5 and 10 banners are reached with progress 1. The 15 banner is
            // next because 12 + 5 > 15, and shows 12 % 5 / 5 = 0.4. The 20 banner fails the next
            // check and shows 0.
            bool rankReached = currentWinCount <= playerWinCount;
            bool nextRank = !rankReached && playerWinCount + REVENGE_REWARDS_WIN_INCREMENT > currentWinCount;

            float rankProgress = rankReached ? 1 : (playerWinCount % REVENGE_REWARDS_WIN_INCREMENT) / (float)REVENGE_REWARDS_WIN_INCREMENT;
            rankProgress = (nextRank || rankReached) ? rankProgress : 0;

            RewardsBanner banner = ((i >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(i)) as RewardsBanner;
            banner.Initialise(rankLabel, rewards, orderData, rankReached, rankProgress, null, string.Empty, string.Empty);
            banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());
            if (i == rewardData.Length - 1)
            {
                // The last banner always takes rank style 3. Earlier ones take floor(i / 3) capped
                // at 3, so i 0–2 give 0, 3–5 give 1, 6–8 give 2, and 9 or more give 3.
                banner.SetBannerRank(rankReached, 3);
            }
            else
            {
                banner.SetBannerRank(rankReached, Mathf.Min(3, Mathf.FloorToInt(i / (float)3)));
            }

            // Advances to the next threshold, so banner i asks for (i + 1) × 5 wins.
            currentWinCount += REVENGE_REWARDS_WIN_INCREMENT;
        }
    }

    /// <summary>
    /// Initialises the arena rewards.
    /// </summary>
    /// <param name="screenTitleLocalizationCode">Screen title localization code.</param>
    /// <param name="screenFooterLocalizationCode">Screen footer localization code.</param>
    /// <param name="rewardData">Reward data.</param>
    public void InitArenaRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, ArenaRewards[] rewardData)
    {
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        GWUserData data = GWGameState.Inst.UserData;
        // A player with no arena progress counts as having zero wins.
        int playerWinCount = data.ProgressArena == null ? 0 : data.ProgressArena.Wins;

        for (int i = 0; i < rewardData.Length; i++)
        {
            // Calculate rank status icon
            int rankIcon = 0;
            // The four checks add one each at indexes 3, 5, 6 and 7, so i 0–2 use rank icon 0, 3–4
            // use 1, 5 uses 2, 6 uses 3, and 7 or more use 4.
            if (i >= 3)
            {
                rankIcon++;
            }
            
            if (i >= 5)
            {
                rankIcon++;
            }
            
            if (i >= 6)
            {
                rankIcon++;
            }
            
            if (i >= 7)
            {
                rankIcon++;
            }

            // We use a "normalised" reward order to remove blank entries from the center of the list
            int[] orderData = { 0, 1, 3, 2 };

            // The order {0,1,3,2} applied to Gold, Souls, Keys and Trophies puts Trophies before
            // Keys.
            List<RewardIconData> rewards = CreateRewardsDictionary(rewardData[i]);
            rewards = SortPVPRewardsDictionary(rewards, orderData);

            // The array index itself is the win count for that banner. Entry i is reached once the
            // player has i wins, so with zero wins only entry 0 is reached.
            bool rankReached = playerWinCount >= i;

            // Uses the singular text only for exactly one win and passes i as the number to show
            // in the text.
            string rankLabel = LocalizationMgr.GetText(i == 1 ? "[N_WIN]" : "[N_WINS]", i);

            RewardsBanner banner = ((i >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(i)) as RewardsBanner;
            banner.Initialise(rankLabel, rewards, orderData, rankReached, rankReached ? 1 : 0, null, string.Empty, string.Empty);
            banner.SetBannerRank(rankReached, rankIcon);
            banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());
        }
    }
    
    /// <summary>
    /// Initialises the tower of doom rewards.
    /// </summary>
    /// <param name="screenTitleLocalizationCode">Screen title localization code.</param>
    /// <param name="screenFooterLocalizationCode">Screen footer localization code.</param>
    /// <param name="rewardData">Reward data.</param>
    /// <param name="guildRank">Guild rank.</param>
    public void InitTowerOfDoomRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, LiveEventsLeaderboardReward[] rewardData, bool showClaimed, int guildRank)
    {
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        GWUserData data = GWGameState.Inst.UserData;
        // Banners are filled from the last data entry to the first; reverseIndex maps data index
        // lastReward to banner 0.
        int lastReward = rewardData.Length - 1;
        SimpleReward[] specials = null;

        bool useGuildProgressBar = false;

        // go in reverse order, so as to go 1, 10, 50, 100, 200, 500 etc.
        for (int i = lastReward; i >= 0; i--)
        {
            specials = rewardData[i].Reward;
            int[] orderData = { 0, 1, 2, 3 };
            // Uses the SimpleReward array overload, so each entry's Reward must be non-null. The
            // order {0,1,2,3} leaves the list in its original order, because the first four
            // indexes stay in place and the rest are appended in sequence.
            List<RewardIconData> normalRewardEntries = CreateRewardsDictionary(specials);
            normalRewardEntries = SortPVPRewardsDictionary(normalRewardEntries, orderData);

            //if guild position is equal or better than the requirement for that reward
            bool guildReachesRank = rewardData[i].MaxPosition >= guildRank;

            // Create helper string
            string rankLabel = string.Format("{0} {1}", LocalizationMgr.GetText("[RANK]"), HelperFunctions.LocalizeInt(rewardData[i].MinPosition));
            // Only used when the bracket spans more than one position.
            string rankLabelMax = string.Format("{0} {1}", LocalizationMgr.GetText("[RANK]"), HelperFunctions.LocalizeInt(rewardData[i].MaxPosition));

            // Labels follow these rules: a MinPosition of 99 or more gets a trailing "+", a range
            // gets "Rank 11 - Rank 50", and a single position stays "Rank 1".
            if (rewardData[i].MinPosition >= 99)
            {
                rankLabel += "+";
            }
            else if (rewardData[i].MinPosition != rewardData[i].MaxPosition)
            {
                rankLabel += " - " + rankLabelMax;
            }

            // Reset for every banner so that only the bracket containing the guild's rank uses the
            // guild bar.
            useGuildProgressBar = false;

            // Modify progress bar based on rewards
            float barProgress = guildReachesRank ? 1 : 0;
            // A partial bar is only drawn when the guild's rank lies strictly past MinPosition.
            // With Min 11, Max 50 and rank 20, the total is 39 and the current value is 9, giving
            // 1 − 9/39 ≈ 0.77. Otherwise the bar stays at 1 or 0.
            if (guildReachesRank && rewardData[i].MinPosition < guildRank)
            {
                float totalRank = rewardData[i].MaxPosition - rewardData[i].MinPosition;
                float currentRank = guildRank - rewardData[i].MinPosition;
                barProgress = 1 - (currentRank / totalRank);
                useGuildProgressBar = true;
            }

            int reverseIndex = lastReward - i;
            RewardsBanner banner = ((reverseIndex >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(reverseIndex)) as RewardsBanner;
            // The reached flag passed to the banner needs both the partial-bar case and
            // showClaimed, so brackets the guild fully passes are not marked this way.
            banner.Initialise(rankLabel, normalRewardEntries, orderData, useGuildProgressBar && showClaimed, barProgress, null, string.Empty, string.Empty);
            
            banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());

            // Index 1 requires at least two icons; a banner with fewer icons gets no click action.
            if (banner.RewardIcons != null && banner.RewardIcons.Count > 1 && banner.RewardIcons[1] != null)
            {
                // The lambda reads MoreInformationTroopId when the icon is clicked, not when it is
                // attached, so it sees whatever the field holds at click time.
                banner.RewardIcons[1].OnClickAction = () =>
                    {
                        LaunchSelectedItem(MoreInformationTroopId);
                    };
            }

            // reverseIndex equals lastReward only for data index 0, the rightmost banner, which
            // always gets rank style 3. The others follow the same floor(index / 3) capped at 3
            // pattern used for revenge.
            if (reverseIndex == lastReward)
            {
                banner.SetBannerRank(guildReachesRank, 3);
            }
            else
            {
                banner.SetBannerRank(guildReachesRank, Mathf.Min(3, Mathf.FloorToInt(reverseIndex / (float)3)));
            }

            // Runs on every iteration and scans the whole array each time. The id it finds depends
            // only on rewardData, so repeated calls set the same value, and the earlier value
            // stays if no troop or weapon reward exists.
            SetMoreInformationTroopIdFromLeaderboardData( rewardData );
        }
    }

    /// <summary>
    /// Initialises the guild war rewards.
    /// </summary>
    /// <param name="screenTitleLocalizationCode">Screen title localization code.</param>
    /// <param name="screenFooterLocalizationCode">Screen footer localization code.</param>
    /// <param name="rewardData">Reward data.</param>
    /// <param name="guildWarRank">Guild rank.</param>
    public void InitGuildWarRewards(string screenTitleLocalizationCode, string screenFooterLocalizationCode, GuildWarsRankRewardsData[] rewardData, int guildWarRank, bool showClaimed, int troopRewardId)
    {
        StartCoroutine(SetInitialBoundsDirty(2f));
        HeadingLabel.text = LocalizationMgr.GetText(screenTitleLocalizationCode);
        FootingLabel.text = LocalizationMgr.GetText(screenFooterLocalizationCode);

        // The guild war id comes straight from the caller rather than from the reward data.
        MoreInformationTroopId = troopRewardId;
        GWTroopData smokeTroopData = GWTroopDataMgr.Inst.GetTroopData(MoreInformationTroopId);
        // An unknown troop id gives an empty name, which is passed as the last Initialise
        // argument.
        string guildTroopName = smokeTroopData != null ? smokeTroopData.GetTroopLocalizedName() : string.Empty;
        
        GWUserData data = GWGameState.Inst.UserData;
        int lastReward = rewardData.Length - 1;
        GuildWarsRankRewardsData rewardEntry = null;

        bool useGuildProgressBar = false;

        // go in reverse order, so as to go 1, 10, 50, 100, 200, 500 etc.
        for (int i = lastReward; i >= 0; i--)
        {
            rewardEntry = rewardData[i];
            int[] orderData = { 0, 1, 2, 3 };
            List<RewardIconData> normalRewardEntries = CreateRewardsDictionary(rewardEntry);
            normalRewardEntries = SortPVPRewardsDictionary(normalRewardEntries, orderData);

            //if guild position is equal or better than the requirement for that reward
            bool guildReachesRank = rewardEntry.MaxRank >= guildWarRank;

            // Create helper string
            string rankLabel = string.Format("{0} {1}", LocalizationMgr.GetText("[RANK]"), HelperFunctions.LocalizeInt(rewardEntry.MinRank));
            // Any bracket wider than one rank gets a trailing "+" after its MinRank only; MaxRank
            // is not shown.
            if (rewardEntry.MinRank != rewardEntry.MaxRank)
            {
                rankLabel += "+";
            }

            useGuildProgressBar = false;

            // Modify progress bar based on rewards
            float barProgress = guildReachesRank ? 1 : 0;
            // Same progress rule as the tower rewards: with MinRank 1, MaxRank 10 and rank 4, the
            // result is 1 − 3/9 ≈ 0.67.
            if (guildReachesRank && rewardEntry.MinRank < guildWarRank)
            {
                float totalRank = rewardEntry.MaxRank - rewardEntry.MinRank;
                float currentRank = guildWarRank - rewardEntry.MinRank;
                barProgress = 1 - (currentRank / totalRank);
                useGuildProgressBar = true;
            }

            int reverseIndex = lastReward - i;
            RewardsBanner banner = ((reverseIndex >= BannersList.GetEntryCount()) ? BannersList.CreateNewEntry() : BannersList.GetEntry(reverseIndex)) as RewardsBanner;
            banner.Initialise(rankLabel, normalRewardEntries, orderData, useGuildProgressBar && showClaimed, barProgress, null, string.Empty, guildTroopName);

            banner.SetParentScrollView(BannersList.GetComponent<UIDragScrollView>());

            if (banner.RewardIcons != null && banner.RewardIcons.Count > 0 && banner.RewardIcons[0] != null)
            {
                // Icon 0 is the TroopIcon entry from the guild war list. Its click opens the troop
                // card directly, without the id range checks in LaunchSelectedItem.
                banner.RewardIcons[0].OnClickAction = () =>
                    {
                        GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(MoreInformationTroopId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop);
                    };
            }

            if (reverseIndex == lastReward)
            {
                banner.SetBannerRank(guildReachesRank, 3);
            }
            else
            {
                banner.SetBannerRank(guildReachesRank, Mathf.Min(3, Mathf.FloorToInt(reverseIndex / (float)3)));
            }
        }
    }

    /// <summary>
    /// Creates the rewards dictionary.
    /// </summary>
    /// <param name="rewardData">Reward data.</param>
    private List<RewardIconData> CreateRewardsDictionary(GWGetPvPDataLoader.PvPReward rewardData)
    {
        // Always returns 13 entries, including zero amounts, and the order arrays index into these
        // positions. The four Keys entries share one type and differ only by id, and the Ingots
        // run from id 5 down to 2.
        return new List<RewardIconData>
        {
            new RewardIconData { type = RewardType.Gold, amount = rewardData.Gold },
            new RewardIconData { type = RewardType.Souls, amount = rewardData.Souls },
            new RewardIconData { type = RewardType.Glory, amount = rewardData.Glory },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.Keys, id = 0 },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.Keys1, id = 1 },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.MagicKeys, id = 2 },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.Keys3, id = 3 },
            new RewardIconData { type = RewardType.Gems, amount = rewardData.Gems },
            new RewardIconData { type = RewardType.Trophies, amount = rewardData.Trophies },
            new RewardIconData { type = RewardType.Ingots, amount = rewardData.Ingots5, id = 5},
            new RewardIconData { type = RewardType.Ingots, amount = rewardData.Ingots4, id = 4},
            new RewardIconData { type = RewardType.Ingots, amount = rewardData.Ingots3, id = 3},
            new RewardIconData { type = RewardType.Ingots, amount = rewardData.Ingots2, id = 2},
        };
    }

    /// <summary>
    /// Builds a new list from the entries at the indexes in order, in that sequence, then appends
    /// every unused entry in its original order. Applying {2,0} to A, B, C, D gives C, A, B, D. A
    /// null list or order returns the input unchanged.
    /// </summary>
    private List<RewardIconData> SortPVPRewardsDictionary(List<RewardIconData> rewardData, int[] order)
    {
        if (order == null || rewardData == null)
        {
            return rewardData;
        }

        List<RewardIconData> dataList = new List<RewardIconData>();
        List<int> set = new List<int>(rewardData.Count);

        for (int i = 0; i < order.Length; i++)
        {
            int index = order[i];
            // Out-of-range indexes are skipped, which lets a four-slot order work on a three-item
            // list.
            if (index < 0 || index >= rewardData.Count)
            {
                continue;
            }
            // A repeated index adds its entry only once.
            if (set.Contains(index))
            {
                continue;
            }

            dataList.Add(rewardData[index]);
            set.Add(index);
        }

        // Appends what the order did not name, so no entry is ever dropped.
        for (int i = 0; i < rewardData.Count; i++)
        {
            if (set.Contains(i))
            {
                continue;
            }

            dataList.Add(rewardData[i]);
        }

        return dataList;
    }

    /// <summary>
    /// Creates the revenge rewards dictionary.
    /// </summary>
    /// <param name="rewardData">Reward data.</param>
    private List<RewardIconData> CreateRewardsDictionary(GWEconomyModel.DefenceReward rewardData)
    {
        // Three entries: Gold, Souls, Keys3. The revenge order arrays index into exactly these.
        return new List<RewardIconData>
        {
            new RewardIconData { type = RewardType.Gold, amount = rewardData.Gold },
            new RewardIconData { type = RewardType.Souls, amount = rewardData.Souls },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.Keys3, id = 3 }
        };
    }

    /// <summary>
    /// Creates the arena rewards dictionary.
    /// </summary>
    /// <param name="rewardData">Reward data.</param>
    private List<RewardIconData> CreateRewardsDictionary(ArenaRewards rewardData)
    {
        // Four entries, with keys at id 1 and Trophies last, before the arena order swaps the last
        // two.
        return new List<RewardIconData>
        {
            new RewardIconData { type = RewardType.Gold, amount = rewardData.Gold },
            new RewardIconData { type = RewardType.Souls, amount = rewardData.Souls },
            new RewardIconData { type = RewardType.Keys, amount = rewardData.Keys, id = 1 },
            new RewardIconData { type = RewardType.Trophies, amount = rewardData.Trophies }
        };
    }

    /// <summary>
    /// Creates the guild war rewards dictionary.
    /// </summary>
    /// <param name="rewardData">Reward data.</param>
    private List<RewardIconData> CreateRewardsDictionary(GuildWarsRankRewardsData rewardData)
    {
        // TroopIcon comes first, which makes it RewardIcons[0], the icon the guild war init gives
        // a click action to.
        return new List<RewardIconData>
        {
            new RewardIconData { type = RewardType.TroopIcon, amount = rewardData.Cards },
            new RewardIconData { type = RewardType.Gold, amount = rewardData.Gold },
            new RewardIconData { type = RewardType.Gems, amount = rewardData.Gems }
        };
    }
    
    /// <summary>
    /// Creates the tower of doom rewards dictionary.
    /// </summary>
    /// <param name="rewardData">Reward data.</param>
    private List<RewardIconData> CreateRewardsDictionary(SimpleReward[] rewardData)
    {
        // One entry per SimpleReward in array order. Type and id come from the converter, and the
        // amount is taken unchanged.
        List<RewardIconData> rewards = new List<RewardIconData>();
        for (int i = 0; i < rewardData.Length; i++)
        {
            RewardTypeConverters.RewardTypeContainer conversion = RewardTypeConverters.ConvertSimpleRewardToRewardType(rewardData[i].Type, rewardData[i].Data);
            rewards.Add(new RewardIconData { type = conversion.RewardType, amount = rewardData[i].Amount, id = conversion.Id });
        }

        return rewards;
    }

    /// <summary>
    /// Sets the dirty flag after each end of frame until the accumulated deltaTime reaches the
    /// duration. At 60 frames per second and 2 seconds, that gives about 120 bounds refreshes while
    /// the banners settle.
    /// </summary>
    private System.Collections.IEnumerator SetInitialBoundsDirty(float duration = 2f)
    {
        float currentDuration = 0;
        while (currentDuration < duration)
        {
            currentDuration += Time.deltaTime;
            yield return HelperFunctions.waitForEndOfFrame;
            updateBoundsDirty = true;
        }
    }

    /// <summary>
    /// Takes the first Troop or Weapon reward found, scanning entries and then their rewards in
    /// order. Null or empty reward arrays and null rewards are skipped, and the field is left
    /// unchanged if nothing matches.
    /// </summary>
    protected void SetMoreInformationTroopIdFromLeaderboardData(LiveEventsLeaderboardReward[] rewardData)
    {
        if (rewardData == null || rewardData.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < rewardData.Length; i++)
        {
            SimpleReward[] simpleRewards = rewardData[i].Reward;
            if (simpleRewards == null || simpleRewards.Length <= 0)
            {
                continue;
            }

            for (int j = 0; j < simpleRewards.Length; j++)
            {
                if (simpleRewards[j] == null)
                {
                    continue;
                }

                RewardTypeConverters.RewardTypeContainer rewardType = simpleRewards[j].AsRewardTypeContainer;
                if (rewardType.RewardType == RewardType.Troop || rewardType.RewardType == RewardType.Weapon)
                {
                    MoreInformationTroopId = rewardType.Id;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Routes an id to an info menu by thresholds checked in this order, so an id meeting several
    /// takes the first matching branch. Pet ids open the pet card, troop range ids open the troop
    /// card, and ids from 1000 up open the troop menu in spell state.
    /// </summary>
    public void LaunchSelectedItem(int checkId)
    {
        // The default of -1 and any zero or negative id open nothing.
        if (checkId <= 0)
        {
            return;
        }

        if (checkId >= PetData.START_PET_ID_INDEX)
        {
            GWMenuSuperSystem.Inst.LaunchPetInfoMenu(checkId, PetCard.CardStyles.Pet);
        }
        else if (checkId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
        {
            GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(checkId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop);
        }
        else if (checkId >= 1000)
        {
            GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(checkId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Spell);
        }
    }
}
