/*
 * Runs a three-tab treasure hoard menu (Upgrade, Hoard, Quality), where each enum value is also
 * that tab's index. It holds TargetLevel and TargetQuality for its tabs to read; the Quality tab
 * copies TargetQuality when it activates. It blocks input while the Hoard tab is busy and keeps
 * the selected treasure card's highlight in step with the selection. On push, it closes itself if
 * the current kingdom has no kingdom data, and a left stick click opens the help page.
 */
using UnityEngine;

public class FactionTreasureHoardMenu : GWTabPanelMenu
{
  public enum FactionTreasureTabs
  {
    Upgrade = 0,
    Hoard = 1,
    Quality = 2,
    Count = 3
  }

  public FactionTreasureTabs ActiveTab;
  public FactionTreasureTabs InitialTab;
  /// <summary>
  /// A value of -1 means no target is set, and the Quality tab then falls back to the current hoard
  /// quality for any negative value.
  /// </summary>
  public int TargetLevel = -1;
  public int TargetQuality = -1;

  public override int ActiveTabIndex
  {
    get
    {
      return (int)ActiveTab;
    }
    set
    {
      ActiveTab = (FactionTreasureTabs)value;
    }
  }

  public override int InitialTabIndex
  {
    get
    {
      return (int)InitialTab;
    }
    set
    {
      InitialTab = (FactionTreasureTabs)value;
    }
  }

  public override bool InputBlocked
  {
    get
    {
      FactionTreasureHoardHoardTab hoardTab = ActivePanel as FactionTreasureHoardHoardTab;
      // Only the Hoard tab can add a block, and only while it is the active panel and reports
      // busy; other tabs use the base rule alone.
      return base.InputBlocked || (hoardTab != null && hoardTab.IsBusy);
    }
  }

  public override GWMenuElement SelectedElement
  {
    get
    {
      return base.SelectedElement;
    }
    set
    {
      // The getter is read before base is assigned, so this gets the old selection and unmarks it
      // first, which leaves at most one card showing its help icon.
      FactionTreasureHoardTreasure prevTreasure = SelectedElement as FactionTreasureHoardTreasure;
      if (prevTreasure != null)
      {
        prevTreasure.SetSelected(false);
      }

      base.SelectedElement = value;

      FactionTreasureHoardTreasure newTreasure = value as FactionTreasureHoardTreasure;
      if (newTreasure != null)
      {
        newTreasure.SetSelected(true);
      }
    }
  }

  public override void OnPush()
  {
    GWUserData userData = GWGameState.Inst.UserData;
    KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(userData.CurrentKingdomId);
    // With no kingdom data the menu closes and base.OnPush is skipped entirely.
    if (kingdomData == null)
    {
      CloseMenu();
      return;
    }
    base.OnPush();
  }

  public void ShowHelp()
  {
    GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("treasure_hoard"), null);
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
    {
      ShowHelp();
      return true;
    }

    return base.OnControllerEvent(controllerEvent);
  }
}
