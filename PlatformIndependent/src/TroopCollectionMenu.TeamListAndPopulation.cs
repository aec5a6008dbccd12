/*
 * Connects the troop collection menu to its team list and fills the data that its troop grid and
 * filters draw on. Team list events move controller focus between the list and the active tab
 * panel and start the rename dialog. OnTeamChanged and OnTroopChanged adjust each troop card's
 * team usage count. DoPopulate runs once as a coroutine: it pre-fills two pooled card stacks,
 * builds AllTroops from troop and weapon data, collects the sorted filter lists, sets the grid
 * layout and then calls PopulateComplete. CacheSaveVariables snapshots teams so SaveRequired can
 * later tell whether a save is needed, and the remaining helpers derive names, rarities, levels
 * and stats, using weapon values for heroes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
    /// <summary>
    /// Dispatches on the eventType string and never reads the teamList argument.
    /// RenameTeamCompleted is raised from inside this class with null for both objects, and that
    /// branch uses neither.
    /// </summary>
    public void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "")
    {
        if (eventType == "TeamSelected")
        {
            // The active tab must host a TroopCollectionTabPanel; other panel types never hear
            // about team selection changes.
            if (TabButtons[ActiveTabIndex] != null && ActivePanel as TroopCollectionTabPanel != null)
            {
                (ActivePanel as TroopCollectionTabPanel).TeamListTeamChanged();
            }
        }
        else if (eventType == "TeamUnSelected")
        {
            // Forwards like TeamSelected, but passes true so the panel can tell an unselection
            // from a selection.
            if (TabButtons[ActiveTabIndex] != null && ActivePanel as TroopCollectionTabPanel != null)
            {
                (ActivePanel as TroopCollectionTabPanel).TeamListTeamChanged(true);
            }
        }
        else if (eventType == "FocusLost")
        {
            // When focus comes back from the team list, this re-shows the controller callout and
            // every object hidden while the list had focus, then chooses what to select in the
            // menu.
            CollectionControllerCallout.gameObject.SetActive(true);
            for (int i = 0; i < DisabledObjectsOnTeamListFocus.Length; i++)
            {
                DisabledObjectsOnTeamListFocus[i].SetActive(true);
            }
            switch (UIMode)
            {
                case UIModes.Banners:
                case UIModes.Class:
                case UIModes.Bonuses:
                    // In Banners and Bonuses, focus goes straight back to the team list while no
                    // team is selected. Class mode skips this check and always selects inside its
                    // panel.
                    if (UIMode != UIModes.Class && TeamList.TeamIsSelected == false)
                    {
                        SelectTeamList();
                    }
                    else
                    {
                        // A right press into a banners tab with no banners, or only inactive ones,
                        // has nothing to land on. Focus returns to the team list, and break leaves
                        // the switch without touching SelectedElement.
                        if ( UIMode == UIModes.Banners && controllerEvent != null && controllerEvent.Button == GameController.Buttons.DPadRight)
                        {
                            var panel = TabButtons[ActiveTabIndex].ActivatedPanel as TroopCollectionTabPanelBanners;

                            if(panel == null || panel.BannerList == null || panel.BannerList.ListEntries == null || panel.BannerList.ListEntries.Count == 0 || panel.BannerList.GetActiveEntryCount() == 0)
                            {
                                SelectTeamList();
                                break;
                            }
                        }

                        // Falls back to the panel's initial selection when nothing was selected
                        // yet; a DPadLeft press below may replace it.
                        if (SelectedElement == null)
                        {
                            SelectedElement = TabButtons[ActiveTabIndex].ActivatedPanel.InitialSelection;
                        }
                        // A DPadLeft press enters the panel from its right side, so the element
                        // nearest that edge (the last one) is chosen instead of the first.
                        if (controllerEvent != null && controllerEvent.Button == GameController.Buttons.DPadLeft)
                        {
                            if (UIMode == UIModes.Banners)
                            {
                                var bannerPanel = TabButtons[ActiveTabIndex].ActivatedPanel as TroopCollectionTabPanelBanners;

                                if (bannerPanel != null && bannerPanel.BannerList != null && bannerPanel.BannerList.ListEntries != null && bannerPanel.BannerList.ListEntries.Count > 0 && bannerPanel.BannerList.GetActiveEntryCount() > 0)
                                {
                                    // Walks backwards so the last active banner wins. With entries
                                    // A (active), B (active) and C (inactive), index 2 is skipped
                                    // and B is selected.
                                    for (int i = bannerPanel.BannerList.ListEntries.Count - 1; i >= 0; i--)
                                    {
                                        if (bannerPanel.BannerList.ListEntries[i].gameObject.activeSelf)
                                        {
                                            SelectedElement = bannerPanel.BannerList.ListEntries[i];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    SelectTeamList();
                                }
                            }
                            else if (UIMode == UIModes.Class)
                            {
                                var classPanel = TabButtons[ActiveTabIndex].ActivatedPanel as TroopCollectionTabPanelClasses;
                                // Class mode takes the last button on DPadLeft and the first
                                // button otherwise.
                                if (classPanel != null && classPanel.Buttons.Count > 0)
                                {
                                    if (controllerEvent.Button == GameController.Buttons.DPadLeft)
                                    {
                                        SelectedElement = classPanel.Buttons[classPanel.Buttons.Count - 1];
                                    }
                                    else
                                    {
                                        SelectedElement = classPanel.Buttons[0];
                                    }
                                }
                            }
                            else
                            {
                                var bonusesPanel = TabButtons[ActiveTabIndex].ActivatedPanel as TroopCollectionTabPanelBonuses;
                                if (bonusesPanel != null && bonusesPanel.BonusesList != null && bonusesPanel.BonusesList.ListEntries != null && bonusesPanel.BonusesList.ListEntries.Count > 0)
                                {
                                    // Bonuses picks the last list entry without checking whether
                                    // that entry is active.
                                    SelectedElement = bonusesPanel.BonusesList.ListEntries[bonusesPanel.BonusesList.ListEntries.Count - 1];
                                }
                            }
                        }
                        // Marks whichever element was chosen, or the one kept from before, as
                        // selected; if none was found, nothing is highlighted.
                        if (SelectedElement != null)
                        {
                            SelectedElement.Selected = true;
                        }
                    }
                    break;

                default:
                    // In the card grid modes, a left press while leaving the team list goes back
                    // to the list instead of into the grid, and return skips the selection steps
                    // below.
                    if (controllerEvent != null && controllerEvent.Button == GameController.Buttons.DPadLeft)
                    {
                        SelectTeamList();
                        return;
                    }
                    // Picks the first visible card only when filtering left at least one card;
                    // with no selectable card, focus falls back to the team list.
                    if (SelectedElement == null && FilteredTroopCards.Count > 0)
                    {
                        SelectedElement = FindFirstVisibleCard();
                    }
                    if (SelectedElement != null)
                    {
                        SelectedElement.Selected = true;
                    }
                    else
                    {
                        SelectTeamList();
                    }
                    break;
            }
        }
        else if (eventType == "SelectingSlot")
        {
            if (SelectedElement != null)
            {
                // Clears the grid highlight while the team list chooses a slot, so only one place
                // shows a selection.
                SelectedElement.Selected = false;
            }
        }
        else if (eventType == "RenameTeam")
        {
            // SavingRenameTeam stays true from here until RenameTeamCompleted, whether the dialog
            // is cancelled or the save finishes.
            SavingRenameTeam = true;
            var layoutData = new MessageDialog.LayoutData();
            layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
            layoutData.DefaultInputText = TeamList.SelectedTeam.TeamData.Name;
            // The input dialog starts with the current team name and caps entry at 16 characters;
            // OnRenameTeamComplete receives the result.
            layoutData.InputFieldCharacterLimit = 16;
            MessageDialog.ShowMessage(
                "[RENAME_TEAM]",
                "[RENAME_TEAM_HELP]",
                "[CANCEL]",
                "[CONFIRM]",
                null,
                layoutData,
                new MessageDialog.InputDelegate(OnRenameTeamComplete),
                null);
        }
        else if (eventType == "RenameTeamCompleted")
        {
            // Asks the team list to reselect its current item when it refreshes for the new name.
            TeamList.ReselectSelectedItem = true;
            TeamList.OnTeamRenamed();
            SavingRenameTeam = false;
        }
    }

    /// <summary>
    /// Dialog callback. Result 0 ends the rename with the name unchanged. Any other result trims
    /// surrounding whitespace and saves the new name through the RenameTeam coroutine.
    /// </summary>
    public void OnRenameTeamComplete(int result, string inputResult)
    {
        if (result == 0)
        {
            OnTeamListEvent(null, null, "RenameTeamCompleted");
            return;
        }
        string teamName = inputResult.Trim();
        StartCoroutine(RenameTeam(TeamList.SelectedTeam.TeamData, teamName));
    }

    /// <summary>
    /// Sets the name on the team data before saving, then waits for SaveTeamsToServerCoroutine, so
    /// RenameTeamCompleted is raised only after the save coroutine has ended.
    /// </summary>
    public IEnumerator RenameTeam(Team team, string newName)
    {
        team.Name = newName;
        yield return SaveTeamsToServerCoroutine();
        OnTeamListEvent(null, null, "RenameTeamCompleted");
    }

    /// <summary>
    /// Swapping teams first undoes the old team's usage, then applies the new team's. A null team
    /// on either side is skipped, as are empty slots (null, or an id of 0 or below). A troop listed
    /// twice in one team is counted twice.
    /// </summary>
    public void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam)
    {
        if (oldTeam != null)
        {
            foreach (int? troopId in oldTeam.Troops)
            {
                if (troopId == null || troopId.Value <= 0)
                {
                    continue;
                }
                UpdateTroopUsage(troopId.Value, false);
            }
        }
        if (newTeam != null)
        {
            foreach (int? troopId in newTeam.Troops)
            {
                if (troopId == null || troopId.Value <= 0)
                {
                    continue;
                }
                UpdateTroopUsage(troopId.Value, true);
            }
        }
    }

    /// <summary>
    /// Handles a single slot change, where a non-positive id means that side was empty. For
    /// example, replacing troop 6012 with 6030 decrements 6012 and then increments 6030.
    /// </summary>
    public void OnTroopChanged(TeamList teamList, int removedTroopId, int addedTroopId)
    {
        if (removedTroopId > 0)
        {
            UpdateTroopUsage(removedTroopId, false);
        }
        if (addedTroopId > 0)
        {
            UpdateTroopUsage(addedTroopId, true);
        }
    }

    /// <summary>
    /// Ids below 6000 are matched against a card's WeaponOverride, and all others against the troop
    /// Id. So 6030 finds the card whose troop Id is 6030, while 45 finds the card with
    /// WeaponOverride 45. Only TroopCardLarge cards are updated, and an id with no matching card
    /// changes nothing.
    /// </summary>
    public void UpdateTroopUsage(int troopId, bool increaseUsage)
    {
        // Weapon
        TroopCard troopCard = null;
        if (troopId < 6000) // They are in the 6000+ IDs
        {
            troopCard = TroopCards.Find(e => e.TroopData.WeaponOverride == troopId);
        }
        else
        {
            troopCard = TroopCards.Find(e => e.TroopData.Id == troopId);
        }
        var largeCard = troopCard as TroopCardLarge;
        if (largeCard != null)
        {
            // TeamUsage moves by one per call and is not clamped, so increments and decrements
            // must stay paired across OnTeamChanged and OnTroopChanged. UpdateQuantity then
            // refreshes the card's display.
            largeCard.TroopData.TeamUsage += increaseUsage ? 1 : -1;
            largeCard.UpdateQuantity();
        }
    }

    /// <summary>
    /// Looks up by troop Id only, unlike UpdateTroopUsage, and returns null when no live card
    /// matches.
    /// </summary>
    public TroopCard GetTroopCard(int troopId)
    {
        return TroopCards.Find(e => e.TroopData.Id == troopId);
    }

    /// <summary>
    /// Set once DoPopulate passes its guard and never cleared in this class, so population runs at
    /// most once per menu instance.
    /// </summary>
    public bool PopulationStarted { get; private set; } = false;
    /// <summary>
    /// True from the start of population until one frame after progress reaches 1.
    /// </summary>
    public bool Populating { get; private set; } = false;
    /// <summary>
    /// Fraction of population done, stepped through 0, 0.25, 0.5, 0.75 and 1.
    /// </summary>
    public float PopulationProgress { get; private set; } = 0f;

    /// <summary>
    /// Runs as a coroutine and yields between phases so the work spreads over frames and
    /// PopulationProgress can be shown. Each yield return null waits one frame.
    /// </summary>
    IEnumerator DoPopulate()
    {
        if (PopulationStarted)
        {
            yield break;
        }
        // TroopCards is replaced with an empty list. The filter lists are created only if absent,
        // so existing entries survive and the Add helpers skip duplicates.
        TroopCards = new List<TroopCard>();
        if (TroopTypes == null)
        {
            TroopTypes = new List<string>();
        }
        if (WeaponTypes == null)
        {
            WeaponTypes = new List<string>();
        }
        if (SpellEffects == null)
        {
            SpellEffects = new List<string>();
        }
        if (Traits == null)
        {
            Traits = new List<string>();
        }
        if (PetTypes == null)
        {
            PetTypes = new List<PetData.EffectType>();
        }

        PopulationStarted = true;
        Populating = true;

        // Waits frame by frame until user data exists. PopulationStarted is already true by now,
        // so a second call during this wait exits at once.
        while (UserData == null)
        {
            yield return null;
        }

        var troopTuples = GWTroopDataMgr.Inst.TroopData;
        var weaponsTuples = GWGameState.Inst.WorldData.Weapons;
        var pets = PetDataMgr.Inst.Pets;

        // The array is sized for every troop and weapon, but troops without a localization entry
        // are skipped, so unused slots stay null at the end. With 300 troops (5 of them
        // unlocalized) and 20 weapons, slots 0–294 hold troops, 295–314 hold weapons, and 315–319
        // remain null.
        AllTroops = new TroopShim[troopTuples.Length + weaponsTuples.Length];
        ValidNameFirstLetters = new List<char>();
        int cardsCreated = 0;

        PopulationProgress = 0f;
        // Pre-creates TROOP_CARD_STACK_SIZE cards of each style and parks them inactive in the
        // pools. The Remove inside ReturnTroopCardToStack finds nothing here because these cards
        // were never added to TroopCards.
        for (int i = 0; i < TROOP_CARD_STACK_SIZE; i++)
        {
            TroopCard troopCard = TroopCardMgr.InitTroopCard(TroopsGroup, TroopCard.CardStyles.LargeTroop, null, true);
            TroopCard spellCard = TroopCardMgr.InitTroopCard(TroopsGroup, TroopCard.CardStyles.LargeSpell, null, true);
            ReturnTroopCardToStack(ref troopCard);
            ReturnTroopCardToStack(ref spellCard);
            cardsCreated++;
        }
        PopulationProgress = .25f;
        yield return null;

        cardsCreated = 0;
        LocalizationMgr locMan = LocalizationMgr.Inst;
        for (int i = 0; i < troopTuples.Length; i++)
        {
            if (!locMan.EntryExists(troopTuples[i].Name))
            {
                continue;
            }
            // Every localized troop gets a shim, released or not; only released troops feed the
            // filter lists.
            AllTroops[cardsCreated] = new TroopShim(troopTuples[i]);
            if (troopTuples[i].IsReleased)
            {
                AddTroopDataToSortFilter(ref troopTuples[i]);
            }
            cardsCreated++;
        }
        PopulationProgress = .5f;
        yield return null;

        for (int i = 0; i < weaponsTuples.Length; i++)
        {
            // Each weapon gets a shim whose WeaponOverride holds the weapon id. Released weapons
            // also add their spell effects and weapon type to the filters.
            AllTroops[cardsCreated] = new TroopShim(1, string.Empty);
            AllTroops[cardsCreated].WeaponOverride = weaponsTuples[i].Id;
            if (weaponsTuples[i].IsReleased)
            {
                if (AllTroops[cardsCreated].Spell != null && AllTroops[cardsCreated].Spell.SpellSteps != null)
                {
                    AddSpellEffectsToSortFilter(ref AllTroops[cardsCreated].Spell.SpellSteps);
                }
                AddWeaponDataToSortFilter(ref weaponsTuples[i]);
            }
            cardsCreated++;
        }
        PopulationProgress = .75f;
        yield return null;

        // Pets contribute only filter values and first letters and get no AllTroops slot; null
        // entries are skipped.
        for (int i = 0; i < pets.Length; i++)
        {
            if (pets[i] == null)
            {
                continue;
            }
            AddPetDataToSortFilter(ref pets[i]);
        }

        // "All" is taken out before sorting so the comparer cannot move it, then reinserted at
        // index 0. The same pattern repeats for every filter list below.
        if (TroopTypes.Contains("All"))
        {
            TroopTypes.Remove("All");
        }
        // Ordering is delegated to HelperFunctions.LocalizedTextComparer, which receives keys of
        // the form [TROOPTYPE_<type>] together with both values.
        TroopTypes.Sort((string a, string b) => {
            return HelperFunctions.LocalizedTextComparer("[TROOPTYPE_{0}]", a, b);
        });
        TroopTypes.Insert(0, "All");
        yield return null;
        if (WeaponTypes.Contains("All"))
        {
            WeaponTypes.Remove("All");
        }
        WeaponTypes.Sort((string a, string b) => {
            return HelperFunctions.LocalizedTextComparer("[WEAPONTYPE_{0}]", a, b);
        });
        WeaponTypes.Insert(0, "All");
        yield return null;

        if (PetTypes.Contains(PetData.EffectType.All))
        {
            PetTypes.Remove(PetData.EffectType.All);
        }
        // Pet effect enums are turned into strings with SafeToString for the comparer.
        // EffectType.All plays the role that "All" has in the string lists.
        PetTypes.Sort((PetData.EffectType a, PetData.EffectType b) => {
            return HelperFunctions.LocalizedTextComparer("[PETTYPE_{0}]", a.SafeToString(), b.SafeToString());
        });
        PetTypes.Insert(0, PetData.EffectType.All);
        yield return null;

        if (Traits.Contains("All"))
        {
            Traits.Remove("All");
        }
        Traits.Sort((string a, string b) => {
            return HelperFunctions.LocalizedTextComparer("[TRAIT_{0}]", a, b);
        });
        Traits.Insert(0, "All");
        yield return null;

        if (SpellEffects.Contains("All"))
        {
            SpellEffects.Remove("All");
        }
        SpellEffects.Sort((string a, string b) => {
            return HelperFunctions.LocalizedTextComparer("[SPELLEFFECT_{0}]", a, b);
        });
        SpellEffects.Insert(0, "All");
        yield return null;

        // Uses default char ordering, so letters sort by code point.
        ValidNameFirstLetters.Sort();

        // Fits cards to the display area from the prefab's UIWidget width; if the prefab or widget
        // is absent, the previous layout values remain. For example, an area width of 1000, widget
        // width 200, CardScale 0.8 and TroopSpacing 20 give a step of round(160 + 20) = 180, so
        // 1000 / 180 = 5 cards per row, spaced 180 apart.
        GameObject troopCardPrefabObject = TroopCardMgr.GetTroopCardPrefab(6000);
        UIWidget troopCardWidget = troopCardPrefabObject != null ? troopCardPrefabObject.GetComponent<UIWidget>() : null;
        if (troopCardWidget != null)
        {
            int widthTroopsInRow = Mathf.RoundToInt(CardDisplayArea.width);
            int scaledCardWidth = Mathf.RoundToInt((troopCardWidget.width * TroopLayoutData.CardScale) + TroopLayoutData.TroopSpacing);
            // Integer division already drops the remainder before FloorToInt.
            TroopLayoutData.TroopsInRow = Mathf.FloorToInt(widthTroopsInRow / scaledCardWidth);
            TroopLayoutData.XOffset = scaledCardWidth;
        }
        yield return null;

        // PopulateComplete runs once all lists and the layout are ready. The tab at index 2 builds
        // its banner list only when its panel exists as a TroopCollectionTabPanelBanners.
        PopulateComplete();
        var bannerPanel = TabButtons[2].ActivatedPanel as TroopCollectionTabPanelBanners;
        if (TabButtons[2].ActivatedPanel != null && bannerPanel != null)
        {
            bannerPanel.CreateBannersList();
        }
        PopulationProgress = 1f;
        yield return null;
        Populating = false;
    }

    /// <summary>
    /// Invisible troops add nothing. Visible troops add their types, traits, spell effects and the
    /// first character of their diacritic-stripped localized name; ValidNameFirstLetters keeps each
    /// character once.
    /// </summary>
    void AddTroopDataToSortFilter(ref GWTroopData troopData)
    {
        if(troopData.Invisible)
        {
            return;
        }
        AddTroopTypesToSortFilter(ref troopData);
        AddTraitsToSortFilter(ref troopData);
        if (troopData.Spell != null && troopData.Spell.SpellSteps != null)
        {
            AddSpellEffectsToSortFilter(ref troopData.Spell.SpellSteps);
        }
        string noDiacriticsName = HelperFunctions.RemoveDiacritics(troopData.LocalizedName);
        if (!ValidNameFirstLetters.Contains(noDiacriticsName[0]))
        {
            ValidNameFirstLetters.Add(noDiacriticsName[0]);
        }
    }

    /// <summary>
    /// Unreleased pets are skipped here, whereas for troops and weapons DoPopulate does the release
    /// check.
    /// </summary>
    void AddPetDataToSortFilter(ref PetData petData)
    {
        if(!petData.IsReleased)
        {
            return;
        }
        if (!PetTypes.Contains(petData.Effect))
        {
            PetTypes.Add(petData.Effect);
        }
        string noDiacriticsName = HelperFunctions.RemoveDiacritics(petData.LocalizedName);
        if (!ValidNameFirstLetters.Contains(noDiacriticsName[0]))
        {
            ValidNameFirstLetters.Add(noDiacriticsName[0]);
        }
    }

    /// <summary>
    /// Leaves out any type containing "None" in any case; the Contains check keeps each type once.
    /// </summary>
    void AddTroopTypesToSortFilter(ref GWTroopData troopData)
    {
        string[] troopTypes = troopData.GetTroopTypeArray();
        for (int i = 0; i < troopTypes.Length; i++)
        {
            if (troopTypes[i].ContainsCaseInsenitive("None"))
            {
                continue;
            }
            if (!TroopTypes.Contains(troopTypes[i]))
            {
                TroopTypes.Add(troopTypes[i]);
            }
        }
    }

    /// <summary>
    /// Called only for released weapons. Adds the weapon type once, plus the first character of the
    /// weapon's localized name without diacritics.
    /// </summary>
    void AddWeaponDataToSortFilter(ref Weapon weaponData)
    {
        if (!WeaponTypes.Contains(weaponData.Type))
        {
            WeaponTypes.Add(weaponData.Type);
        }
        string noDiacriticsName = HelperFunctions.RemoveDiacritics(weaponData.LocalizedName);
        if (!ValidNameFirstLetters.Contains(noDiacriticsName[0]))
        {
            ValidNameFirstLetters.Add(noDiacriticsName[0]);
        }
    }

    /// <summary>
    /// Only the exact lowercase "none" is skipped here, so a trait spelled "None" would be added.
    /// </summary>
    void AddTraitsToSortFilter(ref GWTroopData troopData)
    {
        var troopTraits = troopData.Traits;
        for (int i = 0; i < troopTraits.Length; i++)
        {
            if (troopTraits[i] == "none")
            {
                continue;
            }
            if (!Traits.Contains(troopTraits[i]))
            {
                Traits.Add(troopTraits[i]);
            }
        }
    }

    /// <summary>
    /// Null step arrays are ignored. Each step type is normalized by FilterSpellStepType, and
    /// rejected types never enter SpellEffects. Because normalization lowercases, the list holds
    /// values like "damage", not "Damage".
    /// </summary>
    void AddSpellEffectsToSortFilter(ref SpellStep[] spellSteps)
    {
        if (spellSteps == null)
        {
            return;
        }
        string spellStepType;
        for (int i = 0; i < spellSteps.Length; i++)
        {
            spellStepType = spellSteps[i].Type;
            // spellStepType is a copy of the step's Type, so normalizing it leaves the step
            // unchanged; Data is passed by ref but only read.
            if (!FilterSpellStepType(ref spellStepType, ref spellSteps[i].Data))
            {
                continue;
            }
            if (!SpellEffects.Contains(spellStepType))
            {
                SpellEffects.Add(spellStepType);
            }

        }
    }

    /// <summary>
    /// Normalizes a spell step type in place and returns false for types kept out of the filter.
    /// The first "Conditional" is cut out (11 characters), then types containing Count, Delay, None
    /// or ResetTargets are rejected, and the first matching rule in the chain renames the rest.
    /// Every accepted result is lowercased, so callers compare against lowercase names.
    /// </summary>
    bool FilterSpellStepType(ref string spellStepType, ref string data)
    {
        if (spellStepType.Contains("Conditional"))
        {
            spellStepType = spellStepType.Remove(spellStepType.IndexOf("Conditional"), 11);
        }
        if (spellStepType.Contains("Count") ||
            spellStepType.Contains("Delay") ||
            spellStepType.Contains("None") ||
            spellStepType.Contains("ResetTargets")
            )
        {
            return false;
        }
        // Branch order matters: a type containing True hits that rule before the Damage rule, and
        // a type with both Damage and Lethal falls through to later rules. For example,
        // "LethalDamage" matches no rule and becomes "lethaldamage". "ConditionalExplodeGems"
        // becomes "ExplodeGems", matches Explode, and returns "explodegems".
        if (spellStepType.Contains("TroopOrder") || spellStepType.Contains("SwapFirstLast"))
        {
            spellStepType = "TroopOrder";
        }
        else if (spellStepType.Contains("True"))
        {
            spellStepType = "TrueDamage";
        }
        else if (spellStepType.Contains("Damage") && !spellStepType.Contains("Lethal"))
        {
            spellStepType = "Damage";
        }
        else if (spellStepType.Contains("Steal"))
        {
            spellStepType = "StealSkillPoints";
        }
        else if (spellStepType.Contains("Increase"))
        {
            spellStepType = "IncreaseSkillPoints";
        }
        else if (spellStepType.Contains("Decrease"))
        {
            spellStepType = "DecreaseSkillPoints";
        }
        else if (spellStepType.Contains("Remove"))
        {
            spellStepType = "RemoveGems";
        }
        else if (spellStepType.Contains("Destroy"))
        {
            spellStepType = "DestroyGems";
        }
        else if (spellStepType.Contains("Explode"))
        {
            spellStepType = "ExplodeGems";
        }
        else if (spellStepType.Contains("Generate"))
        {
            spellStepType = "GenerateMana";
        }
        else if (spellStepType.Contains("CreateGems"))
        {
            spellStepType = "CreateGems";
        }
        else if (spellStepType.Contains("Summoning"))
        {
            spellStepType = "Summoning";
        }
        else if (spellStepType.Contains("Transform"))
        {
            spellStepType = "Transform";
        }
        else if (spellStepType.Contains("Take"))
        {
            spellStepType = "Take";
        }
        else if (spellStepType.Contains("Storm"))
        {
            spellStepType = "Storm";
        }
        else if (spellStepType.Contains("CauseSpecificStatusEffect") || spellStepType.Contains("InflictEffectOnRandomTroop"))
        {
            // Status effect steps are named from their Data. "randomnegative" and
            // "randompositive", in any case, map to the two random names; any other value becomes
            // "Cause" plus the data, so data "Poison" yields "causepoison".
            if (data.ToLowerInvariant() == "randomnegative")
            {
                spellStepType = "RandomStatusEffect";
            }
            else if (data.ToLowerInvariant() == "randompositive")
            {
                spellStepType = "RandomPositiveStatusEffect";
            }
            else
            {
                spellStepType = "Cause" + data;
            }
        }
        spellStepType = spellStepType.ToLowerInvariant();
        return true;
    }

    /// <summary>
    /// Uses the same normalization as the filter list, so SpellFilter must be a lowercase
    /// normalized name such as "damage". Returns true at the first matching step and false when
    /// none match.
    /// </summary>
    bool IsSpellInFilter(Spell spell, string SpellFilter)
    {
        bool containsFilter = false;
        SpellStep[] spellSteps = spell.SpellSteps;
        string spellStepType;
        for (int i = 0; i < spellSteps.Length; i++)
        {
            spellStepType = spellSteps[i].Type;
            if (!FilterSpellStepType(ref spellStepType, ref spellSteps[i].Data))
            {
                continue;
            }
            if (spellStepType == SpellFilter)
            {
                containsFilter = true;
                break;
            }
        }
        return containsFilter;
    }

    /// <summary>
    /// Reuses a pooled card of the requested style when one is available, otherwise creates one
    /// through TroopCardMgr. Either way the card is added to TroopCards and activated.
    /// </summary>
    TroopCard GetTroopCardFromStack(bool isWeapon, string nameOverride = null, bool resetTransform = false)
    {
        bool fromStack = false;
        TroopCard troopCard = null;
        if (isWeapon)
        {
            if (TroopCardSpellsStack.Count > 0)
            {
                fromStack = true;
                troopCard = TroopCardSpellsStack.Pop();
            }
            else
            {

                troopCard = TroopCardMgr.InitTroopCard(TroopsGroup, TroopCard.CardStyles.LargeSpell, nameOverride, resetTransform);
            }
        }
        else
        {
            if (TroopCardTroopsStack.Count > 0)
            {
                fromStack = true;
                troopCard = TroopCardTroopsStack.Pop();
            }
            else
            {
                troopCard = TroopCardMgr.InitTroopCard(TroopsGroup, TroopCard.CardStyles.LargeTroop, nameOverride, resetTransform);
            }
        }
        TroopCards.Add(troopCard);
        // New cards already received nameOverride and resetTransform through InitTroopCard, so
        // these are applied here only to pooled cards.
        if (fromStack)
        {
            if (!string.IsNullOrEmpty(nameOverride))
            {
                troopCard.gameObject.name = nameOverride;
            }
            if (resetTransform)
            {
                TroopCardMgr.ResetTroopCardTransform(ref troopCard);
            }
        }
        troopCard.gameObject.SetActive(true);
        return troopCard;
    }

    /// <summary>
    /// Moves a card out of TroopCards into the pool for its style; any style other than LargeSpell
    /// goes to the troops pool. The caller's variable still points at the now inactive card.
    /// </summary>
    void ReturnTroopCardToStack(ref TroopCard troopCard)
    {
        if (troopCard == null)
        {
            return;
        }
        TroopCards.Remove(troopCard);
        if (troopCard.CardStyle == TroopCard.CardStyles.LargeSpell)
        {
            TroopCardSpellsStack.Push(troopCard);
        }
        else
        {
            TroopCardTroopsStack.Push(troopCard);
        }

        ((TroopCardLarge)troopCard).ParentDragNotifier = null;
        // Per-use state is cleared before the card is hidden, so the next GetTroopCardFromStack
        // caller starts from defaults.
        troopCard.UseWeaponRarity = false;
        troopCard.gameObject.SetActive(false);
    }
    /// <summary>
    /// Empties one grid position. The pet card goes back through its own ReturnCard, the troop card
    /// goes back to the pool, and both references are cleared. A null troop card is accepted.
    /// </summary>
    void ReturnCardFromTroopCardPosition(TroopCardPosition troopCardPosition)
    {
        // PetCard
        if (troopCardPosition.PetCard != null)
        {
            troopCardPosition.PetCard.ReturnCard();
            troopCardPosition.PetCard = null;
        }
        // TroopCard
        TroopCard troopCard = troopCardPosition.TroopCard;
        ReturnTroopCardToStack(ref troopCard);
        troopCardPosition.TroopCard = null;
    }

    public void LaunchSoulsStore()
    {
        // Opens the store on its Gold tab.
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
    }

    public void SetNewUIMode(UIModes newUIMode)
    {
        UIMode = newUIMode;
    }

    private bool IsUIModeDisabled(UIModes uiMode)
    {
        // Indexes TabButtons by the enum value, so UIModes values must line up with the tab order.
        GWTabToggle tabData = TabButtons[(int)uiMode];
        return tabData.Disabled;
    }

    /// <summary>
    /// Unity calls this when the menu is disabled; it hides the selected team and forgets the
    /// cached previous selections.
    /// </summary>
    void OnDisable()
    {
        ShowSelectedTeam = false;
        ResetCachedSelectionData();
    }

    void ResetCachedSelectionData()
    {
        // Nulls each entry rather than replacing the array, so its length is kept.
        for (int i = 0; i < PreviousSelectedItemData.Length; i++)
        {
            PreviousSelectedItemData[i] = null;
        }
    }

    /// <summary>
    /// Snapshots the teams that SaveRequired compares against and clears forceSaveData. It must run
    /// before editing starts, because SaveRequired only sees what was copied here.
    /// </summary>
    void CacheSaveVariables()
    {
        forceSaveData = false;
        if (IsArenaMode)
        {
            // Since we aren't using the Troop Collection Menu's team UI, we would be saving all
            // the way up from the current team

            startTeams = new Team[1];
            startTeams[0] = new Team(GWGameState.Inst.AttackingTeam);
            return;
        }
        else if (OverrideTeam != null)
        {
            // This is a temporary team that is only used in this instance
            startTeams = new Team[1];
            startTeams[0] = new Team(OverrideTeam);
            return;
        }
        // Otherwise every user team is copied in order, so snapshot indices line up with
        // UserData.Teams during comparison.
        Team[] teams = GWGameState.Inst.UserData.Teams;
        startTeams = new Team[teams.Length];
        for (int i = 0; i < startTeams.Length; i++)
        {
            startTeams[i] = new Team(teams[i]);
        }
    }
    /// <summary>
    /// A save is needed when forced, in live events or arena mode, when the number of teams
    /// changed, or when any team differs from its snapshot at the same index. With no snapshot
    /// taken, it returns false unless one of the forcing conditions holds.
    /// </summary>
    bool SaveRequired()
    {
        if (forceSaveData || GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
        {
            return true;
        }
        if (IsArenaMode)
        {
            // We always want to save the arena team.
            return true;
        }

        if (startTeams != null)
        {
            // This check other teams that may have changed
            Team[] teams = null;
            if (OverrideTeam != null)
            {
                teams = new Team[] { OverrideTeam };
            }
            else
            {
                teams = GWGameState.Inst.UserData.Teams;
            }
            if (teams.Length != startTeams.Length)
            {
                return true;
            }
            for (int i = 0; i < teams.Length; i++)
            {
                // Before the comparison, an empty current team has its Troops replaced by the
                // snapshot's. Emptying a team therefore does not count as a change, and the live
                // team keeps the snapshot's troops afterwards.
                if (Team.IsEmptyTeam(teams[i]))
                {
                    teams[i].Troops = startTeams[i].Troops;
                }
                if (!teams[i].IsTeamSame(startTeams[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void LaunchTroopCollectionBreakdown()
    {
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(TroopCollectionBreakdownMenuPrefab, null, false, false, null);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("troop_menu"), null);
    }

    public void LaunchTasksMenu()
    {
        GWUserData userData = GWGameState.Inst.UserData;
        // Opens only once the tutorial and the first two map quests are complete; otherwise the
        // call does nothing.
        if (userData.IsTutorialComplete() && userData.IsFirstMapQuestComplete() && userData.IsSecondMapQuestComplete())
        {
            MenuSystem.PushMenu(TasksMenuPrefab, null, false, false, null);
        }
    }

    private void RefreshPetMasteryInfo()
    {
        var economyModel = GWGameState.Inst.EconomyModel;
        try
        {
            // Example with PetMasteryRewardLevels 100, 500, 2500 and mastery 1230. The current
            // fill is 230 / 500 = 0.46, and there are five milestones per cycle with floor(1230 /
            // 500) = 2 claimed, so the second-to-last reward is shown. temp = (1200 + 100) / 500 =
            // 2.6 gives a next-reward fill of 0.6, and the label reads 1230 / 1500. Any exception
            // ends the refresh silently, and widgets already set keep their new values.
            int petMastery = UserData.PetMastery;
            int xpBetweenRewards = economyModel.PetMasteryRewardLevels[0];
            int xpInRow = economyModel.PetMasteryRewardLevels[1];
            int xpInRowTimes5 = economyModel.PetMasteryRewardLevels[2];

            PetMasteryMilestoneRewardHelpText.TextId("[PET_MASTERY_MILESTONE_REWARDS_HELP]", new object[] { xpBetweenRewards, xpInRow, xpInRowTimes5 });
            float fillAmountForCurrent = ((float)(petMastery % (xpInRow)) / (float)xpInRow);
            int maxedMilestoneRewardsCount = Mathf.FloorToInt(xpInRowTimes5 / (float)xpInRow);
            int claimedMilestoneRewardsCount = Mathf.FloorToInt((petMastery % xpInRowTimes5) / (float)xpInRow);
            // The last reward is shown when the next milestone completes the cycle; with five per
            // cycle, that is when four are already claimed.
            if (maxedMilestoneRewardsCount == claimedMilestoneRewardsCount + 1)
            {
                PetMasteryNextMajorRewardItem.Init(economyModel.PetMasteryRewards[economyModel.PetMasteryRewards.Length - 1]);
            }
            else
            {
                PetMasteryNextMajorRewardItem.Init(economyModel.PetMasteryRewards[economyModel.PetMasteryRewards.Length - 2]);
            }

            float temp = ((petMastery - (petMastery % xpBetweenRewards)) + xpBetweenRewards) / (float)xpInRow;
            float fillAmountForNextReward = temp - Mathf.Floor(temp);
            // An exact multiple (fraction 0) shows as a full bar instead of an empty one; for
            // example, temp 3.0 gives a fill of 1.
            if (fillAmountForNextReward == 0)
            {
                fillAmountForNextReward = 1f;
            }

            PetMasteryCurrentProgressBar.FillAmountPercent = fillAmountForCurrent;
            PetMasteryNextFiveLevelRewardProgressBar.FillAmountPercent = fillAmountForNextReward;
            PetMasteryCurrentProgressBar.SetLabels(HelperFunctions.LocalizeInt(petMastery), $"{HelperFunctions.LocalizeInt(petMastery)} / {HelperFunctions.LocalizeInt((petMastery - (petMastery % xpInRow) + xpInRow))}");
        }
        catch
        {

        }
    }

    string GetCardName(TroopCardPosition troopCardPosition, bool useWeapon = true)
    {
        // Pet data takes precedence over troop data for a position.
        if (troopCardPosition.PetInfoData != null)
        {
            return GetCardName(troopCardPosition.PetInfoData);
        }
        else
        {
            return GetCardName(troopCardPosition.TroopData, useWeapon);
        }
    }

    string GetCardName(PetData petData)
    {
        return petData.LocalizedName;
    }

    /// <summary>
    /// Heroes show their weapon spell's localized name when useWeapon is true, otherwise the shim's
    /// Name; other troops use the troop's localized name.
    /// </summary>
    string GetCardName(TroopShim troopShim, bool useWeapon = true)
    {
        if (troopShim.IsHero)
        {
            if (useWeapon)
            {
                return LocalizationMgr.GetTextNonParams(troopShim.Spell.Name);
            }
            else
            {
                return troopShim.Name;
            }
        }
        else
        {
            return troopShim.Troop.LocalizedName;
        }
    }

    /// <summary>
    /// Troop data wins. A position without it is read as a pet and rated from the user's pet
    /// progress, which gives 0 when there is no progress.
    /// </summary>
    protected int GetRarityIndex(TroopCardPosition troopCardPosition, bool useWeapon, bool baseRarity = false)
    {
        if (troopCardPosition.TroopData != null)
        {
            return GetRarityIndex(troopCardPosition.TroopData, useWeapon, baseRarity);
        }
        return GetRarityIndex(UserData.GetPetProgress(troopCardPosition.PetInfoData.Id));
    }

    protected int GetRarityIndex(PetDataProgress petProgress)
    {
        if (petProgress != null)
        {
            return petProgress.Rarity;
        }
        return 0;
    }

    /// <summary>
    /// A hero with a weapon reports the weapon's rarity when useWeapon is set. Otherwise baseRarity
    /// chooses the troop's base rarity over CurrentRarity.
    /// </summary>
    protected int GetRarityIndex(TroopShim troopShim, bool useWeapon, bool baseRarity = false)
    {
        if (useWeapon && troopShim.IsHero && troopShim.GetWeapon() != null)
        {
            return troopShim.GetWeapon().GetRarityIndex();
        }
        return baseRarity ? troopShim.Troop.GetRarityIndex() : troopShim.CurrentRarity;
    }

    int GetLevel(TroopCardPosition troopCardPosition, bool useWeapon = true)
    {
        if (troopCardPosition.PetInfoData != null)
        {
            return GetLevel(troopCardPosition.PetInfoData);
        }
        else
        {
            return GetLevel(troopCardPosition.TroopData, useWeapon);
        }
    }

    /// <summary>
    /// Pets without progress report level 0.
    /// </summary>
    int GetLevel(PetData petData)
    {
        PetDataProgress petProgress = GWGameState.Inst.UserData.GetPetProgress(petData.Id);
        if (petProgress != null)
        {
            return petProgress.Level;
        }
        return 0;
    }

    /// <summary>
    /// Heroes report their weapon's level from user data when useWeapon is set, otherwise the
    /// shim's Level.
    /// </summary>
    int GetLevel(TroopShim troopShim, bool useWeapon = true)
    {
        if (troopShim.IsHero && useWeapon)
        {
            return UserData.GetWeaponLevel(troopShim.WeaponOverride);
        }
        else
        {
            return troopShim.Level;
        }
    }

    /// <summary>
    /// For a hero with a weapon, the base attack is replaced, not increased, by CountUpValues over
    /// the weapon's AttackIncrease at the user's weapon level. A hero without a weapon keeps the
    /// troop value, and the armor and health getters below follow the same rule.
    /// </summary>
    protected int GetAttack(TroopCard troopCard)
    {
        int attack = troopCard.TroopData.Attack;
        if (troopCard.IsHero)
        {
            Weapon weapon = troopCard.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                attack = HelperExtensions.CountUpValues(weapon.AttackIncrease, weaponLevel);
            }
        }
        return attack;
    }

    /// <summary>
    /// Applies the same rule as the TroopCard overload, reading the base value from the shim.
    /// </summary>
    protected int GetAttack(TroopShim troopShim)
    {
        int attack = troopShim.Attack;
        if (troopShim.IsHero)
        {
            Weapon weapon = troopShim.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                attack = HelperExtensions.CountUpValues(weapon.AttackIncrease, weaponLevel);
            }
        }
        return attack;
    }

    /// <summary>
    /// Armor uses ArmorIncrease in the same way, replacing the troop's armor for heroes with a
    /// weapon.
    /// </summary>
    protected int GetArmor(TroopCard troopCard)
    {
        int armor = troopCard.TroopData.Armor;
        if (troopCard.IsHero)
        {
            Weapon weapon = troopCard.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                armor = HelperExtensions.CountUpValues(weapon.ArmorIncrease, weaponLevel);
            }
        }
        return armor;
    }

    protected int GetArmor(TroopShim troopShim)
    {
        int armor = troopShim.Armor;
        if (troopShim.IsHero)
        {
            Weapon weapon = troopShim.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                armor = HelperExtensions.CountUpValues(weapon.ArmorIncrease, weaponLevel);
            }
        }
        return armor;
    }

    /// <summary>
    /// Health uses HealthIncrease in the same way, replacing the troop's health for heroes with a
    /// weapon.
    /// </summary>
    protected int GetHealth(TroopCard troopCard)
    {
        int health = troopCard.TroopData.Health;
        if (troopCard.IsHero)
        {
            Weapon weapon = troopCard.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                health = HelperExtensions.CountUpValues(weapon.HealthIncrease, weaponLevel);
            }
        }
        return health;
    }

    protected int GetHealth(TroopShim troopShim)
    {
        int health = troopShim.Health;
        if (troopShim.IsHero)
        {
            Weapon weapon = troopShim.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                health = HelperExtensions.CountUpValues(weapon.HealthIncrease, weaponLevel);
            }
        }
        return health;
    }
}
