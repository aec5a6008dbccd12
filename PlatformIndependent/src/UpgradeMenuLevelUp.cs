using System.Collections;
using UnityEngine;

/// <summary>
/// Popup that levels a troop up with souls: the player picks the target level, sees the soul cost,
/// and submits. The level-up screen then shows the stats before and after.
/// </summary>
public class UpgradeMenuLevelUp : UpgradeMenuPopup
{
    public UILabel CurrentLevelLabel;
    public UILabel TargetLevelLabel;
    public UILabel CostLabel;
    public GWButton SubmitButton;

    /// <summary>
    /// Always above the troop's level and at most its maximum.
    /// </summary>
    protected int TargetLevel;

    protected int CurrentLevel
    {
        get { return Troop.GetHeroClassLevel(); }
    }

    protected int SoulCost
    {
        get { return Hero.GetSoulsToLevelUp(Troop, CurrentLevel, TargetLevel); }
    }

    protected override void RefreshData()
    {
        base.RefreshData();
        SetTargetLevel(TargetLevel);
    }

    /// <summary>
    /// Connected to the buttons that step the target level.
    /// </summary>
    public void IncreaseTargetLevel()
    {
        SetTargetLevel(TargetLevel + 1);
    }

    public void DecreaseTargetLevel()
    {
        SetTargetLevel(TargetLevel - 1);
    }

    protected void SetTargetLevel(int targetLevel)
    {
        TargetLevel = Mathf.Clamp(targetLevel, CurrentLevel + 1, Mathf.Max(CurrentLevel + 1, Troop.GetMaxLevel()));

        int cost = SoulCost;
        CurrentLevelLabel.text = HelperFunctions.LocalizeInt(CurrentLevel);
        TargetLevelLabel.text = HelperFunctions.LocalizeInt(TargetLevel);
        CostLabel.text = HelperFunctions.LocalizeInt(cost);
        SubmitButton.Disabled = Troop.IsMaxLevel() || UserData.Souls < cost;
    }

    /// <summary>
    /// Connected to the submit button.
    /// </summary>
    public void SubmitLevelUp()
    {
        if (IsBusy || SubmitButton.Disabled)
        {
            return;
        }

        // Runs on the upgrade menu, so the request keeps going when this popup closes.
        MainUpgradeMenu.StartCoroutine(LevelUpAsync(TargetLevel, SoulCost));
    }

    private IEnumerator LevelUpAsync(int targetLevel, int cost)
    {
        IsBusy = true;

        GWTroopDataProgress troop = Troop;
        LevelUpMenu.StatGroup oldStats = troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((troop as GWHeroDataProgress).ClassData, troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(troop);
        yield return LaunchConnectingMenu(troop.LevelUp(targetLevel, cost), "[LEVELLING_UP]", ActionEffect != null);
        // The reply's user data holds new troop objects; a hero class reads its progress from the user data.
        if (!troop.IsHero)
            troop = UserData.GetTroopProgress(troop.GetTroopId());
        LevelUpMenu.StatGroup newStats = troop.IsHero ? LevelUpMenu.GetStatGroupFromClassLevel((troop as GWHeroDataProgress).ClassData, troop.GetHeroClassLevel()) : LevelUpMenu.GetStatGroupFromTroopProgress(troop);

        IsBusy = false;
        CloseMenu();
        GWMenuSuperSystem.Inst.LaunchLevelUp(oldStats, newStats, false, false, false, troop.GetHeroClassLevel());
    }

    /// <summary>
    /// D-pad left and right step the target level; nothing else is taken while the level-up runs.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (IsBusy || InputBlocked)
        {
            return true;
        }

        if (controllerEvent.IsPressedEvent)
        {
            if (controllerEvent.Button == GameController.Buttons.DPadLeft)
            {
                DecreaseTargetLevel();
                return true;
            }
            if (controllerEvent.Button == GameController.Buttons.DPadRight)
            {
                IncreaseTargetLevel();
                return true;
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }
}
