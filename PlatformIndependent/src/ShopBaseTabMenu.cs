/*
 * Builds one shop tab's scrolling list of entries from shop data and keeps it up to date.
 * InitStoreData runs the build as a coroutine, skipping entries that are invalid, hidden, at their
 * purchase limit, without a cost string or without a prefab. It then picks the initial selection
 * and hides the tab if nothing was added. HasLoaded turns true only at the end of that frame;
 * until then RefreshData and OnEnable do nothing. Activate shows the initial selection's currency
 * in the parent shop menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopBaseTabMenu : GWTabPanel
{
	public GWShopData.Tabs TabType;

	public GWButtonScrollingList ScrollingList;
	public GWSizer Sizer;
	public bool ShowPurchasedItems = false;

	public ShopListEntry BaseShopListEntryIfNotFoundPrefab;

	/// <summary>
	/// The tab index is the integer value of TabType.
	/// </summary>
	protected override int TabIndex { get { return (int)TabType; } }
	public ShopMenu ParentShopMenu { get; protected set; }

	public bool HasLoaded { get; protected set; }
	/// <summary>
	/// Cost type of the initial selection, passed to the parent menu by Activate.
	/// </summary>
	protected GWShopData.CostTypes bestCostType;
	protected List<ShopListEntry> shopListEntries = new List<ShopListEntry>();

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		ParentShopMenu = parent as ShopMenu;
	}

	public Coroutine InitStoreData(GWShopData[] shopDataArray)
	{
		// Started on GWGameState.Inst, so the build can run while this tab's GameObject is
		// inactive, which Unity refuses for a coroutine started on the tab itself.
		return GWGameState.Inst.StartCoroutine(InitStoreDataAsync(shopDataArray));
	}
	protected virtual IEnumerator InitStoreDataAsync(GWShopData[] shopDataArray)
	{
		// A null array hides the tab.
		if (shopDataArray == null)
		{
			SetTabVisibility(false);
			yield break;
		}

		bool SetNewInitialSelection = false;
		GWButton defaultInitialSelection = null;
		bool hasFoundValidEntries = false;

		UIDragScrollView parentDragView = ScrollingList.GetComponent<UIDragScrollView>();
		for (int index = 0; index < shopDataArray.Length; index++)
		{
			GWShopData shopData = shopDataArray[index];
			if (shopData == null || !shopData.IsValid || !shopData.Visible)
			{
				if (shopData == null)
					Debug.Log("Shop data is null!");
				else if (!shopData.IsValid)
					Debug.Log(shopData.ReferenceName + " is not valid!");
				continue;
			}
			// Entries at their purchase limit are listed only when ShowPurchasedItems is set.
			if (shopData.HasReachedPurchaseLimit() && !ShowPurchasedItems)
				continue;
			if( string.IsNullOrEmpty(shopData.GetCostString()) )
            {
                continue;
            }

			ShopListEntry entryPrefab = GetShopListEntryPrefab(shopData);
			if (entryPrefab == null)
				continue;

			ShopListEntry newEntry = GameObjectExtension.InstantiateChild<ShopListEntry>(Sizer.gameObject, entryPrefab, null);
			newEntry.Init(ParentShopMenu);
			newEntry.ParentDragScrollView = parentDragView;
			newEntry.PopulateData(shopData);
			ScrollingList.AddNewEntry(newEntry, false, true, true);
			shopListEntries.Add(newEntry);

			// The first listed entry is the fallback selection, and the first purchasable one
			// replaces it once. Example: A (not purchasable), then B and C (purchasable), leaves B
			// selected with B's cost type; with none purchasable, A stays.
			if (defaultInitialSelection == null)
			{
				bestCostType = shopData.GetCostType();
				defaultInitialSelection = newEntry;
			}
			if (!SetNewInitialSelection && newEntry.CanPurchase)
			{
				defaultInitialSelection = newEntry;
				bestCostType = shopData.GetCostType();
				SetNewInitialSelection = true;
			}
			hasFoundValidEntries = true;
		}

		if (defaultInitialSelection != null)
			InitialSelection = defaultInitialSelection;

		SetTabVisibility(hasFoundValidEntries);

		Sizer.ForceRefresh();
		// HasLoaded is set at the end of the frame, after the sizer refresh.
		HelperFunctions.DoActionAtEndOfFrame(delegate
		{
			HasLoaded = true;
		});
	}

	protected void OnEnable()
	{
		// Re-enabling a loaded tab scrolls back to the first entry.
		if (HasLoaded && gameObject.activeInHierarchy)
		{
			StartCoroutine(ForceFocusOnIndexAsync(0));
		}
	}
	/// <summary>
	/// Repeats for frameRepeats frames, showing the entry only while the scroll view reports it can
	/// move.
	/// </summary>
	private IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
	{
		WaitForEndOfFrame endOfFrame = HelperFunctions.waitForEndOfFrame;
		for (int i = 0; i < frameRepeats; i++)
		{
			if (ScrollingList.ScrollView.shouldMove)
				ScrollingList.ShowEntry(focusIndex);

			yield return endOfFrame;
		}
	}

	public override void Activate()
	{
		base.Activate();

		if (ParentShopMenu != null)
			ParentShopMenu.UpdateCurrencyDisplay(bestCostType);

		Sizer.ForceRefresh();
	}

	public virtual void RefreshData()
	{
		if (!HasLoaded)
			return;

		for (int i = 0; i < shopListEntries.Count; i++)
			shopListEntries[i].RefreshData();

		Sizer.ForceRefresh();
	}

	protected ShopListEntry GetShopListEntryPrefab(GWShopData shopData)
	{
		// The parent menu's prefab is used first, then the base prefab. If that is also null, the
		// caller skips the entry.
		ShopListEntry newEntry = null;
		if (ParentShopMenu != null)
			newEntry = ParentShopMenu.GetShopListEntryPrefab(shopData);

		if (newEntry == null)
			newEntry = BaseShopListEntryIfNotFoundPrefab;
		return newEntry;
	}
}
