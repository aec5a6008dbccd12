/*
 * Keeps a stack of menu instances as children of this object and changes it through coroutines.
 * PushMenuAsync, PopActiveMenuAsync, RemoveMenuAsync and PopToMenuIndexAsync first wait for
 * Transitioning to clear, then hold it while they run, so their stack changes do not overlap, and
 * controller input is swallowed meanwhile. A push exits the old top, optionally downloads assets
 * and runs loaders behind a loading screen, clones the menu, gives it a panel depth by stack
 * position, initialises it and plays its push transition, then hides whatever a full-screen menu
 * covers. Pops reverse this: they re-activate covered menus and select the new top only after the
 * pop transition ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWMenuSystem : GWMenuElement
{
  /// <summary>
  /// Only Primary skips the initial push in Init, drives the world map's visibility and opens
  /// settings or chat from Start and Select; Chat drops input while chat is inactive.
  /// </summary>
  public GWMenuSystem.MenuSystemTypes MenuSystemType;
  public UIAtlas DefaultAtlas;
  public GWMenu InitialMenu;
  public string NavSound;
  public string ButtonDownSound;
  public string ButtonUpSound;
  /// <summary>
  /// A menu's panel depth is its 1-based stack position times DepthSpacing plus BaseDepth; with
  /// BaseDepth 10 and spacing 1, the third menu gets 13.
  /// </summary>
  public int DepthSpacing = 1;
  public int BaseDepth;
  /// <summary>
  /// Also governs closing the tutorial on pops, except in the overlay and loading menu systems.
  /// </summary>
  public bool CloseTutorialMenuOnNewMenuPush = true;
  /// <summary>
  /// Used only by PopToMenuIndexAsync when the destination is a WorldMap: this one animates the
  /// leaving top menu's panel, and BottomMenuPopToBottomTransition animates the destination's
  /// panel, both at once.
  /// </summary>
  public GWMenuTransition TopMenuPopToBottomTransition;
  public GWMenuTransition BottomMenuPopToBottomTransition;
  
  public static bool DisableSettingsMenu { get; set; }
  public static bool DisableChatMenu { get; set; }

  /// <summary>
  /// Index 0 is the bottom menu and the last entry is the active top menu.
  /// </summary>
  public List<GWMenu> MenuStack { get; private set; }

  public bool Transitioning { get; private set; }

  public override void Init(GWMenuElement parent)
  {
    base.Init(parent);
    
    // Menus placed under this object in the scene are destroyed so that the stack only ever holds
    // instances it created itself.
    GWMenu[] menus = gameObject.GetComponentsInChildren<GWMenu>();
    for (int i = 0; i < menus.Length; i++)
      Object.Destroy(menus[i].gameObject);
    
    this.MenuStack = new List<GWMenu>();
    // A Primary system starts empty; every other type shows InitialMenu at once, with no
    // transition callback and no data.
    if (this.MenuSystemType != GWMenuSystem.MenuSystemTypes.Primary)
      this.PushMenu(this.InitialMenu, (GWMenuSystem.OnPushMenuDelegate) null, false, false, (GWMenuData) null);
  }
  
  void Awake()
  {
    Init(null);
  }

  /// <summary>
  /// Takes the menu off the stack and destroys it straight away, without OnExit, OnPop or any
  /// transition.
  /// </summary>
  public void DestroyMenu(GWMenu menu)
  {
    this.MenuStack.Remove(menu);
    menu.gameObject.SafeDestroy();
  }

  /// <summary>
  /// cutToMenu, or asAnimatedMenu false, shows the menu at once, without its push transition; replaceCurrent
  /// takes the top menu off the stack for it; setInUse false leaves it unselected. initData and init are
  /// menuData under the names some callers give it.
  /// </summary>
  public Coroutine PushMenu(GWMenu newMenu, OnPushMenuDelegate onPushMenuDelegate = null, bool hideImmediately = false, bool useExistingMenu = false, GWMenuData menuData = null,
    bool cutToMenu = false, bool replaceCurrent = false, bool setInUse = true, bool asAnimatedMenu = true, GWMenuData initData = null, GWMenuData init = null)
  {
    // The replaced menu is destroyed right away, before the queued push waits out a running
    // transition.
    if (replaceCurrent && MenuStack.Count > 0)
      DestroyMenu(MenuStack[MenuStack.Count - 1]);
    // The original callback is copied so that the wrapper assigned below calls it, rather than
    // calling itself through the reassigned parameter.
    OnPushMenuDelegate onPush = onPushMenuDelegate;
    // A wrapper is needed only when some option has to be applied after the menu is created but
    // before OnEnter and the push transition run.
    if (cutToMenu || !setInUse || !asAnimatedMenu)
    {
      onPushMenuDelegate = delegate(GWMenu menu)
      {
        if (cutToMenu || !asAnimatedMenu)
          menu.PushTransition = null;
        menu.Selected = setInUse;
        if (onPush != null)
          onPush(menu);
      };
    }
    // The first non-null of the three data arguments wins, checked in that order.
    menuData = menuData ?? initData ?? init;
    return StartCoroutine(PushMenuAsync(newMenu, onPushMenuDelegate, hideImmediately, useExistingMenu, menuData));
  }

  /// <summary>
  /// PushMenu with the menu's type and its data's type named.
  /// </summary>
  public Coroutine PushMenu<TMenu, TData>(GWMenu newMenu, OnPushMenuDelegate onPushMenuDelegate, bool hideImmediately, bool useExistingMenu, GWMenuData menuData) where TMenu : GWMenu where TData : GWMenuData
  {
    return PushMenu(newMenu, onPushMenuDelegate, hideImmediately, useExistingMenu, menuData);
  }

  /// <summary>
  /// A push as a navigation: not forward, the menu shows at once, without its push transition; reversePop
  /// plays its push transition again when it is popped; parentElement, when given, is its parent element.
  /// </summary>
  public Coroutine PushMenu(GWMenu menu, bool forward, bool reversePop, GWMenuElement parentElement, GWMenuData menuData)
  {
    // The callback runs after OnPush and before OnEnter, so clearing PushTransition here skips the
    // animation, and copying it into PopTransition plays the same animation again on pop.
    return PushMenu(menu, delegate(GWMenu pushed)
    {
      if (parentElement != null)
        pushed.Init(parentElement);
      if (reversePop)
        pushed.PopTransition = pushed.PushTransition;
      if (!forward)
        pushed.PushTransition = null;
    }, false, false, menuData);
  }

  private IEnumerator PushMenuAsync(GWMenu newMenu, OnPushMenuDelegate onPushMenuDelegate, bool hideImmediately, bool useExistingMenu, GWMenuData menuData)
  {
    // Waits for any running push or pop to finish before this one claims Transitioning.
    while (this.Transitioning)
      yield return null;
    
    this.Transitioning = true;
    
    // A tutorial step on top of this stack is taken from under the new menu once it is pushed, so the
    // menu beneath the step is not entered again (and its state reset) just before it is covered.
    if (CloseTutorialMenuOnNewMenuPush) GWMenuSuperSystem.Inst.CloseTutorial(false);

    // the send protonum selector need set the background and have the asset preloaded on the selector screen.
    if (newMenu != null && newMenu.GetComponent<SetKingdomBackdrop>() != null)
    {
      // now that a kingdom backdrop can be setup ahead of time, we have to force the sync so that the kingdomData is available
      SetKingdomBackdrop kingdomBackdrop = newMenu.GetComponent<SetKingdomBackdrop>();
      // The id is refreshed before it is read so that the kingdom data lookup uses the current
      // kingdom.
      kingdomBackdrop.RefreshKingdomId();

      KingdomData kData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomBackdrop.KingdomId);
      // The loading screen appears only when the backdrop's bundle, named FileBase plus
      // ".unity3d", still has to be downloaded.
      if (kData != null && GWAssetManager.Inst.AssetNeedsDownloading(kData.FileBase + ".unity3d", true))
      {
        GWMenuSuperSystem.Inst.PushLoadingScreen();
        yield return GWAssetManager.Inst.LoadAssetBundle(kData.FileBase + ".unity3d", true, false, null, true, true);
        GWMenuSuperSystem.Inst.PopLoadingScreen();
      }
    }
    
    if (this.MenuStack.Count > 0)
    {
      // The outgoing top is exited and deselected, but it stays active unless a full-screen push
      // below hides it.
      GWMenu topMenu = this.MenuStack[this.MenuStack.Count - 1];
      topMenu.OnExit();
      topMenu.Selected = false;
      // When a pop-over is covered by a menu that is not a pop-over, the menu under the pop-over
      // is hidden as well; a null newMenu never hides it.
      if (topMenu.PushType == GWMenu.ePushType.PopOver &&
          MenuStack.Count > 1 &&
          MenuStack[MenuStack.Count - 2].gameObject.activeSelf &&
          (newMenu != null && newMenu.PushType != GWMenu.ePushType.PopOver))
        this.MenuStack[this.MenuStack.Count - 2].gameObject.SetActive(false);
      // A DestroyOnPush menu leaves the stack before the new menu is added, so the new menu takes
      // its position and depth.
      if (topMenu.DestroyOnPush)
        this.DestroyMenu(topMenu);
    }
    
    LoadingMenu loadingMenu = null;
    // Both loader lists are resolved into one list, and that list is loaded only if it ends up
    // non-empty.
    if (newMenu != null && (newMenu.RequiredOnceLoaders.Count > 0 || newMenu.RequiredEveryLoaders.Count > 0))
    {
      List<GWLoader> loaders = new List<GWLoader>();
      loaders.AddRange(GWLoaderMgr.Inst.GetLoadersFromNames(newMenu.RequiredOnceLoaders, true, true));
      loaders.AddRange(GWLoaderMgr.Inst.GetLoadersFromNames(newMenu.RequiredEveryLoaders, true, false));
      if (loaders.Count > 0)
      {
        LoadingMenu LoadingMenuPrefab = newMenu.LoadingMenu as LoadingMenu;
        if (LoadingMenuPrefab == null)
          LoadingMenuPrefab = GWMenuSuperSystem.Inst.DefaultLoadingMenuPrefab;
        // The menu's own loading prefab is used, or the default one; it is pushed only if no menu
        // with the prefab's name is already on the loading system.
        if (LoadingMenuPrefab != null && GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByName(LoadingMenuPrefab.name) == null)
        {
          // The push is awaited so that GetTopMenu returns the new loading menu rather than the
          // one beneath it.
          yield return GWMenuSuperSystem.Inst.LoadingMenuSystem.PushMenu(LoadingMenuPrefab);
          loadingMenu = GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() as LoadingMenu;
          loadingMenu.AddLoaders(GWLoaderMgr.Inst.GetLoadersFromNames(newMenu.RequiredOnceLoaders, true, true));
          loadingMenu.AddLoaders(GWLoaderMgr.Inst.GetLoadersFromNames(newMenu.RequiredEveryLoaders, true, false));
        }
        
        // A menu that handles its loaders manually runs them in its own coroutine on the game
        // state instead of the shared loader.
        if (newMenu.HandleLoadersManually)
          yield return GWGameState.Inst.StartCoroutine(newMenu.HandleManualLoaders(loaders));
        else
          yield return GWGameState.Inst.Loaders.Load(loaders);
      }
    }
    
    if (newMenu != null)
    {
      if (useExistingMenu)
      {
        // An existing instance is reparented and renamed with the stack count as prefix; with two
        // menus below, "Shop" becomes "2_Shop".
        newMenu.transform.parent = gameObject.transform;
        newMenu.name = string.Format("{0}_{1}", MenuStack.Count.ToString(), newMenu.name);
        newMenu.Init(this);
        newMenu.Selected = true;
      }
      else
      {
        newMenu = this.InstantiateChildMenu(newMenu, hideImmediately);
      }
      
      this.MenuStack.Add(newMenu);
      UIPanel menuPanel = newMenu.gameObject.GetComponent<UIPanel>();
      // The depth is set after Add, so the count includes the new menu: with two menus already
      // stacked, spacing 1 and base 10, the new one gets 13.
      menuPanel.depth = this.MenuStack.Count * this.DepthSpacing + this.BaseDepth;
      // Nested panels keep their authored depths as offsets from this new panel depth.
      PushChildPanels(menuPanel);
      
      // Data comes before OnPush, the callback after aspect scaling, and OnEnter last, before the
      // transition starts.
      newMenu.InitialiseMenuData(menuData);
      newMenu.OnPush();
      if (newMenu.gameObject.GetComponent<GWAspectRatioScaler>() != null)
      {
        // The menu is disabled while it is scaled to the aspect ratio, then enabled again.
        newMenu.enabled = false;
        newMenu.ScaleToAspectRatio(newMenu.gameObject.GetComponent<GWAspectRatioScaler>());
        newMenu.enabled = true;
      }
      
      if (onPushMenuDelegate != null)
        onPushMenuDelegate(newMenu);
      
      newMenu.OnEnter();
      // Only a Primary system shows or hides the world map, following the new menu unless it
      // ignores the map state.
      if (this.MenuSystemType == GWMenuSystem.MenuSystemTypes.Primary && !newMenu.IgnoreShowMapState && GWMenuSuperSystem.Inst.WorldMap != null)
        GWMenuSuperSystem.Inst.WorldMap.gameObject.SetActive(newMenu.ShowWorldMap);
      
      if (newMenu.PushTransition != null)
        yield return newMenu.PushTransition.DoTransition();
    }
    
    // A full-screen top hides every menu beneath it, down to and including the nearest full-screen
    // one; for [Map(FullScreen), A(PopOver), B(FullScreen)] it hides A and Map, then stops.
    if (this.MenuStack.Count > 1 && this.MenuStack[this.MenuStack.Count - 1].PushType == GWMenu.ePushType.FullScreen)
    {
      for (int i = this.MenuStack.Count - 2; i >= 0; --i)
      {
        if (MenuStack[i].gameObject.activeSelf)
          MenuStack[i].gameObject.SetActive(false);
        if (this.MenuStack[i].PushType == GWMenu.ePushType.FullScreen)
          break;
      }
    }
    
    // The loading menu stays open while the initial loading menu is still loading all assets;
    // otherwise the download counters reset and it is removed.
    if (loadingMenu != null)
    {
      LoadingInitialMenu initialMenu = GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByType<LoadingInitialMenu>();
      // we want to keep this open if asset downloads are in progress
      if (initialMenu == null || !initialMenu.LoadingAllAssets)
      {
        GWAssetManager.Inst.CumulativeDownloadProgress = 0;
        GWAssetManager.Inst.TotalDownloadSize = 0;
        GWMenuSuperSystem.Inst.CloseDownloadNotificationMenus();
        yield return GWMenuSuperSystem.Inst.LoadingMenuSystem.RemoveMenu(loadingMenu);
      }
    }
    
    this.Transitioning = false;
  }

  /// <summary>
  /// Shifts every nested panel, including inactive ones, by the parent's depth: forward adds it, so
  /// a child at 2 under a parent at 13 becomes 15, and backward subtracts it again.
  /// </summary>
  private void PushChildPanels(UIPanel parentPanel, bool forward=true)
  {
    UIPanel[] panels = parentPanel.GetComponentsInChildren<UIPanel>(true);
    int newDepth = parentPanel.depth;
    foreach(UIPanel childPanel in panels)
    {
      if (childPanel == parentPanel)
        continue;

      childPanel.depth = childPanel.depth + (forward ? newDepth : -newDepth);
    }
  }

  /// <summary>
  /// Clones the prefab under this object with a local transform reset to identity, names it with
  /// the current stack count as prefix, initialises it and selects it; it starts inactive when
  /// hideImmediately is true.
  /// </summary>
  public GWMenu InstantiateChildMenu(GWMenu newMenu, bool hideImmediately=false)
  {
    GameObject newMenuGO = (GameObject) Instantiate(newMenu.gameObject);
    newMenuGO.name = string.Format("{0}_{1}",MenuStack.Count.ToString(), newMenu.name);
    newMenuGO.transform.parent = gameObject.transform;
    newMenuGO.transform.localPosition = Vector3.zero;
    newMenuGO.transform.localScale = Vector3.one;
    newMenuGO.transform.localRotation = Quaternion.identity;
    newMenu = newMenuGO.GetComponent<GWMenu>();
    newMenu.Init(this);
    newMenu.Selected = true;
    newMenu.gameObject.SetActive(!hideImmediately);
    
    return newMenu;
  }

  public Coroutine PopActiveMenu(bool destroyMenu = true)
  {
    return StartCoroutine(PopActiveMenuAsync(destroyMenu));
  }

  /// <summary>
  /// Pops everything above index 0; the coroutine ends at once when there are fewer than two menus.
  /// </summary>
  public Coroutine PopToBottomMenu()
  {
    return StartCoroutine(PopToMenuIndexAsync(0));
  }
  
  public Coroutine RemoveMenu(GWMenu menu)
  {
    return StartCoroutine(RemoveMenuAsync(menu));
  }

  /// <summary>
  /// Compares against instance names, which carry the stack-index prefix added on push; the lowest
  /// match wins.
  /// </summary>
  public GWMenu FindMenuByName(string name)
  {
    for (int j = 0; j < this.MenuStack.Count; ++j)
    {
      if (this.MenuStack[j].name == name)
        return this.MenuStack[j];
    }
    return (GWMenu) null;
  }
  
  public T FindMenuByType<T>() where T : GWMenu
  {
    var type = typeof (T);
    return FindMenuByType(type) as T;
  }

  /// <summary>
  /// Matches the exact runtime type only, not subclasses, searching from the bottom of the stack
  /// upward.
  /// </summary>
  public GWMenu FindMenuByType(System.Type type)
  {
    for (int j = 0; j < this.MenuStack.Count; ++j)
    {
      if (this.MenuStack[j].GetType() == type)
        return this.MenuStack[j];
    }
    return (GWMenu) null;
  }
  
  /// <summary>
  /// A top menu is handed to the normal pop so that covered menus are revealed again; any other
  /// menu is exited, transitioned and destroyed in place, and the top is left untouched.
  /// </summary>
  private IEnumerator RemoveMenuAsync(GWMenu menu)
  {
    if (menu == null)
      yield break;
    
    while (Transitioning)
      yield return null;
    
    bool isTop = menu == MenuStack[MenuStack.Count-1];
    if (isTop)
    {
      // Transitioning is not claimed before this call because PopActiveMenuAsync waits for it and
      // claims it itself.
      yield return PopActiveMenu(true);
      yield break;
    }
    
    Transitioning = true;
    
    menu.OnExit();
    menu.OnPop();
    
    if (menu.PopTransition != null)
      yield return menu.PopTransition.DoTransition();
    
    if (menu != null)
    {
      menu.Selected = false;
      Object.Destroy(menu.gameObject);
    }
    
    this.MenuStack.Remove(menu);
    
    Transitioning = false;
  }
  
  private IEnumerator PopActiveMenuAsync(bool destroyMenu)
  {
    while (this.Transitioning)
      yield return null;
    
    // Don't close the tutorial if we are a loading menu (or else it closes every time the loading menu appears)
    if(this != (GWMenuSystem)GWMenuSuperSystem.Inst.OverlayMenuSystem && this != (GWMenuSystem)GWMenuSuperSystem.Inst.LoadingMenuSystem && CloseTutorialMenuOnNewMenuPush)
    { 
        GWMenuSuperSystem.Inst.CloseTutorial(true);
    }
    
    if (this.MenuStack.Count < 1)
      yield break;
    
    this.Transitioning = true;
    this.MenuStack[this.MenuStack.Count - 1].OnExit();
    this.MenuStack[this.MenuStack.Count - 1].OnPop();
    
    if (this.MenuStack.Count > 1)
    {
      GWMenu newTopMenu = this.MenuStack[this.MenuStack.Count - 2];
      
      // Make sure we know when the world map should run tutorials
      if (MenuStack[MenuStack.Count-1].PushType == GWMenu.ePushType.PopOver && newTopMenu is WorldMap)
        ((WorldMap)newTopMenu).DisableNextEnterTutorials = true;
      else if (GWMenuSuperSystem.Inst.WorldMap != null)
        GWMenuSuperSystem.Inst.WorldMap.DisableNextEnterTutorials = false;
      
      // The revealed menu is activated and entered, but it stays unselected until the pop
      // transition has finished.
      newTopMenu.Selected = false;
      newTopMenu.gameObject.SetActive(true);
      newTopMenu.OnEnter();
      
      if (this.MenuSystemType == GWMenuSystem.MenuSystemTypes.Primary)
      {
        if (!newTopMenu.IgnoreShowMapState && newTopMenu.ShowWorldMap && GWMenuSuperSystem.Inst.WorldMap != null)
          GWMenuSuperSystem.Inst.WorldMap.gameObject.SetActive(true);

        // Reverses the hiding done on push: under a pop-over new top, menus are reactivated down
        // to and including the nearest full-screen one.
        if (newTopMenu.PushType == GWMenu.ePushType.PopOver && MenuStack.Count > 2)
        {
          for (int i = this.MenuStack.Count - 3; i >= 0; --i)
          {
            if (!MenuStack[i].gameObject.activeSelf)
              MenuStack[i].gameObject.SetActive(true);
            if (this.MenuStack[i].PushType == GWMenu.ePushType.FullScreen)
              break;
          }
        }
      }
    }
    
    // The outgoing menu is still last in the stack here, so its own pop transition plays.
    if (this.MenuStack[this.MenuStack.Count - 1].PopTransition != null)
      yield return this.MenuStack[this.MenuStack.Count - 1].PopTransition.DoTransition();
    
    if (this.MenuStack.Count > 1)
      this.MenuStack[this.MenuStack.Count - 2].Selected = true;
    if (this.MenuStack.Count > 0)
    {
      this.MenuStack[this.MenuStack.Count - 1].Selected = false;
      // With destroyMenu false the object survives but is still taken off the stack.
      if (destroyMenu)
        Object.Destroy(this.MenuStack[this.MenuStack.Count - 1].gameObject);
      this.MenuStack.RemoveAt(this.MenuStack.Count - 1);
    }
    
    this.Transitioning = false;
  }

  public Coroutine PopToMenu(System.Type menuType)
  {
    int menuIndex;
    // The search starts below the top, so the top itself never matches; it stops at the highest
    // exact-type match, and null comes back when there is none.
    for (menuIndex = this.MenuStack.Count - 2; menuIndex >= 0 && this.MenuStack[menuIndex].GetType() != menuType; --menuIndex)
    {}

    if (menuIndex >= 0)
      return StartCoroutine(PopToMenuIndexAsync(menuIndex));
    
    return null;
  }
  
  /// <summary>
  /// First removes the menus strictly between the destination and the top, keeping the top for its
  /// transition, then pops the top; with five menus and destination 1, indices 3 and 2 go, leaving
  /// [0, 1, top].
  /// </summary>
  private IEnumerator PopToMenuIndexAsync(int destinationIndex)
  {
    // Does nothing unless at least one menu sits above a valid destination.
    if (this.MenuStack.Count <= destinationIndex + 1 || destinationIndex < 0)
      yield break;
    
    while (this.Transitioning)
      yield return null;
    this.Transitioning = true;
    if (this.MenuStack.Count > 2)
    {
      for (int index = this.MenuStack.Count - 2; index > destinationIndex; --index)
      {
        MenuStack[index].OnExit();
        MenuStack[index].OnPop();
        // A troop collection menu is hidden through the super system instead of being destroyed.
        if (this.MenuStack[index].GetType() == typeof (TroopCollectionMenu))
          GWMenuSuperSystem.Inst.HideTroopsMenu(true, false);
        else
          Object.Destroy(this.MenuStack[index].gameObject);
      }

      int firstIndex = destinationIndex + 1;
      int lastIndex = this.MenuStack.Count - 2;
      // With five menus and destination 1, firstIndex 2 and lastIndex 3 remove two entries.
      this.MenuStack.RemoveRange(firstIndex, lastIndex - firstIndex + 1);
    }

    if (this.MenuStack.Count > destinationIndex)
      this.MenuStack[destinationIndex].gameObject.SetActive(true);
    int newTopIndex = this.MenuStack.Count - 1;
    // Both transitions are started before either is awaited, so they run together.
    if (this.MenuStack[destinationIndex].GetType() == typeof (WorldMap))
    {
      List<Coroutine> transitionCRs = new List<Coroutine>();
      if (TopMenuPopToBottomTransition != null)
      {
        TopMenuPopToBottomTransition.Panel = this.MenuStack[newTopIndex].GetComponent<UIPanel>();
        transitionCRs.Add(TopMenuPopToBottomTransition.DoTransition());
      }
      if (BottomMenuPopToBottomTransition != null)
      {
        BottomMenuPopToBottomTransition.Panel = this.MenuStack[destinationIndex].GetComponent<UIPanel>();
        transitionCRs.Add(BottomMenuPopToBottomTransition.DoTransition());
      }
      for (int i = 0; i < transitionCRs.Count; i++)
        yield return transitionCRs[i];
    }
    this.MenuStack[newTopIndex].OnExit();
    this.MenuStack[newTopIndex].OnPop();
    if (this.MenuStack[newTopIndex].GetType() == typeof (TroopCollectionMenu))
      GWMenuSuperSystem.Inst.HideTroopsMenu(true, false);
    else
      Object.Destroy(this.MenuStack[newTopIndex].gameObject);
    this.MenuStack.RemoveAt(newTopIndex);
    // The destination is selected and entered only after the top has been removed.
    this.MenuStack[destinationIndex].Selected = true;
    this.MenuStack[destinationIndex].OnEnter();
    this.Transitioning = false;
  }
  
  /// <summary>
  /// Removes a menu below the top at once, with no transition; the top menu and menus not on the
  /// stack are ignored.
  /// </summary>
  public void PopBackgroundMenu(GWMenu menu)
  {
    if (menu == null)
      return;

    int index = this.MenuStack.FindIndex((System.Predicate<GWMenu>) (el => el == menu));
    if (index >= 0 && index < this.MenuStack.Count - 1)
    {
      menu.OnExit();
      menu.OnPop();
      Object.Destroy(menu.gameObject);
      this.MenuStack.RemoveAt(index);
      for (int i = index; i < MenuStack.Count; i++)
      {
        UIPanel panel = this.MenuStack[i].GetComponent<UIPanel>();
        if (null != panel)
        {
          PushChildPanels(panel, false);
          // Nested panels are shifted back, the panel gets the depth of its new position, then
          // they are shifted forward; removing index 1 of four moves the old index 2 from depth 3
          // to 2 at spacing 1 and base 0.
          panel.depth = (i + 1) * this.DepthSpacing + this.BaseDepth;
          PushChildPanels(panel, true);
        }
      }
    }
  }

  /// <summary>
  /// Exits, pops and destroys every menu from the top down, with no transitions; the caller has to
  /// run it as a coroutine.
  /// </summary>
  public IEnumerator PopAllMenus()
  {
    if (this.MenuStack.Count <= 0)
      yield break;
    
    while (this.Transitioning)
      yield return null;
    
    for (int i = this.MenuStack.Count - 1; i >= 0; --i)
    {
      this.MenuStack[i].OnExit();
      this.MenuStack[i].OnPop();
      Object.Destroy(this.MenuStack[i].gameObject);
    }
    
    this.MenuStack.Clear();
  }
  
  public Coroutine PushLoadingMenu(GWMenu menu, LoadingFn loadingFn, ProgressFn progressFn)
  {
    return StartCoroutine(PushLoadingMenuAsync(menu, loadingFn, progressFn));
  }

  /// <summary>
  /// Pushes the menu, waits for the coroutine that loadingFn returns, then pops and destroys the
  /// top menu.
  /// </summary>
  private IEnumerator PushLoadingMenuAsync(GWMenu menu, LoadingFn loadingFn, ProgressFn progressFn)
  {
    yield return PushMenu(menu);
    yield return (loadingFn());
    yield return PopActiveMenu(true);
  }

  public GWMenu GetTopMenu()
  {
    return this.MenuStack.Count < 1 ? (GWMenu) null : this.MenuStack[this.MenuStack.Count - 1];
  }

  public GWMenu GetSecondToTopMenu()
  {
    return this.MenuStack.Count < 2 ? (GWMenu) null : this.MenuStack[this.MenuStack.Count - 2];
  }
  
  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // Input is reported as handled while a push or pop is running, so it does not reach other
    // handlers.
    if (this.Transitioning)
      return true;
    
    if (GetTopMenu() != null)
    {
      GWMenu menu = GetTopMenu();
      
      //Cancel a push to the chat menu because it is inactive
      if (this.MenuSystemType == GWMenuSystem.MenuSystemTypes.Chat
          && menu != null
          && menu is ChatMenu && !ChatMenu.IsChatActive)
      {
        return false;
      }
      
      // Start opens the general settings tab unless the selected element is an input field that
      // currently has focus.
      if (this.MenuSystemType == GWMenuSystem.MenuSystemTypes.Primary && controllerEvent.Button == GameController.Buttons.Start)
      {
        GWInputField field = menu.SelectedElement as GWInputField;
        if (field == null || field.InputField == null || !field.InputField.isSelected)
          GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(false, SettingsMenu.TabType.General);
      }
      else if (this.MenuSystemType == GWMenuSystem.MenuSystemTypes.Primary && controllerEvent.Button == GameController.Buttons.Select)
      {
        GWUserData userData = GWGameState.Inst.UserData;
        // Select opens chat only when neither settings nor chat is disabled and the user has
        // completed the second map quest.
        if (!GWMenuSystem.DisableSettingsMenu && !GWMenuSystem.DisableChatMenu && userData != null && userData.IsSecondMapQuestComplete())
          GWMenuSuperSystem.Inst.LaunchChatMenu();
      }
      else
        return menu.OnControllerEvent(controllerEvent);
    }
    // Start, Select and an empty stack all end here with false, even when a menu was opened.
    return false;
  }

  public T[] GetAllMenusOfType<T>() where T : GWMenu
  {
    List<T> menus = new List<T>();
    
    // Before Init has run the stack is null, and an empty array comes back.
    if (MenuStack != null)
    {
      for (int i = 0; i < MenuStack.Count; i++)
      {
        if (MenuStack[i].GetType() == typeof (T))
          menus.Add(MenuStack[i] as T);
      }
    }
    
    return menus.ToArray();
  }
  
  
  public enum MenuSystemTypes
  {
    Background,
    Primary,
    Loading,
    Popup,
    Chat,
    Error,
    Debug,
    WebView,
  }

  /// <summary>
  /// Returns the coroutine that PushLoadingMenuAsync waits on while the loading menu is shown.
  /// </summary>
  public delegate Coroutine LoadingFn();
  public delegate void OnPushMenuDelegate(GWMenu newMenu);
  public delegate float ProgressFn();
}
