using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildMenuTabRoster : GuildMenuTab
{
  //Constants
  public GuildRosterEntry GuildRosterEntryPrefab;
  public GuildPermissionsMenu GuildPermissionsMenuPrefab;
  public GWButtonScrollingList RosterListParent;
  public GWSizer ListSizer;
  
  //Sorting List
  public float SortingListTransitionTime = 0.50f;
  public GameObject SortingListButton;
  public GameObject SortingListObject;
  public GWMenuElement SelectedSortingListButton;     //Used to remember which sorting button as selected while the list is open
  public GameObject SortListBlocker;
  public UIPanel ScrollPanel;

  //Locals
  private bool IsBusy = false;
  private List<GuildRosterEntry> GuildRoster = new List<GuildRosterEntry>();
  private List<UserGuildResponseUsers> SortedMemberList = new List<UserGuildResponseUsers>();
  private bool SortingListActive = false;
  private GWMenuElement SelectedRosterElement = null;

  //Keeps track of the last sort action for when members are kicked or leave, and the list needs to be re-populated
  private System.Action LastSortingMethod = null;

  /// <summary>
  /// Sort types for the filter menu. NOTE: These need to be in the order that they are displayed in sorting list!
  /// </summary>
  public enum SortOrders
  {
    Name = 0,
    Rank,
    Level,
    Gold,
    Seal,
    Trophy,
    LastActive,
    NumSortOrders
  }

  /// <summary>
  /// Sort by weekly or total.
  /// </summary>
  public enum SortTimeframe
  {
    Weekly = 0,
    Total
  }

  /// <summary>
  /// Sort order
  /// </summary>
  public enum SortDirection
  {
    Decending = 0,
    Ascending,
    NumSortDirection
  }

  [System.Serializable]
  public class FilterData
  {
  }

  public GuildRosterSortMenu FilterMenuPrefab;
  public UILabel FooterText;

  public UILabel WeeklyTargetText;

  private float SortingListOffScreenYPos;
  private float SortingListOnScreenYPos;
  public override void Init(GWMenuElement parent)
  {
    LastSortingMethod = null;
    base.Init(parent);
  }

  public override void RefreshData()
  {
    base.RefreshData();

    GuildRosterEntry lastSelectedElement = Menu.SelectedElement != null ?
    Menu.SelectedElement.GetComponent<GuildRosterEntry>() : null;

    // Save the name code of the currently selected member, if any
    string tempSelectedMemberNameCode = lastSelectedElement != null ? lastSelectedElement.GuildUserData.NameCode : string.Empty;

    //Redo all of the player entries.
    SortedMemberList.Clear();
    SortedMemberList.TrimExcess();

    // Copies the member references so sorting reorders this list only, never
    // GWGameState.Inst.GuildData.Users itself.
    SortedMemberList.AddRange(GWGameState.Inst.GuildData.Users);

    //if this is the first time refreshing, sort by rank (because its the default sort), else sort by the last used filter
    if (LastSortingMethod != null)
    {
      LastSortingMethod();
    }
    else
    {
      // SortByRank also rebuilds GuildRoster through RefreshList, so the roster exists before the
      // selection search below runs.
      SortByRank(true);
    }

    //iterate through the entire guild roll, and find the entry with the matching saved name code, set that as the selected
    // entry in case the order of the entries has changed since the last sorting
    for (int i = 0; i < GuildRoster.Count; i++)
    {
      if (GuildRoster[i].GuildUserData.NameCode == tempSelectedMemberNameCode)
      {
        Menu.SelectedElement = GuildRoster[i];
        break;
      }
    }

    // Keeps the scrolling roster drawn one layer above the guild menu panel.
    ScrollPanel.depth = GuildMenu.GetComponent<UIPanel>().depth + 1;

    string goldText = LocalizationMgr.GetText("[GOLD_GAINED]", HelperFunctions.LocalizeInt(GuildData.WeeklyGoldRequirement));
    // The singular key is used only when the requirement is exactly 1; 0 and anything above 1 use
    // the plural.
    string sealText = LocalizationMgr.GetText(GuildData.WeeklySealRequirement == 1 ? "[SEAL_GAINED]" : "[SEALS_GAINED]", HelperFunctions.LocalizeInt(GuildData.WeeklySealRequirement));
    string trophyText = LocalizationMgr.GetText(GuildData.WeeklyTrophyRequirement == 1 ? "[TROPHY_GAINED]" : "[TROPHY_GAINED_PLURAL]",
      HelperFunctions.LocalizeInt(GuildData.WeeklyTrophyRequirement));

    WeeklyTargetText.TextId("[SUGGESTED_WEEKLY_TARGETS]", goldText, sealText, trophyText);

    int numGifts = GWGameState.Inst.UserData.GetGiftCount(GiftType.GuildBase);
    // With no gifts the footer asks the player to gain some; with at least one it offers giving
    // them.
    FooterText.TextId(numGifts > 0 ? "[GIVE_GIFT_GUILD_ROSTER_FOOTER]" : "[GAIN_GIFT_GUILD_ROSTER_FOOTER]",
      HelperFunctions.LocalizeInt(numGifts));
  }

  public override void OnEnter()
  {
    base.OnEnter();
    Menu.SelectedElement = RosterListParent.GetEntry(0);
  }

  public override void Activate()
  {
    base.Activate();
    // The roster is built only on the first activation; later activations just reselect the top
    // entry.
    if (GuildRoster.Count == 0)
    {
      RefreshList();
    }
    else
    {
      Menu.SelectedElement = RosterListParent.GetEntry(0);
    }
  }

  /// <summary>
  /// Shows the filter menu
  /// </summary>
  public void ShowFilterMenu()
  {
    StartCoroutine(ShowFilterMenuCoroutine());
  }

  IEnumerator ShowFilterMenuCoroutine()
  {
    // Blocks all controller input until the pushed filter menu's coroutine completes.
    IsBusy = true;
    yield return GuildMenu.MenuSystem.PushMenu(FilterMenuPrefab, null, false, false, new GuildRosterSortMenu.InitData(this));
    IsBusy = false;
  }

  private void SetupSortingList()
  { 
    Vector3 menuPos = SortingListObject.transform.localPosition;
    menuPos.y = SortingListOffScreenYPos;
    SortingListObject.transform.localPosition = menuPos;
    SortingListActive = false;
    SortListBlocker.SetActive(false);
    IsBusy = false;
  }

  public override void Deactivate()
  {
    base.Deactivate();
    if (IsBusy)
    {
      // Stops a sorting list tween that would otherwise keep moving while the tab is hidden.
      iTween.Stop(gameObject);
    }
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // While a transition or the filter menu is running, every event is swallowed.
    if (IsBusy)
      return true;

    if (SortingListActive)
    {
      if (controllerEvent.IsBackButton || controllerEvent.Button == GameController.Buttons.West)
      {
        return true;            //Disable back button while sorting list is up
      }
      else if (controllerEvent.IsConfirmButton || controllerEvent.IsDPadButton)
      {
        return base.OnControllerEvent(controllerEvent);
      }
    }
    else  //Roster events
    {
      if (controllerEvent.Button == GameController.Buttons.North)
      {
        LaunchGuildPermissions();
        return true;
      }
      else if (controllerEvent.Button == GameController.Buttons.West)
      {
        ShowFilterMenu();
        return true;
      }
      else
      {
        return base.OnControllerEvent(controllerEvent);
      }
    }
    // Any other button while the sorting list is up is ignored and reported as unhandled.
    return false;
  }

  /// <summary>
  /// When a user gets kicked, remove them from the roster
  /// </summary>
  public void OnUserKicked()
  {
    // The member list is reloaded from the guild data and re-sorted with the last used sort, then the top entry is selected if any remain.
    SortedMemberList.Clear();
    SortedMemberList.AddRange(GWGameState.Inst.GuildData.Users);
    if (LastSortingMethod != null)
      LastSortingMethod();
    else
      SortByRank(true);
    if (GuildRoster.Count > 0)
    {
      Menu.SelectedElement = GuildRoster[0];
    }
  }

  private void ClearRoster()
  {
    GuildRoster.Clear();
    RosterListParent.ClearEntries();
    ListSizer.ClearSizingList();
  }

  private void PopulateRosterEntries()
  {
    // Go through the sortable guild data and create a roster entry for each
    float periodicHeight = -1;
    bool isFirst = true;

    //Clear the selected element since we are repopulating 
    SelectedRosterElement = null;

    // Get a reference to the DragScroll panel so that we can set it on each roster entry
    UIDragScrollView dragScrollView = RosterListParent.GetComponent<UIDragScrollView>();

    for (int i = 0; i < SortedMemberList.Count; ++i)
    {
      UserGuildResponseUsers member = SortedMemberList[i];

      // Create the entry
      GuildRosterEntry entry = GameObject.Instantiate(GuildRosterEntryPrefab) as GuildRosterEntry;
      entry.Init(Menu);
      entry.ParentDragScrollView = dragScrollView;

      GuildRoster.Add(entry);

      // The list parent resets entry data when adding, so ParentRoster must be assigned after this
      // call.
      RosterListParent.AddNewEntry(entry, true, true, true);

      // Must be set after list parent due to resetting other information.
      entry.ParentRoster = this;

      entry.PopulateMemberData(member, GuildData);

      //Calculate the distance between entries so that they match
      periodicHeight = isFirst ? HelperFunctions.CalculateHeightInterval(entry.Background, 20, true) : periodicHeight;
      isFirst = false;
      Vector3 entryLocation = entry.transform.localPosition;
      entryLocation.x = 0;
      // Row i sits at y = -i * height; with a height of 60, the fourth row (i = 3) is at -180.
      entry.transform.localPosition = -new Vector3(0, i * periodicHeight, 0);
    }

    // Set the shown entry index to the top one so that we are not left looking at the bottom of the list
    int oldOnscreenTarget = RosterListParent.OnscreenElementCount;
    // Shrinking the visible count to 1 makes KeepShownEntryOnscreen scroll so entry 0 is at the
    // top; the real count is restored afterwards.
    RosterListParent.OnscreenElementCount = 1;
    RosterListParent.SetShownEntryIndex(0);
    RosterListParent.KeepShownEntryOnscreen();
    RosterListParent.OnscreenElementCount = oldOnscreenTarget;
  }

  /// <summary>
  /// Animates the sorting list on screen.
  /// </summary>
  /// <returns>The sorting list.</returns>
  IEnumerator ShowSortingList()
  {
    IsBusy = true;
    iTween.Stop(gameObject);
    iTween.MoveTo(SortingListObject, iTween.Hash("y", SortingListOnScreenYPos, "islocal", true, "time", SortingListTransitionTime, "easetype", iTween.EaseType.easeOutCubic));
    yield return new WaitForSeconds(SortingListTransitionTime);

    // Remembers the roster selection so HideSortingList can give it back when the list closes.
    SelectedRosterElement = Menu.SelectedElement;
    Menu.SelectedElement = SelectedSortingListButton;
    
    SortingListActive = true;
    SortListBlocker.SetActive(SortingListActive);
    IsBusy = false;
  }

  /// <summary>
  /// Animates the sorting list off screen.
  /// </summary>
  /// <returns>The sorting list.</returns>
  /// <param name="saveSelection">If set to <c>true</c> save selection.</param>
  IEnumerator HideSortingList(bool saveSelection)
  {
    IsBusy = true;
    iTween.Stop(gameObject);
    iTween.MoveTo(SortingListObject, iTween.Hash("y", SortingListOffScreenYPos, "islocal", true, "time", SortingListTransitionTime, "easetype", iTween.EaseType.easeInCubic));
    yield return new WaitForSeconds(SortingListTransitionTime);

    if (saveSelection)
    {
      SelectedSortingListButton = Menu.SelectedElement;
    }

    //Restore the roster entry selection before the sorting list came up
    Menu.SelectedElement = SelectedRosterElement != null ? SelectedRosterElement : RosterListParent.GetEntry(0);
    SelectedRosterElement = null;

    SortingListActive = false;
    SortListBlocker.SetActive(SortingListActive);
    IsBusy = false;
  }
  
  public void ToggleSortingList()
  {
  }

  /// <summary>
  /// Launches the guild permissions menu.
  /// </summary>
  public void LaunchGuildPermissions()
  {
    SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);
    Menu.MenuSystem.PushMenu(GuildPermissionsMenuPrefab);
  }

  private void RefreshList()
  {
    ClearRoster();
    PopulateRosterEntries();
  }

  /// <summary>
  /// Sorts the list of players by name
  /// </summary>
  public void SortByName(bool ascending)
  {
    LastSortingMethod = () => SortByName(ascending);
    // List.Sort is not stable, so members with equal keys may swap places between sorts.
    if (ascending)
      SortedMemberList.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
    else
      SortedMemberList.Sort((a, b) => { return -a.Name.CompareTo(b.Name); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by weekly gold
  /// </summary>
  public void SortByGoldWeekly(bool ascending)
  {
    LastSortingMethod = () => SortByGoldWeekly(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildGoldContributedWeekly.CompareTo(b.GuildGoldContributedWeekly); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildGoldContributedWeekly.CompareTo(b.GuildGoldContributedWeekly); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by total gold
  /// </summary>
  public void SortByGoldTotal(bool ascending)
  {
    LastSortingMethod = () => SortByGoldTotal(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildGoldContributedTotal.CompareTo(b.GuildGoldContributedTotal); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildGoldContributedTotal.CompareTo(b.GuildGoldContributedTotal); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by weekly seals
  /// </summary>
  public void SortBySealsWeekly(bool ascending)
  {
    LastSortingMethod = () => SortBySealsWeekly(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildSealsWeekly.CompareTo(b.GuildSealsWeekly); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildSealsWeekly.CompareTo(b.GuildSealsWeekly); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by total seals
  /// </summary>
  public void SortBySealsTotal(bool ascending)
  {
    LastSortingMethod = () => SortBySealsTotal(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildSealsTotal.CompareTo(b.GuildSealsTotal); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildSealsTotal.CompareTo(b.GuildSealsTotal); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by weekly trophies
  /// </summary>
  public void SortByTrophiesWeekly(bool ascending)
  {
    LastSortingMethod = () => SortByTrophiesWeekly(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildTrophiesWeekly.CompareTo(b.GuildTrophiesWeekly); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildTrophiesWeekly.CompareTo(b.GuildTrophiesWeekly); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by total trophies
  /// </summary>
  public void SortByTrophiesTotal(bool ascending)
  {
    LastSortingMethod = () => SortByTrophiesTotal(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.GuildTrophiesTotal.CompareTo(b.GuildTrophiesTotal); });
    else
      SortedMemberList.Sort((a, b) => { return a.GuildTrophiesTotal.CompareTo(b.GuildTrophiesTotal); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by last activity
  /// </summary>
  public void SortByLastActivity(bool ascending)
  {
    LastSortingMethod = () => SortByLastActivity(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.LastHeroDataSave.CompareTo(b.LastHeroDataSave); });
    else
      SortedMemberList.Sort((a, b) => { return a.LastHeroDataSave.CompareTo(b.LastHeroDataSave); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by level
  /// </summary>
  public void SortByLevel(bool ascending)
  {
    LastSortingMethod = () => SortByLevel(ascending);
    if (ascending)
      SortedMemberList.Sort((a, b) => { return -a.Level.CompareTo(b.Level); });
    else
      SortedMemberList.Sort((a, b) => { return a.Level.CompareTo(b.Level); });

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Sorts the list of players by guild rank, then level, then name
  /// </summary>
  public void SortByRank(bool ascending)
  {
    LastSortingMethod = () => SortByRank(ascending);
    if (ascending)
      SortedMemberList.Sort(CompareMembersByGuildRankThenLevelThenName);
    else
      SortedMemberList.Sort(ReverseCompareMembersByGuildRankThenLevelThenName);

    RefreshList();

    if (SortingListActive)
    {
      StartCoroutine(HideSortingList(true));
    }
  }

  /// <summary>
  /// Orders by rank ascending, then higher level first, then name ascending.
  /// </summary>
  public static int CompareMembersByGuildRankThenLevelThenName(UserGuildResponseUsers a, UserGuildResponseUsers b)
  {
    if (a.GuildRank != b.GuildRank)
    {
      return a.GuildRank.CompareTo(b.GuildRank);
    }
    else if (a.Level != b.Level)
    {
      return b.Level.CompareTo(a.Level);
    }
    else
    {
      return a.Name.CompareTo(b.Name);
    }
  }

  /// <summary>
  /// Only the rank comparison is flipped; the level and name tie-breaks keep the same direction as
  /// the ascending comparer.
  /// </summary>
  public static int ReverseCompareMembersByGuildRankThenLevelThenName(UserGuildResponseUsers a, UserGuildResponseUsers b)
  {
    if (a.GuildRank != b.GuildRank)
    {
      return -a.GuildRank.CompareTo(b.GuildRank);
    }
    else if (a.Level != b.Level)
    {
      return b.Level.CompareTo(a.Level);
    }
    else
    {
      return a.Name.CompareTo(b.Name);
    }
  }
}
