/*
 * Runs the tabbed shop menu. OnPush starts a coroutine that waits, with a timeout, for visible
 * shop data, then fills every tab panel with its data, picks a usable starting tab and removes the
 * loading screen. InitialTab is supplied earlier through InitialiseMenuData. OnEnter waits until
 * that population is finished before refreshing each panel and the currency display. The currency
 * display follows the cost type of the shown shop and opens or closes the store depending on
 * whether that type is cash.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShopMenu : GWTabPanelMenu
{
    public ShopListEntry[] ShopListEntryPrefabs;

    public GWButtonCurrencyDisplay CurrentCurrencyDisplay;
    public GWShopData.Tabs InitialTab { get; private set; }
    public GWShopData.Tabs ActiveTab { get; private set; }
    public GWShopData.CostTypes CurrentCostType { get; protected set; }

    private Coroutine populatingCoroutine = null;
    private bool populating = false;
    /// <summary>
    /// Static, so the count carries over between menu instances and shortens the data wait on each
    /// later push.
    /// </summary>
    protected static int SHOP_CONNECTION_ATTEMPTS = 0;
    public class ShopInitData : GWMenuData
    {
        public const GWShopData.Tabs DEFAULT_TAB = GWShopData.Tabs.Gems;
        public GWShopData.Tabs InitTab;
        public ShopInitData(GWShopData.Tabs openTab)
        {
            InitTab = openTab;
        }
    }

    /// <summary>
    /// Tab indices and Tabs values convert by plain integer casts, so tab button positions are
    /// expected to match the enum order.
    /// </summary>
    public override int ActiveTabIndex
    {
        get
        {
            return (int)ActiveTab;
        }
        set
        {
            ActiveTab = (GWShopData.Tabs)value;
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
            InitialTab = (GWShopData.Tabs)value;
        }
    }

    public override bool InputBlocked
    {
        get
        {
            return base.InputBlocked;
        }
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        ShopInitData initData = menuData as ShopInitData;
        if (initData != null)
        {
            InitialTab = initData.InitTab;
        }
        else
        {
            InitialTab = GWShopData.Tabs.Gems;
        }
    }

    public override void OnPush()
    {
        GWShopData.Tabs tempTab = InitialTab; // Keep track of requested tab, so set it later to not open the wrong tab
        // Tabs.Count is in place only while base.OnPush runs; PopulateStoreTabs reads the restored
        // requested tab.
        InitialTab = GWShopData.Tabs.Count;
        base.OnPush();
        InitialTab = tempTab;
        populatingCoroutine = StartCoroutine(PopulateStoreTabs());
    }

    protected IEnumerator PopulateStoreTabs()
    {
        populating = true;
        GWMenuSuperSystem.Inst.PushLoadingScreen();

        SHOP_CONNECTION_ATTEMPTS++;

        //the wait for shop data shrinks with each connection attempt
        float attemptMaxDuration = URLRequestManager.DURATION_BEFORE_TIMEOUT * Mathf.Max(1, (4 - SHOP_CONNECTION_ATTEMPTS));

        // Worked example: the first push waits 3 timeout durations, the second 2, and the third
        // and every later one 1, because Mathf.Max lifts 4-4=0 and negative results to 1. The
        // timer drops by Time.deltaTime each frame.
        float timer = attemptMaxDuration;
        while (!GWShopDataMgr.IsVisibleShopDataReady )
        {
            yield return null;
            timer -= Time.deltaTime;
            if (timer < 0f)
            {
                // On timeout the Gold tab becomes the request and the empty-store message's
                // callback toggles it. The loop then exits and the tabs are still populated from
                // whatever data is available.
                InitialTab = GWShopData.Tabs.Gold;
                GWShopDataMgr.ShowEmptyStoreMessage((result) => { ToggleOnTab(InitialTabIndex); });				
                break;
            }
        }

        // Each panel's InitStoreData coroutine is started before any is awaited, so they run
        // together. The later yields only wait until all of them have finished.
        List<Coroutine> runningCoroutines = new List<Coroutine>((int)GWShopData.Tabs.Count);
        for (int i = 0; TabButtons != null && i < TabButtons.Count; i++)
        {
            if (TabButtons[i] == null)
                continue;

            // Every non-null tab button is expected to activate a ShopBaseTabMenu, since TabType
            // is read from the cast result.
            ShopBaseTabMenu currMenu = TabButtons[i].ActivatedPanel as ShopBaseTabMenu;
            GWShopData.Tabs tab = currMenu.TabType;
            GWShopData[] shopData = GWShopDataMgr.Inst.GetShopDataForTab(tab);

            currMenu.Init(this);
            runningCoroutines.Add(currMenu.InitStoreData(shopData));
        }

        for (int i = 0; i < runningCoroutines.Count; i++)
            yield return runningCoroutines[i];

        // If the requested tab is out of range, missing or disabled, the first enabled button's
        // index becomes the tab. If no button is enabled, InitialTab stays unchanged.
        if (InitialTabIndex < 0 || InitialTabIndex >= TabButtons.Count || TabButtons[InitialTabIndex] == null || TabButtons[InitialTabIndex].Disabled)
        {
            //  Invalid Default Filter.. Either the Shop list is null, or it contains no data.
            for (int i = 0; i < TabButtons.Count; i++)
            {
                if (TabButtons[i] == null || TabButtons[i].Disabled)
                    continue;

                InitialTab = (GWShopData.Tabs)i;
                break;
            }
        }

        ToggleOnTab(InitialTabIndex);
       

        GWMenuSuperSystem.Inst.PopLoadingScreen();

        populating = false;
        populatingCoroutine = null;

        ToggleOnTab(InitialTabIndex);
        yield break;
    }

    public override void OnPop()
    {
        // A true flag means the coroutine was stopped before popping its own loading screen, so it
        // is popped here to keep pushes and pops balanced.
        if (populating)
            GWMenuSuperSystem.Inst.PopLoadingScreen();

		if (populatingCoroutine != null)
			StopCoroutine(populatingCoroutine);
        GWShopDataMgr.CloseStore(false);
        base.OnPop();
    }

	public override void OnEnter()
	{
		base.OnEnter();
        StartCoroutine(OnEnterWaitForPopulateComplete());
	}

    /// <summary>
    /// OnEnter can arrive while population is still running. Waiting first makes RefreshData run
    /// only on panels that have been initialised.
    /// </summary>
    private IEnumerator OnEnterWaitForPopulateComplete()
    {
        while (populating)
        {
            yield return null;
        }

        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null && TabButtons[i].ActivatedPanel != null)
            {
                ShopBaseTabMenu currMenu = TabButtons[i].ActivatedPanel as ShopBaseTabMenu;
                if (currMenu != null)
                {
                    currMenu.RefreshData();
                }
            }
        }
        
        UpdateCurrencyDisplay(CurrentCostType);
    }

	/// <summary>
	/// Update the displayed currency
	/// </summary>
	/// <param name="costType">Cost type.</param>
	public void UpdateCurrencyDisplay(GWShopData.CostTypes costType)
    {
        CurrentCostType = costType; 
        RefreshCurrencyDisplay();
    }

    public void RefreshCurrencyDisplay()
    {
        // Cash-priced tabs show the gem balance and icon.
        RewardType currencyType = RewardType.Gems;
        if (CurrentCostType != GWShopData.CostTypes.Cash)
        {
            currencyType = CurrentCostType.ConvertCostTypeToRewardType();
            //  A non-cash shop is shown, close the store
            GWShopDataMgr.CloseStore(false);
        }
        else
        {
            //  A cash shop is shown, open the store
            GWShopDataMgr.OpenStore();
        }
        IconTextureHelper.SetTextureFromType(currencyType, -1, CurrentCurrencyDisplay.Icon, null);
        int currencyAmount = 0;
        switch (currencyType)
        {
            case RewardType.Gems: currencyAmount = GWGameState.Inst.UserData.Gems; break;
            case RewardType.Glory: currencyAmount = GWGameState.Inst.UserData.WeeklyTokens.Amount; break;
            case RewardType.Gold: currencyAmount = GWGameState.Inst.UserData.Gold; break;
            case RewardType.Souls: currencyAmount = GWGameState.Inst.UserData.Souls; break;
            // Any other reward type shows an amount of 0.
            default: break;
        }

        CurrentCurrencyDisplay.Label.TextId(HelperFunctions.LocalizeInt(currencyAmount));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Checks run in order: blocked input swallows everything, including back. Back still works
        // during population, while other input is ignored until population ends. West opens the
        // VIP menu and the event is still passed on to the base handler.
        if (InputBlocked)
        {
            return true;
        }
        if (controllerEvent.IsBackButton)
        {
            OnBackButtonEvent(controllerEvent);
            return true;
        }
        if (populating)
            return true;
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            LaunchVIPRewardsMenu();
        }
        return base.OnControllerEvent(controllerEvent);
    }

    public void LaunchVIPRewardsMenu()
    {
        GWMenuSuperSystem.Inst.LaunchVIPMenu();
    }


    /// <summary>
    /// Returns the shop list entry prefab corresponding to the shopData.
    /// </summary>
    public ShopListEntry GetShopListEntryPrefab(GWShopData shopData)
    {
        // Returns null for missing data, and callers must handle that.
        if (shopData == null)
            return null;

        return GetShopListEntryPrefab(shopData.GetRewardType());
    }

    /// <summary>
    /// Returns the ShopListEntryPrefab that corresponds with this rewardtype.
    /// </summary>
    public ShopListEntry GetShopListEntryPrefab(GWShopData.RewardTypes rewardType)
    {
        // Returns null when no prefabs are configured. Otherwise it returns the first prefab whose
        // ButtonType matches.
        if (ShopListEntryPrefabs == null || ShopListEntryPrefabs.Length <= 0)
            return null;

        for (int i = 0; i < ShopListEntryPrefabs.Length; i++)
        {
            if (rewardType == ShopListEntryPrefabs[i].ButtonType)
                return ShopListEntryPrefabs[i];
        }

        //  If not found, return the 1st item.
        return ShopListEntryPrefabs[0];
    }
}
