/*
 * Runs the Tower of Doom fight tab. It shows delve points, energy, counts and help for two event
 * scrolls, a delve map built from a prefab, and a rotating set of help tips. Activate opens the
 * help popup until that tutorial step is done and starts the tips; Deactivate stops them.
 * UpdateProgress refreshes counts and the map, and swaps the map with a fade when the delve's
 * unique id changes. Controller input goes to the map whenever one exists, and the tab gives the
 * map its menu as its DelveMapParent.
 */
using System.Collections;
using UnityEngine;

public class TowerOfDoomFightTab : LiveEventsFightTab, DelveMapParent
{
  public UILabel DelvePointsLabel;
  public DelveMap TowerMapPrefab;

    public UILabel HelpText;
    /// <summary>
    /// Both times are in seconds, for WaitForSeconds and the iTween fades.
    /// </summary>
    public float CycleTipDisplayTime;
    public float CycleTipFadeTime;
    public string[] CycleTips;

    public UITexture FireballScroll;
    public UITexture HeroScroll;

    public UILabel FireballName;
    public UILabel HeroName;
    public UILabel FireballCount;
    public UILabel HeroCount;

    public UILabel FireballHelp;
    public UILabel HeroHelp;

    /// <summary>
    /// Handle of the running tip loop, so a restart or Deactivate can stop it first.
    /// </summary>
    private Coroutine CycleTipCoroutine = null;
    private int CurrentCycleTipIndex = 0;

    /// <summary>
    /// Set by InitDelveMap. It stays null when there is no event data or no delve progress, and the
    /// code below checks for that.
    /// </summary>
    public DelveMap Map { get; protected set; }

    public GameObject MapHolder;

    #region Data Setup

    protected override void InitInfo()
    {
        base.InitInfo();

        // These ints are scroll ids. They key UserEventScrolls and the icon and text lookups, and
        // they fill the help key, where D2 pads 9 to "09".
        int fireballName = 9;
        int heroName = 8;

        // A scroll the user has none of is absent from the dictionary and counts as 0.
        int fireballCount = liveEventsData.UserEventScrolls.ContainsKey(fireballName) ? liveEventsData.UserEventScrolls[fireballName] : 0;
        int heroCount = liveEventsData.UserEventScrolls.ContainsKey(heroName) ? liveEventsData.UserEventScrolls[heroName] : 0;

        IconTextureHelper.SetTextureFromType(RewardType.LiveEventScroll, fireballName, FireballScroll);
        IconTextureHelper.SetTextureFromType(RewardType.LiveEventScroll, heroName, HeroScroll);

        FireballName.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventScroll, 1, fireballName);
        HeroName.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventScroll, 1, heroName);


        FireballCount.text = string.Format("x{0}", fireballCount);
        HeroCount.text = string.Format("x{0}", heroCount);

        FireballHelp.TextId(string.Format("[USE_SCROLL{0:D2}_DESCRIPTION]", fireballName));
        HeroHelp.TextId(string.Format("[USE_SCROLL{0:D2}_DESCRIPTION]", heroName));
        InitDelveMap();
    }

    protected void InitDelveMap()
    {
        if (liveEventsData == null)
            return;

        DelveDataProgress delveProgress = GWGameState.Inst.GetDelveDataProgress(liveEventsData.Id);
        if (delveProgress == null)
            return;

        string fileName = null;

        // A new map is instantiated under MapHolder and then given the delve progress and this tab
        // as its parent.
        this.Map = MapHolder.InstantiateChild(TowerMapPrefab, fileName);
        this.Map.Init(delveProgress, this);

        // Floors are 1-based in the label: battle index 0 shows floor 1.
        this.Map.DelveLevelLabel.TextId("[FLOOR_N]", liveEventsData.CurrentBattleIndex + 1);

    }

    protected override void SetupButtons()
    {
        base.SetupButtons();
        if (liveEventsData == null) return;
        // After the base setup, energy text is set from the event data.
        energyRemaining.text = HelperFunctions.LocalizeInt(liveEventsData.Energy);
    }
    #endregion

    #region Controller Support
    public override void Activate()
    {
        base.Activate();

        // The help popup opens on every activation until its tutorial step is marked complete.
        if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TowerOfDoomHelpPopup))
            GWMenuSuperSystem.Inst.LaunchTowerOfDoomHelpMenu();

        StartCyclingTips();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        if (CycleTipCoroutine != null)
            StopCoroutine(CycleTipCoroutine);
    }

    private void StartCyclingTips()
    {
        if (CycleTipCoroutine != null)
            StopCoroutine(CycleTipCoroutine);
        CycleTipCoroutine = StartCoroutine(SetupCyclingTips());
    }

    private IEnumerator SetupCyclingTips()
    {
        // With no label or no tips, the handle is cleared and the loop ends at once.
        if (HelpText == null || CycleTips == null || CycleTips.Length == 0)
        {
            CycleTipCoroutine = null;
            yield break;
        }
        UpdateFirstHelpText();
        CurrentCycleTipIndex = 0;
        HelpText.text = LocalizationMgr.Inst.GetEntry(CycleTips[CurrentCycleTipIndex]);
        // Each cycle shows a tip for CycleTipDisplayTime, fades out, moves to the next tip modulo
        // the count, then fades back in. With 3 tips the order is 0, 1, 2, 0, and one step lasts
        // the display time plus two fade times.
        while (true)
        {
            yield return new WaitForSeconds(CycleTipDisplayTime);
            iTween.FadeTo(HelpText.gameObject, iTween.Hash("alpha", 0, "time", CycleTipFadeTime));
            yield return new WaitForSeconds(CycleTipFadeTime);
            CurrentCycleTipIndex = (CurrentCycleTipIndex + 1) % CycleTips.Length;
            HelpText.text = LocalizationMgr.Inst.GetEntry(CycleTips[CurrentCycleTipIndex]);
            iTween.FadeTo(HelpText.gameObject, iTween.Hash("alpha", 1, "time", CycleTipFadeTime));
            yield return new WaitForSeconds(CycleTipFadeTime);
        }
    }
    #endregion

  protected override void UpdateProgress()
  {
    base.UpdateProgress();

    if (liveEventsData == null) return;

    DelvePointsLabel.text = HelperFunctions.LocalizeInt(liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore));
    // The label is cleared on each update, so the checks below decide whether tips restart.
    HelpText.text = string.Empty;

    // The same scroll ids 9 and 8 as in InitInfo.
    int fireballCount = liveEventsData.UserEventScrolls.ContainsKey(9) ? liveEventsData.UserEventScrolls[9] : 0;
    int heroCount = liveEventsData.UserEventScrolls.ContainsKey(8) ? liveEventsData.UserEventScrolls[8] : 0;

    FireballCount.text = string.Format("x{0}", fireballCount);
    HeroCount.text = string.Format("x{0}", heroCount);

    // update map data
    DelveDataProgress delveProgress = GWGameState.Inst.GetDelveDataProgress(liveEventsData.Id);
    if (Map == null || delveProgress == null)
      return;
    // A different unique id means a different delve, so the map is swapped with a fade. The swap
    // runs on GWGameState rather than this tab, so Deactivate's StopCoroutine does not end it.
    if (Map.DelveProgress.UniqueId != delveProgress.UniqueId)
      GWGameState.Inst.StartCoroutine(SwapDelveMap(delveProgress));
    else
      Map.RefreshMapData(delveProgress);

    // Set right away. The swap sets it again once the new data is in.
    this.Map.DelveLevelLabel.TextId("[FLOOR_N]", liveEventsData.CurrentBattleIndex + 1);

    // When the label holds text, only the first-tip hook runs. Otherwise the tips restart, but
    // only while the tab is active and enabled.
    if (HelpText != null && HelpText.text != string.Empty)
    {
      UpdateFirstHelpText();
    }
    else if (isActiveAndEnabled)
    {
      StartCyclingTips();
    }
    // else not active, will start on activate
  }

  private IEnumerator SwapDelveMap(DelveDataProgress delveProgress)
  {
    // Waits one frame at a time until this tab's menu is the top menu, so the fade is seen.
    while (Menu.MenuSystem.GetTopMenu() != Menu)
      yield return null;

    UIWidget mapWidget = Map.MapArea;

    // Fades out over 0.25 s, swaps the data while hidden, then fades back in over 0.5 s.
    yield return mapWidget.FadeWidget(mapWidget.alpha, 0, 0.25f);

    Map.RefreshMapData(delveProgress);
    this.Map.DelveLevelLabel.TextId("[FLOOR_N]", liveEventsData.CurrentBattleIndex + 1);

    yield return mapWidget.FadeWidget(mapWidget.alpha, 1, 0.5f);
  }

  private void UpdateFirstHelpText()
  {
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // When a map exists it takes every controller event, and the base tab sees none.
    if (this.Map != null)
    {
      return this.Map.OnControllerEvent(controllerEvent);
    }
    return base.OnControllerEvent(controllerEvent);
  }

  GWMenu DelveMapParent.GetParentMenu()
  {
    return Menu;
  }
}
