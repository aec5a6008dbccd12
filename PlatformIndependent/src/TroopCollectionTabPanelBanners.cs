/*
 * Shows every released banner as a selectable list entry and lets the player set the selected
 * team's banner by clicking one. CreateBannersList builds the entries once, sorted by localized
 * name. RefreshBannersList then hides or shows each entry through IsBannerInFilter and defers list
 * sizing and navigation links to the end of the frame. SelectedBannerIndex is an index into
 * BannerEntries that is shared by activation, team changes and clicks, and it must be kept in
 * range of that list. The static IsMonoBanner helpers classify a banner by how many mana colours
 * it boosts.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using GooglePlayGames;
using Facebook.Unity;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.Purchasing;


public class TroopCollectionTabPanelBanners : TroopCollectionTabPanel
{
	public TroopCollectionBannerDisplayItem BannerDisplayPrefab;
	public GWButtonScrollingList BannerList;
	public UIDragScrollView DragScrollParent;
	/// <summary>
	/// Null until CreateBannersList runs, and after that holds one entry per released banner in
	/// sorted order, so an entry index also identifies its banner.
	/// </summary>
	public List<TroopCollectionBannerDisplayItem> BannerEntries { get; private set; }

	public GameObject SelectTeamMessage;
	public GameObject NoBannersInFilterMessage;

	/// <summary>
	/// Set after the first activation so the forced sizer refresh runs only once.
	/// </summary>
	bool ListResized = false;
	int SelectedBannerIndex = 0;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		
		// Does nothing while BannerEntries is still null, so filtering only takes effect after
		// CreateBannersList has built the entries.
		RefreshBannersList();
	}

	public override void Activate()
	{
		// Set to visible FIRST.
		base.Activate();
		gameObject.SetActive(true);

		// In theory, resize to fit
		if (!ListResized)
		{
			BannerList.ItemSizer.ForceRefresh();
			for (int i = 0; i < BannerEntries.Count; i++)
			{
				BannerEntries[i].ManaParentSizer.ForceRefresh();
			}
			ListResized = true;
		}

		// Position of the team's banner counted among visible entries only, which is what the
		// scrolling list needs to scroll to it.
		int shownBannerIndex = 0;

		// Deselect the previously selected banner, if valid
		if (SelectedBannerIndex >= 0 &&
			SelectedBannerIndex < BannerEntries.Count &&
			BannerEntries[SelectedBannerIndex] != null)
		{
			BannerEntries[SelectedBannerIndex].SetBannerSelected(false);
		}
		// Falls back to index 0 when no team is selected or the team's banner has no entry.
		SelectedBannerIndex = FindSelectedTeamBannerIndex(out shownBannerIndex);

		// If list is not on the right spot, show it.
		BannerList.SetShownEntryIndex(shownBannerIndex);
		BannerList.ShowEntry(shownBannerIndex);

		// If no team is selected, show prompt to pick one
		if (!CollectionMenuParent.TeamList.TeamIsSelected)
		{
			SetSelectTeamMessageActive(true);
		}
		else
		{
			SetSelectTeamMessageActive(false);
			BannerEntries[SelectedBannerIndex].SetBannerSelected(true);
			InitialSelection = BannerEntries[SelectedBannerIndex];

			//If it's not active anymore, find the first open banners.
			if (!InitialSelection.gameObject.activeSelf)
			{
				int firstActiveIndex = BannerList.FindFirstActiveEntryIndex(0, true);
				if (firstActiveIndex >= 0 && firstActiveIndex < BannerEntries.Count)
				{
					InitialSelection = BannerEntries[firstActiveIndex];
				}
			}
		}

		// Set initially selected object
		if (InitialSelection != null && InitialSelection.gameObject.activeSelf)
		{
			Menu.SelectedElement = InitialSelection;

			if (Menu.SelectedElement != null)
			{
				// The entry is highlighted only while the team list does not hold focus, so one
				// focus highlight shows at a time.
				Menu.SelectedElement.Selected = !CollectionMenuParent.TeamList.HasFocus;
			}
		}
	}

	public override void Deactivate()
	{
		gameObject.SetActive(false);
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			// Up or Down, or Left on the first visible entry, leaves the banner grid and hands
			// focus back to the team list.
			if (controllerEvent.Button == GameController.Buttons.DPadUp ||
				controllerEvent.Button == GameController.Buttons.DPadDown ||
				(controllerEvent.Button == GameController.Buttons.DPadLeft && Menu.SelectedElement == BannerList.ListEntries[BannerList.FindFirstActiveEntryIndex(0, false)]))
			{
				CollectionMenuParent.SelectTeamList();
				return true;
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public void CreateBannersList()
	{
		//Get all banners
		List<KingdomData> releasedBanners = KingdomDataMgr.Inst.GetReleasedKingdoms(-1, true);

		//Create display list items
		if (BannerEntries == null)
			BannerEntries = new List<TroopCollectionBannerDisplayItem>();

		// Sorting before the loop makes entry index i match releasedBanners[i], which the click
		// handler relies on when it captures both the id and i.
		releasedBanners.Sort((a, b) => a.LocalizedName.CompareTo(b.LocalizedName));

		for (int i = 0; i < releasedBanners.Count; i++)
		{
			TroopCollectionBannerDisplayItem bannerDisplay = Instantiate(BannerDisplayPrefab);
			BannerList.AddNewEntry(bannerDisplay);
			bannerDisplay.Init(CollectionMenuParent);
			bannerDisplay.ParentDragScrollView = DragScrollParent;
			SetBannerOnClickEvent(ref bannerDisplay, releasedBanners[i].Id, i);

			BannerEntries.Add(bannerDisplay);

			BannerEntries[i].SetBannerSelected(false);
			BannerEntries[i].SetBannerData(releasedBanners[i]);
		}
	}

	public void RefreshBannersList()
	{
		if (BannerEntries == null)
			return;

		// In arena mode only the arena banner is available
		List<KingdomData> teamBanners = CollectionMenuParent.IsArenaMode ? new List<KingdomData>() { GWGameState.Inst.KingdomDataMgr.GetKingdomData(3000) } : CollectionMenuParent.Kingdoms;
		if (teamBanners == null)
			return;
		
		TroopCollectionMenu.FilterData FilterData = CollectionMenuParent.BannersFilter;

		bool ownsBanner;
		int bannerId;
		for (int i = 0; i < BannerEntries.Count; i++)
		{
			bannerId = BannerEntries[i].BannerId;
			// A banner counts as owned when its id appears among the team banners; in arena mode
			// that list holds only the banner with id 3000.
			ownsBanner = teamBanners.FindIndex(el => el.Id == bannerId) >= 0;
			BannerEntries[i].gameObject.SetActive(IsBannerInFilter(FilterData, bannerId, ownsBanner, BannerEntries[i].BannerName.text, BannerEntries[i].BannerKingdom.text, CollectionMenuParent.IsArenaMode));
			BannerEntries[i].RefreshTextures();
		}

		// Sizing and linking wait until the end of the frame, after the SetActive changes above
		// have taken effect.
		HelperFunctions.DoActionAtEndOfFrame (RefreshSizerAndLinks);
	}

	public static bool IsMonoBanner(int bannerId)
	{
		int monoColor;
		return IsMonoBanner(bannerId, out monoColor);
	}
	
	public static bool IsMonoBanner(int bannerId, out int monoColor)
	{
		int[] manaBonuses = Hero.GetKingdomManaBonuses(bannerId);
		return IsMonoBanner(manaBonuses, out monoColor);
	}
	
	/// <summary>
	/// A banner is mono when exactly one mana colour has a positive bonus; negative bonuses are
	/// ignored. For example, bonuses {0,2,0} give true with monoColor 1, bonuses {0,2,1} give false
	/// with monoColor -1, and an array with nothing above zero gives false with -1.
	/// </summary>
	public static bool IsMonoBanner(int[] manaBonuses, out int monoColor)
	{
		monoColor = -1;
		if (manaBonuses == null)
			return false;

		// Null means no positive colour has been seen yet, true means exactly one, and false means
		// a second one was found, which ends the loop.
		bool? isMono = null;
		for (int i = 0; i < manaBonuses.Length; i++)
		{
			if (manaBonuses[i] > 0)
			{
				if (!isMono.HasValue)
				{
					isMono = true;
					monoColor = i;
				}
				else if (isMono.Value)
				{
					isMono = false;
					monoColor = -1;
					break;
				}
			}
		}
		return isMono ?? false;
	}

	/// <summary>
	/// The checks run in this order: arena mode, release state, the mana colour filter, the
	/// ownership filter and then the keyword; the first check that fails returns false. The keyword
	/// check returns its own result, so the final true is reached only when no keyword is set.
	/// </summary>
	public static bool IsBannerInFilter(TroopCollectionMenu.FilterData bannerFilter, int bannerId, bool ownsBanner, string localizedBanner = "", string localizedBannerKingdom = "", bool isArenaMode = false)
	{
		// In arena mode only the arena banner passes
		if (isArenaMode)
			return bannerId == 3000;

		//Check if Banner is available
		if (!KingdomDataMgr.Inst.IsKingdomReleased(bannerId) && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
			return false;

		// Skip if banner has no mana
		int[] manaBonuses = Hero.GetKingdomManaBonuses(bannerId);

		// A banner whose CountUpValues result on its bonuses is zero is dropped before any colour
		// filter applies.
		int usedBannerColoursCount = manaBonuses.CountUpValues();
		if (usedBannerColoursCount == 0)
		{
			return false;
		}

		GemColor bannerColor;
		List<GemColor> excludeColours = bannerFilter.FilterExcludeManaColor;
		List<GemColor> includeColours = bannerFilter.FilterManaColor;
		
		// Should be impossible to filter for both inlcuding and excluding the same colour
		if (excludeColours.Count + includeColours.Count > 0)
		{
			// In all-colours mode a mono banner passes only if its single colour is among the
			// included colours. Any other banner must have a positive bonus in every included
			// colour and then also pass the excluded-colour loop.
			if (bannerFilter.FilterUseAllManaColours)
			{
				int monoColor = -1;
				bool isMono = IsMonoBanner(manaBonuses, out monoColor);
				bool allColorsPass = true;
				if (isMono && monoColor >= 0)
				{
					allColorsPass = includeColours.Contains((GemColor)monoColor);
				}
				else
				{
					for (int i = 0; i < includeColours.Count; i++)
					{
						if (manaBonuses[(int)includeColours[i]] <= 0)
						{
							allColorsPass = false;
							break;
						}
					}
					//Check every excluded colour, only if it already passed the check
					if (allColorsPass)
					{
						for (int i = 0; i < excludeColours.Count; i++)
						{
							if (manaBonuses[(int)excludeColours[i]] >= 0)
							{
								allColorsPass = false;
								break;
							}
						}
					}
				}


				// Check how many colors passed, if all were required, return
				if (!allColorsPass)
				{
					return false;
				}
			}
			else
			{
				// In any-colour mode a single match is enough: either a boosted colour that is
				// included or a reduced colour that is excluded. For example, bonuses {3,-1,0}
				// with red included and the second colour excluded pass on the first colour.
				bool anyColorPases = false;
				for (int i = 0; i < manaBonuses.Length; i++)
				{
					bannerColor = (GemColor)i;

					// Don't filter by colours banners don't give because it doesn't make sense....
					// The boxes are all checked by default.
					if ((manaBonuses[i] > 0 && includeColours.Contains(bannerColor)) || (manaBonuses[i] < 0 && excludeColours.Contains(bannerColor)))
					{
						anyColorPases = true;
						break;
					}
				}

				// Check if any color passed, if none pass, return
				if (!anyColorPases)
				{
					return false;
				}
			}
		}

		if (bannerFilter.FilterVisible != TroopCollectionMenu.FilterData.ShowType.All)
		{
			if (bannerFilter.FilterVisible == TroopCollectionMenu.FilterData.ShowType.Owned && !ownsBanner ||			//Only show owned banners but banner isn't owned
				bannerFilter.FilterVisible == TroopCollectionMenu.FilterData.ShowType.Unowned && ownsBanner)			//Only show unowned and banner is owned
			{
				return false;
			}
		}

		// Keyword
		string filterKeyword = bannerFilter.FilterKeyword;
		if (!string.IsNullOrEmpty(filterKeyword))
		{
			// The localized kingdom text is tested first and then the banner name; both tests
			// ignore case under the current culture.
			bool keywordResult = false;
			LocalizationMgr locMgr = LocalizationMgr.Inst;

			//For Banner
			if (localizedBannerKingdom.ContainsCaseInsenitive(filterKeyword, StringComparison.CurrentCultureIgnoreCase))
				keywordResult = true;
			else if (localizedBanner.ContainsCaseInsenitive(filterKeyword, StringComparison.CurrentCultureIgnoreCase))
				keywordResult = true;

			return keywordResult;
		}

		//All is clear return true
		return true;
	}

	public void RefreshSizerAndLinks()
	{
		//Refresh Sizer
		BannerList.ItemSizer.ForceRefresh();

		// Set links
		BannerList.HookUpAllActiveEntries (true);

		// When the filter hides every banner, focus moves to the team list and only the no-banners
		// message shows.
		if (BannerList.GetActiveEntryCount() == 0)
		{
			CollectionMenuParent.SelectTeamList();
			NoBannersInFilterMessage.SetActive(true);
			SetSelectTeamMessageActive(false);
		}
		else
		{
			int firstActiveE = BannerList.FindFirstActiveEntryIndex (0, true);
			BannerList.ShowEntry(firstActiveE);

			//Pick the active
			if (ParentTabPanelMenu.ActiveTabIndex == TabIndex)
			{
				Menu.SelectedElement = BannerEntries[firstActiveE];
				if (Menu.SelectedElement != null)
				{
					Menu.SelectedElement.Selected = !CollectionMenuParent.TeamList.HasFocus;
				}
			}

			SetSelectTeamMessageActive(!CollectionMenuParent.TeamList.TeamIsSelected);
			NoBannersInFilterMessage.SetActive(false);
		}

	}

	/// <summary>
	/// The closure captures the banner id and the entry index, so clicking the entry later sets
	/// that banner on the team.
	/// </summary>
	void SetBannerOnClickEvent(ref TroopCollectionBannerDisplayItem bannerItem, int bannerId, int entryIndex)
	{
		EventDelegate.Add(bannerItem.OnClick, delegate
		{
			SetTeamBanner(bannerId, entryIndex);
		});
	}

	void SetTeamBanner(int bannerId, int entryIndex)
	{
		// Clicking the banner that is already selected does nothing, so the team is not asked to
		// change its banner.
		if (SelectedBannerIndex == entryIndex)
			return;
		BannerEntries[SelectedBannerIndex].SetBannerSelected(false);
		
		CollectionMenuParent.TeamList.ChangeTeamBanner(bannerId);
		
		SelectedBannerIndex = entryIndex;
		BannerEntries[SelectedBannerIndex].SetBannerSelected(true);
	}

	public override void TeamListTeamChanged(bool teamUnselected)
	{
		//Leaving team, hide indicators until we select.
		SetSelectTeamMessageActive(teamUnselected);
		// When the team is deselected, the highlight is cleared and nothing else is selected until
		// a team is picked again.
		if(teamUnselected)
		{
			BannerEntries[SelectedBannerIndex].SetBannerSelected(false);
		}
		else
		{
			BannerEntries[SelectedBannerIndex].SetBannerSelected(false);
			int shownBannerIndex = 0;
			SelectedBannerIndex = FindSelectedTeamBannerIndex(out shownBannerIndex);
			// When the team's banner is hidden by the filter, the code falls back to the first
			// visible entry and selects that entry without highlighting it.
			if(BannerEntries[SelectedBannerIndex].gameObject.activeSelf)
			{
				BannerEntries[SelectedBannerIndex].SetBannerSelected(true);

				// If list is not on the right spot, show it.
				BannerList.SetShownEntryIndex(shownBannerIndex);
				BannerList.ShowEntry(shownBannerIndex);

				Menu.SelectedElement = BannerEntries[SelectedBannerIndex];
				CollectionMenuParent.TeamList.OnLostFocus();
			}
			else
			{
				int firstActiveIndex = BannerList.FindFirstActiveEntryIndex(0, false);
				if(firstActiveIndex >= 0)
				{
					SelectedBannerIndex = firstActiveIndex;
					// If list is not on the right spot, show it.
					BannerList.SetShownEntryIndex(shownBannerIndex);
					BannerList.ShowEntry(shownBannerIndex);

					Menu.SelectedElement = BannerEntries[SelectedBannerIndex];
					CollectionMenuParent.TeamList.OnLostFocus();
				}
			}
		}
	}

	void SetSelectTeamMessageActive(bool active)
	{
		SelectTeamMessage.SetActive(active);
		for (int i = 0; i < BannerEntries.Count; i++)
		{
			// An entry is disabled while the pick-a-team prompt shows, or while its own locked
			// overlay is visible.
			BannerEntries[i].Disabled = active || BannerEntries[i].LockedOverlay.activeSelf;
		}
	}

	int FindSelectedTeamBannerIndex(out int shownBannerIndex)
	{
		shownBannerIndex = 0;

		// The id is -1 when there is no team list, no team or no selected team; then the loop is
		// skipped and index 0 is returned.
		int bannerId = CollectionMenuParent.TeamList != null && CollectionMenuParent.TeamList.Team != null && CollectionMenuParent.TeamList.TeamIsSelected ? CollectionMenuParent.TeamList.Team.Banner : -1;

		// Ids from 0 to 2999 are logged as errors and replaced by 3000.
		if (bannerId < 3000 && bannerId >= 0)
		{
			Debug.LogError("Banner is not valid! Defaulting to Broken Spire banner", null);
			bannerId = 3000;
		}

		int result = 0;
		if (bannerId > -1)
		{
			int shownBannersCount = 0;
			// Only entries active in the hierarchy are counted before the match. For example, with
			// entries A visible, B hidden, C visible and D, a team banner D gives result 3 and
			// shownBannerIndex 2.
			for (int i = 0; i < BannerEntries.Count; i++)
			{
				if (bannerId == BannerEntries[i].BannerId)
				{
					result = i;
					shownBannerIndex = shownBannersCount;
					break;
				}
				else if (BannerEntries[i].gameObject.activeInHierarchy)
				{
					shownBannersCount++;
				}
			}
		}

		return result;
	}
}
