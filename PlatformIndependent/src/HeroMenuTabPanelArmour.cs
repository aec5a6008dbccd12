/*
 * Lists one HeroMenuArmourDisplayItem per avatar skin in world data, inside a scrolling list.
 * CreateEntries builds the entries. UpdateEntryData schedules UpdateEntryDataAsync at end of
 * frame, which sorts the skins, fills each entry, marks the equipped one, and prices or hides
 * unowned skins by shop data. It also counts cash-priced skins, so the store opens on Activate and
 * closes when none remain. RefreshEntryData and UpdateEntryDataCoroutine keep one pending update
 * per panel, and RefreshData spreads a refresh to every armour panel under the parent tab menu.
 */
using System;
using System.Collections;
using UnityEngine;

public class HeroMenuTabPanelArmour : GWHeroMenuTabPanel
{
	public HeroMenuArmourDisplayItem HeroMenuArmourDisplayItemPrefab;

	public GWButtonScrollingList ScrollingList;

	public UIDragScrollView DragScrollViewParent;

	public GameObject ScrollingListParent;

	private HeroMenuArmourDisplayItem[] ArmourItems;

	private int EquippedIndex;

	/// <summary>
	/// Counted in UpdateEntryDataAsync; above zero, Activate opens the store.
	/// </summary>
	private int RealMoneyArmourSetsAvailableForPurchase;

	private Coroutine UpdateEntryDataCoroutine;

	private bool RefreshEntryData = true;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		CreateEntries();
		RefreshEntryData = true;
		UpdateEntryData();
	}

	public override void Activate()
	{
		base.Activate();
		if (RealMoneyArmourSetsAvailableForPurchase > 0)
		{
			GWShopDataMgr.OpenStore();
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		GWShopDataMgr.CloseStore();
	}

	protected override void RefreshData()
	{
		base.RefreshData();
		RefreshEntryData = true;
		if (ParentTabPanelMenu.TabButtons != null)
		{
			// With tab buttons present, every armour panel among them is flagged and updated;
			// otherwise only this panel updates, and only when it or an armour panel is active.
			for (int i = 0; i < ParentTabPanelMenu.TabButtons.Count; i++)
			{
				if (!(ParentTabPanelMenu.TabButtons[i] == null))
				{
					HeroMenuTabPanelArmour heroMenuTabPanelArmour = ParentTabPanelMenu.TabButtons[i].ActivatedPanel as HeroMenuTabPanelArmour;
					if (!(heroMenuTabPanelArmour == null))
					{
						heroMenuTabPanelArmour.RefreshEntryData = true;
						heroMenuTabPanelArmour.UpdateEntryData();
					}
				}
			}
		}
		else if (ParentTabPanelMenu.ActiveTabIndex == TabIndex || ParentTabPanelMenu.ActivePanel is HeroMenuTabPanelArmour)
		{
			UpdateEntryData();
		}
	}

	private void CreateEntries()
	{
		AvatarSkin[] avatarSkins = GWGameState.Inst.WorldData.AvatarSkins;
		// When the skin count differs, the old entries are destroyed and the array is resized to
		// match.
		if (ArmourItems == null || ArmourItems.Length != avatarSkins.Length)
		{
			if (ArmourItems != null)
			{
				for (int index = ArmourItems.Length - 1; index >= 0; index--)
				{
					if (ArmourItems[index] != null)
					{
						UnityEngine.Object.Destroy(ArmourItems[index].gameObject);
					}
				}
			}
			ArmourItems = new HeroMenuArmourDisplayItem[avatarSkins.Length];
		}
		HeroMenuArmourDisplayItem heroMenuArmourDisplayItem = null;
		int panelDepth = ((GetComponent<UIPanel>() != null) ? GetComponent<UIPanel>().depth : 0);
		for (int i = 0; i < avatarSkins.Length; i++)
		{
			heroMenuArmourDisplayItem = UnityEngine.Object.Instantiate(HeroMenuArmourDisplayItemPrefab).GetComponent<HeroMenuArmourDisplayItem>();
			ScrollingList.AddNewEntry(heroMenuArmourDisplayItem);
			heroMenuArmourDisplayItem.Init(ParentTabPanelMenu);
			heroMenuArmourDisplayItem.ParentDragScrollView = DragScrollViewParent;
			heroMenuArmourDisplayItem.SetClippingPanelDepth(panelDepth);
			ArmourItems[i] = heroMenuArmourDisplayItem;
		}
		ScrollingList.ItemSizer.ForceRefresh();
		// Requires at least one skin; an empty skin list makes this index fail.
		InitialSelection = ArmourItems[0];
	}

	private void UpdateEntryData()
	{
		// While an update is pending or running, further requests are absorbed, and a request made
		// during that time leaves RefreshEntryData set for the next call.
		if (RefreshEntryData && UpdateEntryDataCoroutine == null)
		{
			// The handle stays non-null until UpdateEntryDataAsync finishes, which blocks
			// rescheduling.
			UpdateEntryDataCoroutine = HelperFunctions.DoActionAtEndOfFrame(delegate
			{
				GWGameState.Inst.StartCoroutine(UpdateEntryDataAsync());
			});
		}
	}

	private IEnumerator UpdateEntryDataAsync()
	{
		Debug.Log("UpdateEntryDataAsync: " + base.gameObject.name);
		RefreshEntryData = false;
		AvatarSkin[] avatarSkins = GWGameState.Inst.WorldData.AvatarSkins;
		if (ArmourItems == null || ArmourItems.Length != avatarSkins.Length)
		{
			CreateEntries();
		}
		int skinBodyId = HeroMenuArmourDisplayItemPrefab.SetCostume ? GWGameState.Inst.UserData.Skin_Costume : GWGameState.Inst.UserData.Skin_Body;
		GWShopData[] allAvatarShopData = GWShopDataMgr.Inst.GetAllShopDataForRewardType(GWShopData.RewardTypes.Skin);
		bool updateSizer = false;
		int updatesAtATime = ScrollingList.OnscreenElementCount + 1;
		int startIndex = ScrollingList.GetFirstOnscreenElementIndex();
		// Sorts the world data array in place, so entry indices and EquippedIndex refer to the
		// sorted order.
		Array.Sort(avatarSkins, SortAvatarSkins);
		RealMoneyArmourSetsAvailableForPurchase = 0;
		for (int i = 0; i < ArmourItems.Length; i++)
		{
			// Starts at the first onscreen entry and wraps so visible entries fill first; with 10
			// entries and start 7 the order is 7, 8, 9, 0 through 6.
			int skinIndex = (startIndex + i) % ArmourItems.Length;
			if (avatarSkins[skinIndex].Id == skinBodyId)
			{
				EquippedIndex = skinIndex;
			}
			HeroMenuArmourDisplayItem heroMenuArmourDisplayItem = ArmourItems[skinIndex];
			heroMenuArmourDisplayItem.InitialiseArmour(avatarSkins[skinIndex], avatarSkins[skinIndex].Id == skinBodyId, skinIndex, this);
			// Unowned skins with shop data are shown and priced; those without are hidden and
			// unlinked. Owned skins have their price cleared.
			if (!avatarSkins[skinIndex].Owned)
			{
				GWShopData shopData = Array.Find(allAvatarShopData, (GWShopData el) => ShopListEntry.GetRewardDataFromShopType(el, GWShopData.RewardTypes.Skin) == avatarSkins[skinIndex].Id);
				if (shopData != null)
				{
					if (!heroMenuArmourDisplayItem.gameObject.activeSelf)
					{
						heroMenuArmourDisplayItem.gameObject.SetActive(true);
						heroMenuArmourDisplayItem.SetHiddenFromLinks(false);
						updateSizer = true;
					}
					heroMenuArmourDisplayItem.SetCost(shopData);
					if (shopData.GetCostType() == GWShopData.CostTypes.Cash)
					{
						RealMoneyArmourSetsAvailableForPurchase++;
					}
				}
				else
				{
					heroMenuArmourDisplayItem.gameObject.SetActive(false);
					heroMenuArmourDisplayItem.SetHiddenFromLinks(true);
					updateSizer = true;
					if (GWShopDataMgr.IsAllShopDataReady)
					{
						Debug.LogWarning("Failed to find shop data for: " + avatarSkins[skinIndex].ReferenceName);
					}
				}
			}
			else
			{
				heroMenuArmourDisplayItem.ClearCostObjects();
			}
			// Pauses a frame every updatesAtATime entries; with 4 onscreen, that is after i = 5,
			// 10 and so on.
			if (i != 0 && i % updatesAtATime == 0)
			{
				yield return null;
			}
		}
		if (RealMoneyArmourSetsAvailableForPurchase == 0)
		{
			GWShopDataMgr.CloseStore();
		}
		if (updateSizer)
		{
			ScrollingList.ItemSizer.ForceRefresh();
		}
		UpdateEntryDataCoroutine = null;
	}

	public void SetNewArmour(int newArmourIndex)
	{
		ArmourItems[EquippedIndex].SetArmourSelected(false);
		EquippedIndex = newArmourIndex;
		ArmourItems[EquippedIndex].SetArmourSelected(true);
	}

	private int SortAvatarSkins(AvatarSkin a, AvatarSkin b)
	{
		// Negated so owned skins sort first. Ties go by total bonus ascending, so 10+0+5=15 comes
		// before 20, and then by localized name.
		int comparison = -a.Owned.CompareTo(b.Owned);
		if (comparison == 0)
		{
			comparison = (a.Bonus_Gold + a.Bonus_Souls + a.Bonus_XP).CompareTo(b.Bonus_Gold + b.Bonus_Souls + b.Bonus_XP);
			if (comparison == 0)
			{
				comparison = LocalizationMgr.GetText(a.Name).CompareTo(LocalizationMgr.GetText(b.Name));
			}
		}
		return comparison;
	}
}
