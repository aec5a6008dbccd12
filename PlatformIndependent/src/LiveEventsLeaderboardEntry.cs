/*
 * Fills one row of the overall live event leaderboard and, on first use, builds the reward icons
 * for that row's position. Callers pass member data, the event's leaderboard reward tiers, the
 * row's position and the event type. The event type decides what the battles column shows. Reward
 * icons are built once per row object. Labels are refreshed on every call.
 */
using System;
using UnityEngine;

public class LiveEventsLeaderboardEntry : GWButtonDraggable
{
    public UILabel Name;
    public UILabel Guild;
    public UILabel Level;
    public UILabel BattlesWon;
    public UILabel Score;
    public UILabel Position;
    public GameObject ThisPlayer;
    public LiveEventsLeaderboardRewardEntry RewardPrefab;
    public GWSizer RewardSizer;

    protected int position = -1;
    protected LiveEventsLeaderboardData entryData;
    protected LiveEventsLeaderboardReward[] rewardArray;
    public LiveEventsLeaderboardRewardEntry[] rewardDisplayObjects;
    private bool RewardsSetup = false;
    protected LiveEventsData.EventType eventType;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    /// <summary>
    /// For rewards held as LiveEventsReward; the array must be a leaderboard reward array.
    /// </summary>
    public void PopulateMemberData(LiveEventsLeaderboardData member, LiveEventsReward[] rewards, int pos, LiveEventsData.EventType type = LiveEventsData.EventType.Count)
    {
        // The array cast throws InvalidCastException unless the array object was created as a
        // LiveEventsLeaderboardReward array or a subtype; a null array passes through as null.
        PopulateMemberData(member, (LiveEventsLeaderboardReward[])rewards, pos, type);
    }

    public void PopulateMemberData(LiveEventsLeaderboardData member, LiveEventsLeaderboardReward[] rewards, int pos, LiveEventsData.EventType type = LiveEventsData.EventType.Count)
    {
        if (member == null)
        {
            return;
        }

        entryData = member;
        rewardArray = rewards;
        position = pos;
        eventType = type;
        // Rewards are built only once per row. A later call with a different position keeps the
        // first icons.
        if (!RewardsSetup)
        {
            SetupRewards();
        }
        RefreshData();
    }

    protected virtual void RefreshData()
    {
        Name.text = entryData.DisplayName;
        // A guild name of "none" is treated the same as no guild and shows blank.
        Guild.text = string.IsNullOrEmpty(entryData.GuildName) || entryData.GuildName == "none" ? string.Empty : entryData.GuildName;
        Level.text = HelperFunctions.LocalizeInt(entryData.Level);
        // Only Class events show battles won here. Every other type, including the default Count,
        // shows enemy level.
        BattlesWon.text = eventType == LiveEventsData.EventType.Class ? HelperFunctions.LocalizeInt(entryData.BattlesWon) : HelperFunctions.LocalizeInt(entryData.EnemyLevel);
        Score.text = HelperFunctions.LocalizeInt(entryData.Score);
        // The position is shown as passed, with no offset.
        Position.text = HelperFunctions.LocalizeInt(position);

        ThisPlayer.SetActive(entryData.Id == GWGameState.Inst.UserData.Id);
    }

    private void SetupRewards()
    {
        if (rewardArray == null)
        {
            // With no reward array, RewardsSetup stays false, so the next populate call tries
            // again.
            return;
        }

        GameObject rewardHolder = RewardSizer.gameObject;
        for (int i = 0; i < rewardArray.Length; ++i)
        {
            LiveEventsLeaderboardReward currentReward = rewardArray[i];
            // Tier bounds are inclusive. Position 7 skips a 1 to 3 tier and matches a 4 to 10
            // tier.
            if (currentReward == null || position > currentReward.MaxPosition || position < currentReward.MinPosition)
            {
                continue;
            }

            SimpleReward[] rewards = currentReward.Reward;
            if (rewards == null)
            {
                // A matching tier with no rewards is skipped, so a later tier covering the same
                // position can still be used.
                continue;
            }

            rewardDisplayObjects = new LiveEventsLeaderboardRewardEntry[rewards.Length];
            for (int j = 0; j < rewards.Length; ++j)
            {
                LiveEventsLeaderboardRewardEntry newDisplayObject = rewardHolder.InstantiateChild(RewardPrefab);
				RewardTypeConverters.RewardTypeContainer container = RewardTypeConverters.ConvertSimpleRewardToRewardType( rewards[j].Type, rewards[j].Data );
				newDisplayObject.Init( container.RewardType, container.Id, rewards[ j ].Amount );
            }

            RewardSizer.ForceRefresh();
            // Only the first matching tier is displayed.
            break;
        }

        RewardsSetup = true;
    }

    public virtual void OpenProfileMenu()
    {
        if (!string.IsNullOrEmpty(entryData.Id))
        {
            GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(entryData.Id);
        }
    }

    public virtual void OnCloseMenu()
    {
        
    }
}
