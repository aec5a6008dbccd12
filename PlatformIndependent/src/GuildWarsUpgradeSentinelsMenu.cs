/*
 * Lets the player choose how many levels to upgrade one guild wars sentinel type, and pays for it.
 * InitialiseMenuData sets the type. OnPush fetches that sentinel's economy data and subscribes
 * RefreshData to user-data changes; RefreshData reloads the owned level and resets the target to
 * one level above it. The d-pad or the arrow buttons move the target, and each change updates the
 * arrows, the preview and the summed cost per currency. Confirming runs the upgrade request and a
 * guild data reload behind a loading screen, then awards an achievement if every sentinel level is
 * above zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlatformIndependent;
using AchievementID = GWAchievements.AchievementID;

public class GuildWarsUpgradeSentinelsMenu : GWMenu
{
    public UISprite[] ChangeButtons;

    public GuildWarsSentinelDisplay CurrentSentinelLevelDisplay;
    public GuildWarsSentinelDisplay DesiredSentinelLevelDisplay;

    public GWButtonCurrency UpgradeButton;

    public UILabel NoBonusAvailable;

    public class InitData : GWMenuData
    {
        public InitData( GuildWarsSentinelDisplay.SentinelType sentinelType )
        {
            SentinelType = sentinelType;
        }

        public GuildWarsSentinelDisplay.SentinelType SentinelType;
    }

    /// <summary>
    /// CurrentSentinelLevel is the owned level. DesiredUpgradeLevel is the previewed target, which
    /// SetUpgradeLevel keeps between CurrentSentinelLevel and BonusAmount.Length.
    /// </summary>
    private int CurrentSentinelLevel = 0;
    private int DesiredUpgradeLevel = 0;

    GuildWarsSentinelDisplay.SentinelType SentinelType;
    GuildWarsSentinelData SentinelData;

    /// <summary>
    /// True for the whole upgrade coroutine; it also blocks input through InputBlocked.
    /// </summary>
    private bool IsBusy = false;
    public override bool InputBlocked { get { return base.InputBlocked || IsBusy; } }

    public override void InitialiseMenuData( GWMenuData menuData )
    {
        InitData initData = menuData as InitData;

        if ( initData != null )
        {
            // If no InitData is passed, SentinelType keeps its previous value.
            SentinelType = initData.SentinelType;
        }
    }

    public override void OnPush()
    {
        // The subscription lasts from push to pop; OnPop removes it, so a popped menu stops
        // refreshing.
        GWGameState.Inst.OnUserDataChanged += RefreshData;
        // This must be fetched before RefreshData, which reads SentinelData.
        SentinelData = GWGameState.Inst.EconomyModel.GetSentinelData( SentinelType );
        RefreshData();
    }

    public override void OnPop()
    {
        GWGameState.Inst.OnUserDataChanged -= RefreshData;
    }

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        if ( controllerEvent.IsDPadButton )
        {
            if ( controllerEvent.Button == GameController.Buttons.DPadLeft )
            {
                DecrementValue();
                return true;
            }
            else if ( controllerEvent.Button == GameController.Buttons.DPadRight )
            {
                IncrementValue();
                return true;
            }
        }
        return base.OnControllerEvent( controllerEvent );
    }

    private void RefreshData()
    {
        CurrentSentinelLevel = GWGameState.Inst.GuildWarsData.UserGuildWarsSentinelLevels[(int)SentinelType];

        // The per-level bonus for the guild's current war rank, multiplied by the owned level.
        float currentHigherBonus = ( SentinelData.HigherBonus[GWGameState.Inst.GuildWarsData.GuildWarsRank] * CurrentSentinelLevel );

        // BonusAmount is indexed by level minus one. Level 0 also reads index 0, and the Min below
        // guards levels past the array: level 3 reads BonusAmount[2].
        int minBonusLevel = 0;
        if( CurrentSentinelLevel == 0 )
            minBonusLevel = CurrentSentinelLevel;
        else
            minBonusLevel = CurrentSentinelLevel - 1;

        CurrentSentinelLevelDisplay.SetSentinelData( SentinelType, CurrentSentinelLevel, SentinelData.BonusAmount[ Mathf.Min( minBonusLevel, SentinelData.BonusAmount.Length - 1 ) ], currentHigherBonus );

        NoBonusAvailable.enabled = CurrentSentinelLevel == 0;

        // Targets one level above the current one, capped at the gem cost table length. For
        // example, with 5 costs and level 5 owned, the target stays 5. Passing isRefresh redraws
        // even if the target is unchanged.
        SetUpgradeLevel( Mathf.Min( CurrentSentinelLevel + 1, GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost.Length ), true );

        UpgradeButton.gameObject.SetActive( CurrentSentinelLevel < GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost.Length );
    }

    private void UpdateLevelArrows( bool immediate = false )
    {
        int maxSentinelLevel = GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost.Length;
        float fadeDuration = immediate ? 0f : 0.2f;

        // Arrow 0 is hidden when no decrement is possible (target at most current + 1), and arrow
        // 1 when no increment is possible (target at the maximum). Both are hidden once the owned
        // level reaches the maximum.
        if ( CurrentSentinelLevel >= maxSentinelLevel || ( DesiredUpgradeLevel <= ( CurrentSentinelLevel + 1 ) && DesiredUpgradeLevel >= maxSentinelLevel ) )
        {
            FadeAllArrows( 0f, fadeDuration );
        }
        else if ( DesiredUpgradeLevel <= ( CurrentSentinelLevel + 1 ) )
        {
            FadeArrow( 0, 0f, fadeDuration );

            if ( DesiredUpgradeLevel < maxSentinelLevel )
            {
                FadeArrow( 1, 1f, fadeDuration );
            }
        }
        else if ( DesiredUpgradeLevel >= maxSentinelLevel )
        {
            FadeArrow( 1, 0f, fadeDuration );
            if ( DesiredUpgradeLevel > ( CurrentSentinelLevel + 1 ) )
            {
                FadeArrow( 0, 1f, fadeDuration );
            }
        }
        else
        {
            FadeAllArrows( 1f, immediate ? 0f : fadeDuration );
        }
    }

    private void FadeArrow( int arrowIndex, float targetAlpha, float duration )
    {
        if ( arrowIndex >= ChangeButtons.Length || arrowIndex < 0 )
            return;

        // Skipping arrows already at the target alpha avoids restarting their tween.
        if ( ChangeButtons[arrowIndex].alpha != targetAlpha )
        {
            iTween.Stop( ChangeButtons[arrowIndex].gameObject );
            iTween.FadeTo( ChangeButtons[arrowIndex].gameObject, targetAlpha, duration );
        }
    }

    private void FadeAllArrows(float targetAlpha, float duration )
    {
        for ( int i = 0; i < ChangeButtons.Length; i++ )
        {
            if ( ChangeButtons[i].alpha != targetAlpha )
            {
                iTween.Stop( ChangeButtons[i].gameObject );
                iTween.FadeTo( ChangeButtons[i].gameObject, targetAlpha, duration );
            }
        }
    }

    public void IncrementValue()
    {
        // Capped at BonusAmount.Length here; SetUpgradeLevel clamps again.
        SetUpgradeLevel( Mathf.Min( SentinelData.BonusAmount.Length, DesiredUpgradeLevel + 1 ), false );
    }

    public void DecrementValue()
    {
        // The floor is one level above the current level, since no smaller target is an upgrade.
        SetUpgradeLevel( Mathf.Max( CurrentSentinelLevel + 1, DesiredUpgradeLevel - 1 ), false );
    }

    public void SetUpgradeLevel( int newLevel, bool isRefresh = false )
    {
        int prevUpgradeLevel = DesiredUpgradeLevel;
        DesiredUpgradeLevel = Mathf.Clamp( newLevel, CurrentSentinelLevel, SentinelData.BonusAmount.Length );

        // don't update if we haven't actually changed target level
        if ( prevUpgradeLevel == DesiredUpgradeLevel && !isRefresh )
            return;

        UpdateLevelArrows( isRefresh );

        float newHigherBonus = ( SentinelData.HigherBonus[GWGameState.Inst.GuildWarsData.GuildWarsRank] * DesiredUpgradeLevel );

        // The index is level minus one, so DesiredUpgradeLevel has to be at least 1 when this
        // runs.
        DesiredSentinelLevelDisplay.SetSentinelData( SentinelType, DesiredUpgradeLevel, SentinelData.BonusAmount[DesiredUpgradeLevel - 1], newHigherBonus );

        if ( CurrentSentinelLevel >= GWGameState.Inst.EconomyModel.GuildWarsSentinelsGemsCost.Length )
        {
            UpgradeButton.gameObject.SetActive( false );
        }
        else
        {
            RewardType thisCurrency;
            List<GWButtonCurrency.RewardCost> costList = new List<GWButtonCurrency.RewardCost>();
            int currentCost;
            int currencyIndex = -1;
            // Adds up the cost of each step from the current level up to, but not including, the
            // target, with one entry per currency. For example, current 1 and target 3 add the
            // costs for levels 1 and 2; if both are paid in gems, a single gems entry holds their
            // total.
            for ( int i = CurrentSentinelLevel; i < DesiredUpgradeLevel; ++i )
            {
                SentinelData.GetUpgradeCostsForSentinelLevel( i, out thisCurrency, out currentCost );

                currencyIndex = costList.FindIndex( el => el.RewardType == thisCurrency );
                if ( currencyIndex < 0 )
                {
                    costList.Add( new GWButtonCurrency.RewardCost( thisCurrency, 0, currentCost ) );
                }
                else
                {
                    // The entry is read out, changed and stored back, so the list holds the new
                    // total.
                    GWButtonCurrency.RewardCost temp = costList[currencyIndex];
                    temp.RewardCostAmount += currentCost;
                    costList[currencyIndex] = temp;
                }
            }

            UpgradeButton.SetCurrencies( costList.ToArray(), true );
        }
    }

    public void TryUpgradeSentinel()
    {
        GWMenuSuperSystem.Inst.DoWithLoadingScreen( StartCoroutine( UpgradeSentinelAndUpdateGuildData() ) );
    }

    private IEnumerator UpgradeSentinelAndUpdateGuildData()
    {
        // Stops a second upgrade from starting while one is still running.
        if ( IsBusy )
            yield break;

        IsBusy = true;

        GWGuildWarsUpgradeSentinelLoader upgradeSentinelLoader = GWGuildWarsUpgradeSentinelLoader.Inst;
        // If either loader instance is missing, that step is skipped and the coroutine carries on.
        if ( upgradeSentinelLoader != null )
        {
            upgradeSentinelLoader.SentinelToUpgradeType = SentinelType;
            upgradeSentinelLoader.TargetLevel = DesiredUpgradeLevel;
            yield return upgradeSentinelLoader.Load();
        }

        GWGetGuildDataLoader getGuildDataLoader = GWGetGuildDataLoader.Inst;
        if ( getGuildDataLoader != null )
        {
            // The achievement check below reads UserGuildWarsSentinelLevels only after both loads
            // have run.
            yield return getGuildDataLoader.Load();
        }

        // If all sentinels are upgraded, award the "Sentinel Prime" achievement/trophy.
        int[] sentinelLevels = GWGameState.Inst.GuildWarsData.UserGuildWarsSentinelLevels;
        if ( sentinelLevels != null )
        {
            bool AreAllSentinelsUpgraded = true;
            for ( int i = 0; i < sentinelLevels.Length; ++i )
            {
                if ( sentinelLevels[i] <= 0 )
                    AreAllSentinelsUpgraded = false;
            }

            if ( AreAllSentinelsUpgraded )
            {
                AchievementManager.UpdateAchievementStatic( AchievementID.SENTINEL_PRIME, 1 );
                GWTrophyMgr.Inst.AwardTrophyChecked( "Sentinel Prime", true );
            }
        }

        IsBusy = false;
    }
}
