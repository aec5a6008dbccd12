/*
 * Runs the tabbed offers menu. Pushing it starts an asynchronous setup that keeps input blocked
 * until that setup ends. The setup waits for the shop data, with a timeout, and then lets the base
 * tab menu build itself. It waits for every offers tab to finish loading, and if no enabled tab
 * has content it shows an error and closes. Otherwise it opens the store, removes the loading
 * screen and fades the content in. Popping the menu closes the store again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OffersMenu : GWTabPanelMenu
{
  public enum TabTypes
  {
    BundlePacks,
    GrowthPacks,
    PathToGlory,
    PathToPower,
    MonthlyDeal,

    Count
  };

  public class OffersInitData : GWMenuData
  {
    public const TabTypes DEFAULT_TAB = TabTypes.BundlePacks;

    public TabTypes InitTab;

    public OffersInitData(TabTypes openTab)
    {
      InitTab = openTab;
    }
  };

  /// <summary>
  /// Set by Awake the first time any instance is created and never cleared here.
  /// </summary>
  public static bool HasOpenedOffersMenu = false;
  public UIWidget[] FadeWidgets;
  protected float FadeDuration = 0.35f;

  protected bool hasInitialized = false;

  public TabTypes InitialTab { get; private set; }
  public TabTypes ActiveTab { get; private set; }

  /// <summary>
  /// Casts straight between int and TabTypes without checking the range.
  /// </summary>
  public override int ActiveTabIndex
  {
    get { return (int)ActiveTab; }
    set { ActiveTab = (TabTypes)value; }
  }

  public override int InitialTabIndex
  {
    get { return (int)InitialTab; }
    set { InitialTab = (TabTypes)value; }
  }

  public override bool InputBlocked
  {
    // Input stays blocked until InitAsync sets hasInitialized at the very end.
    get { return base.InputBlocked || !hasInitialized; }
  }

  public static bool IsOfferMenuReady
  {
    get { return GWShopDataMgr.IsAllShopDataReady; }
  }

  protected void Awake()
  {
    HasOpenedOffersMenu = true;
  }

  /// <summary>
  /// Any data that is not OffersInitData, null included, opens on BundlePacks.
  /// </summary>
  public override void InitialiseMenuData(GWMenuData menuData)
  {
    OffersInitData initData = menuData as OffersInitData;
    if (initData != null)
      InitialTab = initData.InitTab;
    else
      InitialTab = TabTypes.BundlePacks;
  }

  public override void OnPush()
  {
    Init();
  }

  public override void OnPop()
  {
    GWShopDataMgr.CloseStore(true);

    base.OnPop();
  }

  protected Coroutine Init()
  {
    return GWGameState.Inst.StartCoroutine(InitAsync());
  }

  /// <summary>
  /// The loading screen is pushed once and popped once on each exit path. The wait adds up frame
  /// time until it reaches twice the request timeout, and the readiness check is then repeated
  /// after the end of the frame.
  /// </summary>
  protected IEnumerator InitAsync()
  {
    hasInitialized = false;

    for (int i = 0; i < FadeWidgets.Length; i++)
      FadeWidgets[i].alpha = 0.01f;

    GWMenuSuperSystem.Inst.PushLoadingScreen();

    float timer = 0;
    float timeOut = URLRequestManager.DURATION_BEFORE_TIMEOUT * 2;
    while (!IsOfferMenuReady && timer < timeOut)
    {
      yield return null;
      timer += Time.deltaTime;
    }

    yield return HelperFunctions.waitForEndOfFrame;

    if (!IsOfferMenuReady)
    {
      GWMenuSuperSystem.Inst.PopLoadingScreen();
      ShowEmptyStoreMessage();
      CloseMenu();
      yield break;
    }

    // Runs only once the data is ready, so tab panels are built from loaded shop data.
    base.OnPush();

    bool hasContent=false;
    // Waits on each OffersMenuBaseTab in order. A single enabled tab is enough for the menu to
    // stay open.
    for (int tabButtonIndex = 0; tabButtonIndex < TabButtons.Count; tabButtonIndex++)
    {
      if (TabButtons[tabButtonIndex] == null || TabButtons[tabButtonIndex].ActivatedPanel == null)
        continue;

      OffersMenuBaseTab tabToCheck = TabButtons[tabButtonIndex].ActivatedPanel as OffersMenuBaseTab;
      if (tabToCheck != null)
      {
        while (!tabToCheck.HasLoaded)
          yield return null;

        if (!TabButtons[tabButtonIndex].Disabled)
          hasContent = true;
      }
    }

    if (!hasContent)
    {
      yield return null;
      GWMenuSuperSystem.Inst.PopLoadingScreen();
      ShowEmptyStoreMessage();
      CloseMenu();
      yield break;
    }

    GWShopDataMgr.OpenStore();
    GWMenuSuperSystem.Inst.PopLoadingScreen();

    if (MenuSystem.Transitioning)
      yield return HelperFunctions.WaitQuarterSecond;

    // All fades are started before any is awaited, so the widgets fade in together.
    List<Coroutine> coroutines = new List<Coroutine>();
    for (int i = 0; i < FadeWidgets.Length; i++)
      coroutines.Add(HelperFunctions.FadeWidget(FadeWidgets[i], FadeWidgets[i].alpha, 1.0f, FadeDuration));

    for (int i = 0; i < coroutines.Count; i++)
      yield return coroutines[i];

    hasInitialized = true;
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    // While blocked, input is consumed instead of being passed to the tab menu.
    if (InputBlocked)
      return true;

    return base.OnControllerEvent(controllerEvent);
  }

  private void ShowEmptyStoreMessage()
  {
    MessageDialog.ShowError("[SORRY]", "[SHOP_ERROR_NO_SHOP_DATA]", "[OK]", null, delegate(int results) { return; });
  }
}
