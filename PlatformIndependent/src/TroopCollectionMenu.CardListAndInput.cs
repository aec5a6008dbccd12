/*
 * Rebuilds the card grid of the collection menu and routes controller input for it.
 * BuildTroopListAsync runs the pets or AllTroops through IsInFilter and reuses or appends
 * TroopCardPosition slots. It sorts them on a threaded job, lays them out, and then creates card
 * objects only for rows near TopTroopCardYIndex through CreateVisibleTroopCardsAsync.
 * OnControllerEvent swallows input while the menu is busy or BuildTroopListCoroutine is set, and
 * the build clears that field as its last step. Otherwise input goes first to the team list, then
 * to the active panel, and then to the confirm, d-pad and trigger handling here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

	public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
	{
		#region Build Troop List
		/// <summary>
		/// The cached troop or pet only chooses which row ends up at the top after rebuilding. It
		/// does not have to pass the filter; when it is not found, row 0 is used.
		/// </summary>
		IEnumerator BuildTroopListAsync(TroopShim cachedTroopData, PetData cachedPetData)
		{
			// The loading screen is popped and the display area faded back in at the end, so both
			// must stay paired if early exits are added.
			GWMenuSuperSystem.Inst.PushLoadingScreen();
			CardDisplayArea.alpha = 0;
			// Every slot gives back its card object before its data is overwritten, so a reused
			// slot never shows a card built for older data.
			for(int i = 0; i < FilteredTroopCards.Count; i++)
				ReturnCardFromTroopCardPosition(FilteredTroopCards[i]);
			if(ReverseFilteredTroopCards != null)
			{
				ReverseFilteredTroopCards.Clear();
			}
			// The reversed list is rebuilt from the sorted list further down. Until then it stays
			// null.
			ReverseFilteredTroopCards = null;
			yield return null;
			int cardCount = 0;
			if (IsDisplayingPets)
			{
				foreach(PetData pet in PetDataMgr.Inst.Pets)
				{
					if(IsInFilter(pet))
					{
						// Existing slots are reused in order and extra ones are appended. For
						// example, with 10 slots and 14 matching pets, slots 0-9 are overwritten
						// and four new slots with Index 10-13 are added. The other data field is
						// cleared because slot lookups test TroopData before PetInfoData.
						if (cardCount < FilteredTroopCards.Count)
						{
							FilteredTroopCards[cardCount].PetInfoData = pet;
							FilteredTroopCards[cardCount].TroopData = null;
						}
						else
						{
							FilteredTroopCards.Add(new TroopCardPosition { Index = cardCount, PetInfoData = pet});
						}
						cardCount++;
					}
				}
			}
			else
			{
				for (int i = 0; i < AllTroops.Length; i++)
				{
					TroopShim troop = AllTroops[i];
					if (IsInFilter(troop))
					{
						if (cardCount < FilteredTroopCards.Count)
						{
							// Set to null so a slot that held a pet in the last build is treated
							// as a troop slot.
							FilteredTroopCards[cardCount].PetInfoData = null;
							FilteredTroopCards[cardCount].TroopData = troop;
						}
						else
						{
							FilteredTroopCards.Add(new TroopCardPosition { Index = cardCount, TroopData = troop});
						}
						cardCount++;
					}
				}
			}
			yield return null;
			// Surplus slots from a longer previous list are dropped. With 10 slots and 6 matches,
			// this calls RemoveRange(6, 4).
			if(cardCount < FilteredTroopCards.Count)
			{
				FilteredTroopCards.RemoveRange(cardCount, FilteredTroopCards.Count - cardCount);
			}
			// The callback swaps in the sorted list, and the loop polls IsDone once per frame, so
			// nothing below touches FilteredTroopCards until the job reports done.
			ThreadedJob job = TroopCollectionSortThreadedJob.SortTroopData(this, (sortedData) =>
			{
				FilteredTroopCards = sortedData;
			}, FilteredTroopCards);
			while (!job.IsDone)
				yield return null;
			yield return null;
			// The reversed copy is taken after sorting, so it mirrors the final sorted order.
			ReverseFilteredTroopCards = new List<TroopCardPosition>(FilteredTroopCards);
			ReverseFilteredTroopCards.Reverse();
			// Update is given the slot's sorted index i. The card position is then read from
			// TroopLayoutData using pos.Index.
			for (int i = 0; i < FilteredTroopCards.Count; i++)
			{
				TroopCardPosition pos = FilteredTroopCards[i];
				pos.Update(TroopLayoutData, i);
				pos.CardPosition = TroopLayoutData.GetCardPosition(pos.Index);
			}
			// Restores the scroll row of the cached item by matching TroopData or PetInfoData with
			// ==. If nothing matches, the list starts at row 0.
			if (cachedTroopData != null || cachedPetData != null)
			{
				TroopCardPosition troopPos = FilteredTroopCards.Find(e => (e.TroopData != null && e.TroopData == cachedTroopData) || (e.PetInfoData != null && e.PetInfoData == cachedPetData));
				if(troopPos != null)
				{
					TopTroopCardYIndex = troopPos.Y;
				}
				else
				{
					TopTroopCardYIndex = 0;
				}
			}
			else
			{
				TopTroopCardYIndex = 0;
			}
			
			// Waits on the returned Coroutine, so the selection and scroll steps below run only
			// after the visible cards exist.
			yield return CreateVisibleTroopCards();

			if (SelectedElement != null)
			{
				// A selected card is replaced by the card in column 0 of the top row. It is only
				// marked selected when the team list does not have focus.
				if (SelectedElement is TroopCard || SelectedElement is PetCard)
				{
					SelectedElement.Selected = false;
					TroopCardPosition startPos = FilteredTroopCards.Find(e => e.Y == TopTroopCardYIndex && e.X == 0);
					SelectedElement = FilteredTroopCards.Count == 0 || startPos  == null ? null : startPos.GetCardSelectionElement();
					if (SelectedElement != null)
					{
						SelectedElement.Selected = !TeamListActive;
					}
					TroopsGroup.transform.localPosition = Vector3.zero;
				}
			}
			// Also reached when the filter left no cards, so focus falls back to the team list.
			if (SelectedElement == null)
			{
				SelectTeamList();
			}
			if (FilteredTroopCards.Count > 0)
			{
				TroopCardPosition tPos = FilteredTroopCards.Find(e => e.Y == TopTroopCardYIndex && e.X == 0);
				if(tPos != null)
				{
					ScrollToTroop(tPos, true);
				}
			}

			// The empty-list message is shown exactly when no slot passed the filter.
			NoItemsToDisplayGroup.SetActive(FilteredTroopCards.Count == 0);
			GWMenuSuperSystem.Inst.PopLoadingScreen();
			yield return HelperFunctions.FadeWidget(CardDisplayArea, CardDisplayArea.alpha, 1f, 0.15f);

			// Clearing this field re-enables OnControllerEvent, which swallows every event while
			// it is set.
			BuildTroopListCoroutine = null;
		}
		/// <summary>
		/// The coroutine runs on GWGameState.Inst, and callers such as BuildTroopListAsync can
		/// yield on the returned Coroutine.
		/// </summary>
		public Coroutine CreateVisibleTroopCards(Action onComplete = null)
		{
			return GWGameState.Inst.StartCoroutine(CreateVisibleTroopCardsAsync(onComplete));
		}
		public IEnumerator CreateVisibleTroopCardsAsync(Action onComplete)
		{
			// Cards exist only for rows top-1 through top+2. With top row 5 that is rows 4-7; with
			// top row 0 it is rows 0-2. Slots outside the window hand their cards back.
			int minRange = Math.Max(TopTroopCardYIndex - 1, 0);
			int maxRange = TopTroopCardYIndex + 2;
			int initCardCount=0;
			for (int i = 0; i < FilteredTroopCards.Count; i++)
			{
				TroopCardPosition pos = FilteredTroopCards[i];
				if (pos.Y >= minRange && pos.Y <= maxRange)
				{
					if (IsDisplayingPets)
					{
						// Slots that already hold a pet card are skipped and do not count toward
						// the per-row frame yield.
						if (pos.PetCard != null) { continue; }

						PetCardPet petCard = null;
						PetData petData = pos.PetInfoData;
						string info = string.Format("P: {0} - {1}", petData.Id, petData.LocalizedName);
						petCard = PetCardMgr.GetPetCard(TroopsGroup, PetCard.CardStyles.Pet, info, true) as PetCardPet;
						petCard.Init(this);
						petCard.ShowSelectedGroup = true;
						petCard.InitData(petData, true, UserData);
						petCard.ShowQuantityAmount(pos.GetAmount());
						petCard.Selected = false;
						petCard.gameObject.SetActive(true);
						petCard.transform.localPosition = pos.CardPosition;
						petCard.transform.localScale = Vector3.one * TroopLayoutData.CardScale;
						petCard.SetProfileUpdates(true);
						petCard.ParentDragNotifier = DragNotifier.gameObject;
						pos.PetCard = petCard;
						initCardCount++;
					}
					else
					{
						// An existing troop card is kept, but its image is reloaded when either
						// texture is missing.
						if (pos.TroopCard != null)
						{
							if((pos.TroopCard.TroopImage != null && pos.TroopCard.TroopImage.mainTexture == null) ||
								(pos.TroopCard.SpellImage != null && pos.TroopCard.SpellImage.mainTexture == null))
							{
								pos.TroopCard.TroopImageDirty = true;
								pos.TroopCard.SetTroopImage();
							}
							continue;
						}
						else
						{
							TroopCardLarge troopCard = null;
							TroopShim troopData = pos.TroopData;
							// Heroes are shown through their weapon, so the card, its label and
							// ownership all come from the weapon rather than the troop.
							bool isHero = pos.TroopData.IsHero;

							string info;
							bool owned = false;
							if (isHero)
							{
								Weapon weapon = troopData.GetWeapon();
								Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
								info = string.Format("W: {0} - {1}", weapon.Id, LocalizationMgr.Inst.GetEntry(weaponSpell.Name));
								troopCard = GetTroopCardFromStack(isHero, info, true) as TroopCardLarge;
								troopCard.UseWeaponRarity = true;
								troopCard.InitHeroWeapon(this, weapon.Id);
								// Ownership is checked against the weapon id stored in the card's
								// WeaponOverride.
								owned = UserData.OwnsWeapon(troopCard.TroopData.WeaponOverride);
							}
							else
							{
								info = string.Format("T: {0} - {1}", troopData.Id, troopData.Troop.GetTroopLocalizedName());
								troopCard = GetTroopCardFromStack(isHero, info, true) as TroopCardLarge;
								
								TroopCardLargeTroop troopCardLargeTroop = troopCard as TroopCardLargeTroop;
								troopCardLargeTroop.ShowUpgradeIcon = true;
								troopCardLargeTroop.ShowRefundIcon = true;
								troopCard.Init(this, troopData.Id, TroopCard.CardStyles.LargeTroop, 0, true);
								owned = troopCard.TroopData.IsOwned;
							}
							TroopShim newTroopData = troopCard.TroopData;
							// Team usage is filled in only when the troop has progress and a team
							// is selected in the team list.
							if (newTroopData.Progress != null && TeamList != null && TeamList.TeamIsSelected)
							{
								Team activetTeam = TeamList.SelectedTeam.TeamData;
								newTroopData.TeamUsage = activetTeam.GetUsageCount(troopData.Id);
							}
							troopCard.Selected = false;
							troopCard.gameObject.SetActive(true);
							// Unowned cards get the overlay and have their stats hidden.
							troopCard.SetUnownedOverlayActive(!owned);
							troopCard.SetStatsVisible(owned);
							troopCard.UpdateQuantity();
							troopCard.transform.localPosition = pos.CardPosition;
							troopCard.transform.localScale = Vector3.one * TroopLayoutData.CardScale;

							troopCard.SetProfileUpdates(true);
							troopCard.ParentDragNotifier = DragNotifier.gameObject;
							pos.TroopCard = troopCard;
							initCardCount++;
						}
					}
					// Yields one frame after each full row of newly created cards. With
					// TroopsInRow of 4, it yields after the 4th, 8th, and so on.
					if(initCardCount % TroopLayoutData.TroopsInRow == 0) { yield return null; }
				}
				else
				{
					ReturnCardFromTroopCardPosition(pos);
				}
			}
			// onComplete runs only after every slot has been visited, including the slots whose
			// cards were returned.
			if(onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// A slot with TroopData is scored as a troop, and any other slot is scored as a pet.
		/// </summary>
		int GetUpgradableValue(TroopCardPosition cardPosition)
		{
			if(cardPosition.TroopData != null)
			{
				return GetUpgradableValue(cardPosition.TroopData);
			}
			else
			{
				return GetUpgradableValue(cardPosition.PetInfoData);
			}
		}

		/// <summary>
		/// Unowned pets score 0. Owned pets start at 1 at max level or 2 otherwise, then get +1 if
		/// they can level and +2 if they can ascend. A pet that is not maxed, can level and can
		/// ascend scores 2+1+2 = 5.
		/// </summary>
		int GetUpgradableValue(PetData pet)
		{
			if (pet == null) { return 0; }
			PetDataProgress progress = UserData.GetPetProgress(pet.Id);
			if (progress == null || !progress.OwnsPet()) { return 0; }

			int value = progress.IsMaxLevel() ? 1 : 2;
			if (progress.CanLevel()) { value++; }
			if (progress.CanAscend()) { value+=2; }
			
			return value;
		}

		/// <summary>
		/// A shim without Troop scores as a hero weapon: 1 if owned, +1 if it can level, otherwise
		/// 0. A troop with progress scores 1, +1 for trait upgrades and +2 for ascension, so at
		/// most 4.
		/// </summary>
		int GetUpgradableValue(TroopShim troop)
		{
			if(troop == null || troop.Troop == null)
			{
				if(troop != null && troop.IsHero)
				{
					int weaponId = troop.GetWeapon().Id;
					int value = GWGameState.Inst.UserData.OwnsWeapon(weaponId) ? 1 : 0;
					if(GWGameState.Inst.UserData.CanWeaponLevel(weaponId))
					{
						value++;
					}
					return value;
				}
				return 0;
			}
			GWTroopDataProgress progress = troop.Troop.GetProgress();
			if(progress == null) { return 0; }
			int val = 1;
			if(progress.CanUpgradeTraits())
			{
				val++;
			}
			if(progress.CanAscend())
			{
				val += 2;
			}
			return val;
		}

		/// <summary>
		/// The checks run cheapest-first and any failing check rejects the pet. This always returns
		/// false outside Pets mode.
		/// </summary>
		bool IsInFilter(PetData petData)
		{
			if (petData == null || UIMode != UIModes.Pets)
				return false;
			bool digsPet = UserData.DoesOwnPet(petData.Id);
			// && binds tighter than ||, so these are three separate reject clauses. Exclusive pets
			// the user does not own are hidden whatever the visibility filter is.
			if (!digsPet && ActiveFilter.FilterVisible == FilterData.ShowType.OwnedOnly
				|| (digsPet && ActiveFilter.FilterVisible == FilterData.ShowType.Unowned)
				|| (!digsPet && petData.Exclusive))
				return false;
			if (!petData.IsReleased && !digsPet && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
				return false;
			KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(petData.KingdomId);
			if (kingdomData == null)
				return false;
			if (!kingdomData.Used && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
				return false;
			if (ActiveFilter.FilterKingdom != -1 && petData.KingdomId != ActiveFilter.FilterKingdom)
				return false;
			if (ActiveFilter.FilterPetType != PetData.EffectType.All && ActiveFilter.FilterPetType != petData.Effect)
				return false;
			// An empty colour set passes. In all-colours mode, every chosen colour must be
			// present; otherwise any one is enough. For filter {Red, Blue} and a Red-only pet,
			// all-colours mode rejects it and any-colour mode accepts it.
			GemColor[] colors = ActiveFilter.FilterManaColor.ToArray();
			bool foundColor = colors.Length == 0;
			if(!foundColor)
			{
				if (ActiveFilter.FilterUseAllManaColours)
				{
					foundColor = true;
					for (int i = 0; i < colors.Length; i++)
					{
						if (!petData.ManaColors.HasColor(colors[i]))
						{
							foundColor = false;
							break;
						}
					}
				}
				else
				{
					for (int i = 0; i < colors.Length; i++)
					{
						if (petData.ManaColors.HasColor(colors[i]))
						{
							foundColor = true;
							break;
						}
					}
				}
			}
			// Excluded colours are only checked when the include test passed. Any excluded colour
			// on the pet rejects it.
			colors = ActiveFilter.FilterExcludeManaColor.ToArray();
			if (foundColor && colors.Length > 0)
			{
				for (int i = 0; i < colors.Length; i++)
				{
					if (petData.ManaColors.HasColor(colors[i]))
					{
						foundColor = false;
						break;
					}
				}
			}
			if (!foundColor)
				return false;
			// The keyword test comes last, so its result is the final answer.
			string keyword = ActiveFilter.FilterKeyword;
			if (!string.IsNullOrEmpty(keyword))
			{
				return PetDataContainsKeyword(petData, keyword);
			}
			return true;
		}

		/// <summary>
		/// Weapons appear only while FilterShowWeapons is on and troops only while it is off. After
		/// that the rules differ per kind, and then colour, kingdom, spell and keyword checks apply
		/// in that order.
		/// </summary>
		bool IsInFilter(TroopShim troopData)
		{
			if (troopData == null)
				return false;

			bool isWeapon = troopData.IsHero;
			if (isWeapon != ActiveFilter.FilterShowWeapons)
				return false;

			// A weapon's kingdoms replace the shim's own KingdomData below, so the kingdom filter
			// works on the weapon's kingdom.
			KingdomData[] kingdomDataArray = troopData.KingdomData;
			if(isWeapon)
			{
				Weapon weapon = troopData.GetWeapon();
				if(weapon == null || !weapon.IsReleased)
				{
					if(!GWGameState.ShowUnreleasedTroopsAndKingdoms)
						return false;
				}
				bool owned = UserData.OwnsWeapon(troopData.WeaponOverride);
				if(!owned && ActiveFilter.FilterVisible == FilterData.ShowType.OwnedOnly ||
					(owned && ActiveFilter.FilterVisible == FilterData.ShowType.Unowned))
					return false;
				if (ActiveFilter.FilterWeaponType != "All" && !weapon.Type.ContainsCaseInsenitive(ActiveFilter.FilterWeaponType))
					return false;
				kingdomDataArray = KingdomDataMgr.Inst.GetKingdomDataAsArray(weapon.KingdomId);
			}
			else
			{
				// Unreleased or invisible troops stay visible when the user holds any, or when
				// unreleased content is shown.
				if(!troopData.Troop.IsReleased || troopData.Troop.Invisible)
				{
					if(troopData.Troop.GetQuantity() == 0 && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
						return false;
				}
				int qty = troopData.Troop.GetQuantity();
				// For troops, owning means a quantity above zero.
				if(qty == 0 && ActiveFilter.FilterVisible == FilterData.ShowType.OwnedOnly ||
					qty > 0 && ActiveFilter.FilterVisible == FilterData.ShowType.Unowned)
					return false;
				if (ActiveFilter.FilterTroopType != "All" && !troopData.Troop.IsTroopTypeForceLower(ActiveFilter.FilterTroopType))
					return false;
			}
			if (kingdomDataArray == null && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
				return false;

			// Required troop mana colours apply only in troop mode. In weapon mode reqColors stays
			// null.
			bool isHeroFilter = !ActiveFilter.FilterShowWeapons;
			List<GemColor> colors = ActiveFilter.FilterManaColor;
			List<GemColor> reqColors = isHeroFilter ? ActiveFilter.RequiredTroopManaColors : null;
			if(colors.Count > 0 || (reqColors != null && reqColors.Count > 0))
			{
				// When required colours are set, the troop must have at least one of them, or it
				// is rejected before the main colour test.
				bool foundColor = reqColors == null || reqColors.Count == 0 ? true : false;
				if(!foundColor)
				{
					for (int i = 0; i < reqColors.Count; i++)
					{
						if (troopData.ManaColors.HasColor(reqColors[i]))
						{
							foundColor = true;
							break;
						}
					}
					if(!foundColor)
						return false;
				}
				// In all-colours mode, a single chosen colour with no required colours accepts
				// only single-coloured troops. With filter {Red}, a Red+Blue troop is rejected.
				// After that, every chosen colour and every required colour must be present.
				foundColor=false;
				if (ActiveFilter.FilterUseAllManaColours)
				{
					foundColor = true;
					if(colors.Count == 1)
					{
						if ((reqColors == null || reqColors.Count == 0) && troopData.ManaColors.GetGemColorList().Count>1)
						{
							foundColor = false;
						}
					}
					if (foundColor)
					{
						int reqManaCount = reqColors != null ? reqColors.Count : 0;
						for (int i = 0, cnt = colors.Count + reqManaCount; i < cnt; i++)
						{
							GemColor gemColor = i < colors.Count ? colors[i] : reqColors[i - colors.Count];	
							if (!troopData.ManaColors.HasColor(gemColor))
							{
								foundColor = false;
								break;
							}
						}
					}
				}
				else
				{
					for (int i = 0; i < colors.Count; i++)
					{
						if (troopData.ManaColors.HasColor(colors[i]))
						{
							foundColor = true;
							break;
						}
					}
				}
				// In any-colour mode with only required colours set, colors.Count is 0, so a troop
				// that passed the required check is kept even though foundColor is false.
				if(!foundColor && (colors.Count > 0 || (ActiveFilter.FilterUseAllManaColours && reqColors != null && reqColors.Count > 0)))
					return false;
			}

			// Any excluded colour on the troop rejects it, regardless of the include result.
			colors = ActiveFilter.FilterExcludeManaColor;
			if(colors != null && colors.Count > 0)
			{
				for (int i = 0; i < colors.Count; i++)
				{
					if (troopData.ManaColors.HasColor(colors[i]))
						return false;
				}
			}

			// Kingdom id -1 matches any kingdom. Weapon mode uses FilterWeaponKingdom instead. An
			// unused kingdom met before the match rejects the item unless unreleased content is
			// shown. A null kingdom array always ends in rejection here.
			bool foundKingdom = false;
			if (kingdomDataArray != null)
			{
				int kingdomId = ActiveFilter.FilterShowWeapons ? ActiveFilter.FilterWeaponKingdom : ActiveFilter.FilterKingdom;
				for (int i = 0; i < kingdomDataArray.Length; i++)
				{
					KingdomData kingdomData = kingdomDataArray[i];
					if (kingdomData != null && !kingdomData.Used)
					{
						if (!GWGameState.ShowUnreleasedTroopsAndKingdoms)
							return false;
					}
					if (kingdomId == -1 || (kingdomData != null && kingdomData.Id == kingdomId))
					{
						foundKingdom = true;
						break;
					}
				}
			}
			if (!foundKingdom)
				return false;
			// The spell effect filter uses lower-case "all" as its no-filter value, unlike the
			// "All" used for troop and weapon types.
			if(ActiveFilter.FilterSpellEffect != "all" && !IsSpellInFilter(troopData.Spell, ActiveFilter.FilterSpellEffect))
				return false;
			string keyword = ActiveFilter.FilterKeyword;
			if (!string.IsNullOrEmpty(keyword))
			{
				return TroopDataContainsKeyword(troopData, keyword);
			}
			return true;
		}

		/// <summary>
		/// Checks the localized name and pet type, then the bonus text and custom name. A fresh
		/// PetDataProgress stands in when the user has none, so the bonus text can still match.
		/// </summary>
		bool PetDataContainsKeyword(PetData petData, string keyword)
		{
			bool found = false;
			LocalizationMgr lm = LocalizationMgr.Inst;
			if (lm.GetEntry(petData.Name).ContainsCaseInsenitive(keyword))
				found = true;
			else if (lm.GetEntry(petData.GetPetTypeString()).ContainsCaseInsenitive(keyword))
				found = true;
			else
			{
				PetDataProgress progress = UserData.GetPetProgress(petData.Id);
				if (progress == null)
					progress = new PetDataProgress(petData);
				if (progress.GetBonusString().ContainsCaseInsenitive(keyword))
					found = true;
				else if (!string.IsNullOrEmpty(progress.CustomName) && progress.CustomName.ContainsCaseInsenitive(keyword))
					found = true;
			}
			return found;
		}

		/// <summary>
		/// Each source is tried only while nothing has matched: the name, spell name and
		/// description, and rarity label; then troop types and traits for non-heroes; the refund
		/// label; and weapon affix spell names for heroes.
		/// </summary>
		bool TroopDataContainsKeyword(TroopShim troopData, string keyword)
		{
			bool found = false;
			Spell spell = troopData.Spell;
			LocalizationMgr lm = LocalizationMgr.Inst;
			if (lm.GetEntry(troopData.Name).ContainsCaseInsenitive(keyword))
				found = true;
			else if (lm.GetEntry(spell.Name).ContainsCaseInsenitive(keyword))
				found = true;
			else if (lm.GetEntry(spell.Description).ContainsCaseInsenitive(keyword))
				found = true;
			else if (lm.GetEntry(string.Format("[RARITY_{0}]", troopData.GetRarityIndex())).ContainsCaseInsenitive(keyword))
				found = true;
			else
			{
				if(!troopData.IsHero)
				{
					string[] troopTypes = troopData.Troop != null ? troopData.Troop.GetTroopTypeArray() : new string[0];
					for (int i = 0; i < troopTypes.Length; i++)
					{
						if (lm.GetEntry(string.Format("[TROOP_TYPE_{0}]", troopTypes[i])).ContainsCaseInsenitive(keyword))
						{
							found = true;
							break;
						}
					}
				}
				if(!found && !troopData.IsHero)
				{
					string[] troopTraits = troopData.TraitNames;
					for (int i = 0; i < troopTraits.Length; i++)
					{
						// Trait names are upper-cased to build the [TRAIT_x] and [TRAIT_x_DESC]
						// localization keys.
						string traitname = troopTraits[i].ToUpper();
						if (lm.GetEntry(string.Format("[TRAIT_{0}]", traitname)).ContainsCaseInsenitive(keyword) ||
							lm.GetEntry(string.Format("[TRAIT_{0}_DESC]", traitname)).ContainsCaseInsenitive(keyword)
						)
						{
							found = true;
							break;
						}
					}
				}
				if(!found)
				{
					// Matching the refund label counts only when a refund is available for this
					// troop.
					found = lm.GetEntry("[REFUND]").ContainsCaseInsenitive(keyword) && GWGameState.Inst.UserData.IsRefundAvailable(troopData.Id);
				}
				if(!found && troopData.IsHero)
				{
					Weapon weapon = troopData.GetWeapon();
					if(weapon != null)
					{
						for(int i = 0; i < weapon.Affixes.Length && !found; i++)
						{
							Spell affixSpell = GWGameState.Inst.WorldData.GetSpell(weapon.Affixes[i]);
							if(affixSpell != null)
							{
								found = lm.GetEntry(affixSpell.Name).ContainsCaseInsenitive(keyword);
							}
						}
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Matches by troop Id or by weapon override, so a weapon id selects its hero entry. An id
		/// of 0 or below means nothing is preselected.
		/// </summary>
		TroopShim FindInitiallySelectedData()
		{
			if (InitialSelectedCardID > 0)
			{
				for (int i = 0; i < AllTroops.Length; i++)
				{
					TroopShim troopData = AllTroops[i];
					if (troopData.Id == InitialSelectedCardID || troopData.WeaponOverride == InitialSelectedCardID)
						return troopData;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same column-0, top-row lookup that the build uses to place the selection.
		/// </summary>
		GWMenuElement FindFirstVisibleCard()
		{
			TroopCardPosition startPos = FilteredTroopCards.Find(e => e.Y == TopTroopCardYIndex && e.X == 0);
			return startPos != null ? startPos.GetCardSelectionElement() : null;
		}

		#endregion

		#region Input OnControllerEvent with Backbutton handling AND SelectedCard

		/// <summary>
		/// Returning true marks the event as consumed. Every busy state, including a running list
		/// build, swallows all input.
		/// </summary>
		public override bool OnControllerEvent(ControllerEvent controllerEvent)
		{
			if(IsBusy || TeamList.ChangingUIMode || SavingRenameTeam || MenuSystem.Transitioning || (BuildTroopListCoroutine != null))
				return true;

			// Menu-wide shortcuts, available only when neither blocked nor in a tutorial.
			if (!IsBlocked && !IsShowingTutorial)
			{
				if (controllerEvent.IsBackButton)
				{
					CloseMenu();
					return true;
				}
				else if (controllerEvent.Button == GameController.Buttons.North)
				{
					if(UIMode == UIModes.Troops || UIMode == UIModes.Weapons || IsDisplayingPets || UIMode == UIModes.Banners)
					{
						ShowFilterMenu();
						return true;
					}
				}
				// Detect button press for context sensitive help menu
				if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
				{
					// Help and the tasks menu do not return, so the same event keeps going through
					// the checks below.
					ShowHelp();
				}
				else if (controllerEvent.Button == GameController.Buttons.RightStickClick)
				{
					LaunchTasksMenu();
				}
				else if (!TeamListActive && controllerEvent.Button == GameController.Buttons.West)
				{
					LaunchTroopCollectionBreakdown();
					return true;
				}
			}

			// While the team list has focus, most events are forwarded to it. Bumpers and tutorial
			// West presses fall through, as does a touch confirm on a card after the team list
			// loses focus, so the card handling below receives it.
			if (IsBlocked || TeamListActive)
			{
				if (!TeamList.IsBusy && controllerEvent.IsBackButton && !IsShowingTutorial)
				{
					CloseMenu();
					return true;
				}
				if(SelectedElement is TroopCard || SelectedElement is PetCard)
				{
					if(GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch && controllerEvent.IsConfirmButton)
					{
						TeamList.OnLostFocus();
					}
					else if (controllerEvent.IsBumperButton || (IsShowingTutorial && controllerEvent.Button == GameController.Buttons.West))
					{
						// Do nothing ...
					}
					else
					{
						TeamList.OnControllerEvent(controllerEvent);
						return true;
					}
				}
				else
				{
					if (controllerEvent.IsBumperButton || (IsShowingTutorial && controllerEvent.Button == GameController.Buttons.West))
					{
						// Do nothing ...
					}
					else
					{
						TeamList.OnControllerEvent(controllerEvent);

						return true;
					}

				}
			}
			// A blocked menu consumes whatever the team list did not take.
			if (IsBlocked)
			{
				return true;
			}

			if (controllerEvent.IsBumperButton)
			{
				return base.OnControllerEvent(controllerEvent);
			}
			// The active panel gets events before card handling, so list panels can respond first.
			if (ActivePanel.OnControllerEvent(controllerEvent))
			{
				return true;
			}

			if (controllerEvent.IsConfirmButton)
			{
				// Button flags start at RecruitAndCraft, or Crafting in team select. They become
				// Inspecting for an unowned hero weapon or troop, and Crafting for an owned troop
				// that the current team cannot recruit.
				if (SelectedElement is TroopCard)
				{
					// During a tutorial, mouse or touch selection is ignored unless
					// AllowMouseTutorialTroopSelect permits it.
					if (IsShowingTutorial && GameController.PrimaryController.CurrentInputType != GameController.InputType.Controller && !AllowMouseTutorialTroopSelect)
						return true;

					TroopCard card = SelectedElement as TroopCard;
					TroopInfoMenu.ButtonFlags buttonFlags = TroopInfoMenu.ButtonFlags.RecruitAndCraft;
					if (TeamList.UIMode == global::TeamList.UIModes.TeamSelect)
					{
						buttonFlags = TroopInfoMenu.ButtonFlags.Crafting;
					}
					if (card.IsHero)
					{
						if (!UserData.OwnsWeapon(card.WeaponIdOverride))
						{
							buttonFlags = TroopInfoMenu.ButtonFlags.Inspecting;
						}
						string heroClass = TeamList.TeamIsSelected && TeamList.Team != null ? TeamList.Team.Class : string.Empty;
						GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(card.WeaponIdOverride, buttonFlags, -1, false, TroopInfoMenu.CardStates.Spell, NextTutorialStep, heroClass, null);
					}
					else
					{
						if (!card.TroopData.IsOwned)
						{
							buttonFlags = TroopInfoMenu.ButtonFlags.Inspecting;
						}
						else if (!card.TroopData.CanBeRecruitedToCurrentTeam)
						{
							buttonFlags = TroopInfoMenu.ButtonFlags.Crafting;
						}
						GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(card.GetTroopID(), buttonFlags, -1, false, TroopInfoMenu.CardStates.Troop, NextTutorialStep, string.Empty, null);
					}
					// Only when the newly launched top menu is a TroopInfoMenu is TeamList
					// attached as its usage handler.
					TroopInfoMenu infoMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
					if (infoMenu != null)
					{
						infoMenu.TroopUsageHandler = TeamList;
					}
					return true;
				}
				if (SelectedElement is PetCard)
				{
					PetCard petCard = SelectedElement as PetCard;
					GWMenuSuperSystem.Inst.LaunchPetInfoMenu(petCard.GetPetID(), PetCard.CardStyles.Pet, true);
					return true;
				}
			}
			else
			{
				if (controllerEvent.IsDPadButton)
				{
					if (SelectedElement is TroopCard || SelectedElement is PetCard)
					{
						// The d-pad moves one step from the grid position of the selected card's
						// slot.
						TroopCardPosition cardPos = FilteredTroopCards.Find(e => e.IsSelectedElement(SelectedElement));
						OnTroopCardSelectionChange(controllerEvent.Button, cardPos.X, cardPos.Y, 1);
						return true;
					}
				}
				// In the remaining modes the triggers jump to the previous (-1) or next (+1)
				// filtered value. They are consumed even when no card is selected.
				if (controllerEvent.IsTriggerButton && UIMode != UIModes.Bonuses && UIMode != UIModes.Banners && UIMode != UIModes.Class)
				{
					if (SelectedElement is TroopCard || SelectedElement is PetCard)
					{
						ScrollToNextFilteredValue(controllerEvent.Button == GameController.Buttons.LeftTrigger ? -1 : 1);
					}
					return true;
				}
			}
			// Since panels get their own events first, do this check last so that panels that consist of lists can respond accordingly (instead of being passed off to scrollview).
			return base.OnControllerEvent(controllerEvent);
		}
		private void OnBumperButtonEvent(int dir)
		{
			// Wraps across six tabs: mode 0 with dir -1 gives (0-1+6)%6 = 5, and mode 5 with +1
			// gives 0. A disabled target tab leaves the mode unchanged.
			int newUIMode = ((int)UIMode + dir + 6) % 6;
			if (TabButtons[newUIMode].Disabled) return;
			SetNewUIMode((UIModes)newUIMode);
		}

		private void SetCachedElement()
		{
			// Remembers the selected slot's troop or pet per mode for the first six modes, or null
			// when the selection is not a grid card.
			if ((int)UIMode >= 6) return;
			TroopCardPosition troopPos = FilteredTroopCards.Find(e => e.IsSelectedElement(SelectedElement));
			if(troopPos != null)
			{
				if(troopPos.TroopData != null)
				{
					PreviousSelectedItemData[(int)UIMode] = troopPos.TroopData;
				}
				else
				{
					PreviousSelectedItemData[(int)UIMode] = troopPos.PetInfoData;
				}
			}
			else
			{
				PreviousSelectedItemData[(int)UIMode] = null;
			}
		}

		/// <summary>
		/// IsBusy stays set, so input is swallowed until the menu is hidden. Arena mode notifies
		/// the puzzle intro, and other modes wait for the server save before hiding.
		/// </summary>
		private IEnumerator HideTroopMenu()
		{
			IsBusy = true;
			SelectedTeam = -1;

			if (SaveRequired())
			{
				if(IsArenaMode)
				{
					PuzzleIntroMenu puzzleIntro = MenuSystem.FindMenuByType(typeof(PuzzleIntroMenu)) as PuzzleIntroMenu;
					puzzleIntro.ArenaTroopAdded();
				}
				else
				{
					yield return SaveTeamsToServerCoroutine();
				}
			}
			yield return HelperFunctions.waitForEndOfFrame;
			GWMenuSuperSystem.Inst.HideTroopsMenu(false, true);
		}

		/// <summary>
		/// Returns null when an override team exists outside live events, in delve mode, or without
		/// a loader. Yielding on null only waits one frame.
		/// </summary>
		public Coroutine SaveTeamsToServerCoroutine()
		{
			if (OverrideTeam != null)
			{
				if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents && !GWGameState.Inst.IsDelveMode())
				{
					GWLiveEventSaveTeamLoader loader = GWLiveEventSaveTeamLoader.Inst;
		
					if (loader != null)
					{
						loader.EventId = GWGameState.Inst.LiveEventId; 
						loader.EventTeam = OverrideTeam;
						return DoWithLoadingScreen(loader.Load());
					}
				}
			}
			else
			{
				return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest());
			}
			return null;
		}

		/// <summary>
		/// The filter menu cannot be opened during a tutorial.
		/// </summary>
		public void ShowFilterMenu()
		{
			if (IsShowingTutorial)
				return;

			StartCoroutine(ShowFilterMenuCoroutine());
		}

		private IEnumerator ShowFilterMenuCoroutine()
		{
			// IsBusy blocks controller input while the filter menu push is in progress.
			IsBusy = true;

			yield return MenuSystem.PushMenu(FilterMenuPrefab, null, false, false, new TroopCollectionFilterMenu.InitData(this));

			IsBusy = false;
		}
		#endregion

		/// <summary>
		/// Applies the same disabled state to every tab button.
		/// </summary>
		void SetTabsButtonsDisabled(bool disabled)
		{
			for (int i = 0; i < TabButtons.Count; i++)
			{
				TabButtons[i].Disabled = disabled;
			}
		}
	}
