/*
 * Shows an event's gacha bundles as a sequence, where GachaProgress gives the one that can be
 * bought now and marks earlier ones as purchased. InitShopData builds one display per valid shop
 * item, and each display's purchase callback gathers analytics fields and calls PurchaseItem with
 * OnPurchaseStart. After the first started purchase, the tab listens for user-data changes. Each
 * change forces a parent menu refresh, removes both event handlers through OnDestroy and redraws.
 * Start adds the control-method handler that keeps help icons current.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Port;

public class LiveEventsStepGachaTab : LiveEventsMenuTab
{
	public OfferBundleDisplay OfferPrefab;
	public GWButtonScrollingList ScrollList;
	public UIDragScrollView ScrollListDragScrollView;
	public UILabel PlayerGems;

	public const string ANALYTICS_GACHA_TRANSACTION_TYPE = "EVENT_GACHA";

	protected bool hasStartedPurchase;
	/// <summary>
	/// Holds one display per valid shop item, in GetShopDataList order. Items that are null or
	/// invalid get no display.
	/// </summary>
	protected List<OfferBundleDisplay> OfferBundles = new List<OfferBundleDisplay>(0);

	/// <summary>
	/// Reads the virtual GetPurchaseIndex, so subclasses can change which bundle is current.
	/// </summary>
	public int CurrentPurchaseIndex
	{
		get
		{
			return this.GetPurchaseIndex();
		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		this.InitShopData();
	}

	protected void InitShopData()
	{
		List<GWShopData> shopDataList = GetShopDataList();
		if (shopDataList == null || shopDataList.Count <= 0)
		{
			return;
		}
		if (OfferBundles.Count < shopDataList.Count)
		{
			OfferBundles.Capacity = shopDataList.Count;
		}
		int purchaseIndex = this.CurrentPurchaseIndex;
		
		if (ScrollListDragScrollView == null)
		{
			// If no drag view is assigned in the inspector, the first one under the scroll list is
			// used.
			ScrollListDragScrollView = this.ScrollList.GetComponentInChildren<UIDragScrollView>();
		}
		for (int i = 0; i < shopDataList.Count; i++)
		{
			GWShopData shopData = shopDataList[i];
			if (shopData == null || !shopData.IsValid)
			{
				continue;
			}
			string childName = null;
			OfferBundleDisplay offerDisplay = ScrollList.ItemSizer.gameObject.InstantiateChild<OfferBundleDisplay>(OfferPrefab, childName);
			BundleOfferData offerData = new BundleOfferData(shopData);
			// This callback runs when a bundle is bought. It builds the analytics fields and then
			// starts the purchase.
			offerDisplay.Init(ParentLiveEventsMenu, offerData, delegate (GWShopData purchasedShopData, int count)
			{
				string eventType = string.Empty;
				GenericObject additionalData = new GenericObject();

				if (liveEventsData != null)
				{
					eventType = liveEventsData.Type.ToString();
					// Bounty events leave guildPoints out of the analytics data.
					if (liveEventsData.Type != LiveEventsData.EventType.Bounty)
					{
						additionalData.Set("guildPoints", liveEventsData.GetProgress(LiveEventsData.ScoreType.GuildTotalScore));
					}
					string ProductName = purchasedShopData.ReferenceName;
					// Only the text after the last colon is kept; for example, "A:B:C" becomes
					// "C". Split always returns at least one element, so a name with no colon
					// stays unchanged.
					string[] Split = ProductName.Split(':');
					if (Split.Length > 0)
					{
						ProductName = Split[Split.Length - 1];
					}
					additionalData.Set("transactionName", ProductName.Trim());
					additionalData.Set("petMastery", GWGameState.Inst.UserData.PetMastery);
                    additionalData.Set("timeRemaining", Mathf.RoundToInt(liveEventsData.EventTimeRemainingMilliseconds / 1000f));
                    additionalData.Set("eventDuration", liveEventsData.EventDurationSeconds);
                }
                // Without event data, eventType is empty and no extra analytics fields are sent.
                GWShopDataMgr.PurchaseItem(purchasedShopData, OnPurchaseStart, true, eventType, ANALYTICS_GACHA_TRANSACTION_TYPE, additionalData, 1);
			}, null);
			// For example, with purchaseIndex 2, items 0 and 1 show "[PURCHASED]", item 2 can be
			// bought and later items show no status.
			bool isCurrent = purchaseIndex == i;
			string statusText;
			if (i < purchaseIndex)
			{
				statusText = "[PURCHASED]";
			}
			else
			{
				statusText = null;
			}
			offerDisplay.UpdatePurchaseAvailablity(isCurrent, statusText);
			if (isCurrent)
			{
				InitialSelection = offerDisplay.PurchaseButton;
			}
			// The button is added to ListEntries by hand, and HookUpNewEntry then wires it into
			// the list.
			ScrollList.ListEntries.Add(offerDisplay.PurchaseButton);
			ScrollList.HookUpNewEntry();
			offerDisplay.SetUIDragScrollView(ScrollListDragScrollView);
			OfferBundles.Add(offerDisplay);
		}
		// If no bundle matched purchaseIndex and there are two or more bundles, the first bundle's
		// button is selected.
		if (InitialSelection == null && OfferBundles.Count > 1)
		{
			InitialSelection = OfferBundles[0].PurchaseButton;
		}

		// The sizer is refreshed at the end of the frame, after the new children have been laid
		// out.
		HelperFunctions.DoActionAtEndOfFrame(ScrollList.ItemSizer.ForceRefresh);
	}

	public override void RefreshData()
	{
		base.RefreshData();
		int purchaseIndex = this.CurrentPurchaseIndex;
		string statusText = string.Empty;
		for (int i = 0; i < OfferBundles.Count; i++)
		{
			if (i < purchaseIndex)
			{
				statusText = "[PURCHASED]";
			}
			else
			{
				statusText = null;
			}
			GWUserData userData = GWGameState.Inst.UserData;
			// For Class events where the user lacks the gacha troop's class, every bundle is
			// marked unavailable.
			if (!userData.HasClass(GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop)) && liveEventsData.Type == LiveEventsData.EventType.Class)
			{
				OfferBundles[i].UpdatePurchaseAvailablity(false, "[UNAVAILABLE]");
			}
			else
			{
				OfferBundles[i].UpdatePurchaseAvailablity(purchaseIndex == i, statusText);
			}
			if (purchaseIndex == i)
			{
				InitialSelection = OfferBundles[i].PurchaseButton;
				// The selection changes and the list scrolls only while the tab is visible and has
				// a menu.
				if (Menu != null && base.gameObject.activeInHierarchy)
				{
					Menu.SelectedElement = OfferBundles[i].PurchaseButton;
					StartCoroutine(ForceFocusOnIndexAsync(i, 5));
				}
			}
		}

		PlayerGems.text = HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.Gems);
	}

	private IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
	{
		WaitForEndOfFrame endOfFrame = HelperFunctions.waitForEndOfFrame;
		for (int i = 0; i < frameRepeats; i++)
		{
			if (ScrollList.ScrollView.shouldMove)
			{
				ScrollList.ShowEntry(focusIndex);
			}
			yield return endOfFrame;
		}
	}

	protected virtual List<GWShopData> GetShopDataList()
	{
		List<GWShopData> shopDataList = new List<GWShopData>();
		string[] gachaItems = ( (liveEventsData != null) ? liveEventsData.GachaItems : null );
		if (gachaItems == null)
		{
			return shopDataList;
		}
		for (int i = 0; i < gachaItems.Length; i++)
		{
			GWShopData shopData = GWShopDataMgr.Inst.GetShopDataFromCode(gachaItems[i]);
			if (shopData == null)
			{
				shopData = GWShopDataMgr.Inst.GetShopData(gachaItems[i]);
			}
			if (shopData != null)
			{
				shopDataList.Add(shopData);
			}
		}
		return shopDataList;
	}

	public virtual int GetPurchaseIndex()
	{
		// Returns -1 without event data, so no bundle is current and none is marked purchased.
		return (liveEventsData != null) ? liveEventsData.GachaProgress : -1;
	}

	protected virtual void OnPurchaseStart(bool purchaseStarted)
	{
		// The hasStartedPurchase flag ensures the user-data handler is added only once, whatever
		// the number of purchases.
		if (purchaseStarted && !hasStartedPurchase)
		{
			GWGameState.Inst.OnUserDataChanged += UpdateEventData;
			hasStartedPurchase = true;
		}
	}

	protected void UpdateEventData()
	{
		GWGameState.Inst.StartCoroutine(UpdateEventDataAsync());
	}

	public IEnumerator UpdateEventDataAsync()
	{
		if (ParentLiveEventsMenu == null)
		{
			yield break;
		}
		// Waits for a forced refresh of the parent menu's data before redrawing from it.
		yield return ParentLiveEventsMenu.RefreshData(true);
		// Removes both handlers and clears hasStartedPurchase, so the next purchase adds the
		// user-data handler again. The control-method handler is not added back.
		OnDestroy();
		RefreshData();
	}

	private void OnEnable()
	{
		// The icons update at the end of the frame, once the offer displays are active.
		HelperFunctions.DoActionAtEndOfFrame(delegate ()
		{
			ShowHelpControllerIcon(true);
		});
	}

	private void Start()
	{
		GameController.OnPrimaryControlMethodChanged += new GameController.OnControlMethodChangedDelegate(OnControlSchemeChanged);
	}

	public void OnDestroy()
	{
		if (hasStartedPurchase)
		{
			GWGameState.Inst.OnUserDataChanged -= UpdateEventData;
			hasStartedPurchase = false;
		}
		GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			HelperFunctions.DoActionAtEndOfFrame(delegate ()
			{
				ShowHelpControllerIcon(true);
			});
		}
		int i;
		if (OfferBundles != null)
		{
			for (i = 0; i < OfferBundles.Count; i += 1)
			{
				// Only the bundle whose purchase button is selected gets the event first.
				if (OfferBundles[i].PurchaseButton.Selected && OfferBundles[i].OnControllerEvent(controllerEvent))
				{
					return true;
				}
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	protected void OnControlSchemeChanged(GameController.InputType newInputType)
	{
		ShowHelpControllerIcon(true);
	}

	public void ShowHelpControllerIcon(bool enabled = true)
	{
		if (OfferBundles == null)
		{
			return;
		}

		for (int i = 0; i < OfferBundles.Count; i++)
		{
			OfferBundles[i].ShowHelpIcon(enabled);
		}
	}
}
