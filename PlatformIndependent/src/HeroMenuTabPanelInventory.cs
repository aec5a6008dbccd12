using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inventory tab of collapsible groups. Which groups are open or closed is saved locally when the
/// user leaves and restored when the list is built.
/// </summary>
public class HeroMenuTabPanelInventory : GWHeroMenuTabPanel
{
    #region Member Variables: User Defined Values
    /// <summary>
    /// The button-enabled scrolling list that shows all the inventory entries.
    /// </summary>
    public GWButtonScrollingList ButtonScrollingList;

    /// <summary>
    /// The prefab that's used to represent inventory collection entries.
    /// </summary>
    public CollectionMenuEntry EntryPrefab;

    /// <summary>
    /// The prefab that'll be used to display the heading entries, which can collapse away.
    /// </summary>
    public CollapsableListHeadingEntry HeadingEntryPrefab;

    /// <summary>
    /// The parent object for the list.
    /// </summary>
    public GWSizer ListParent;
    #endregion
    #region Member Variables: Runtime
    // Our tracked heading entries, in case some of our filters open or close anything.
    private List<CollapsableListHeadingEntry> HeadingEntries;
    
    // Tracked references to the different entries that need to be refreshed.
    private CollectionMenuEntry GemsEntry;

    // Tracsk if stuff was collapsed (aka state that the user had left things in when leaving this menu
    Dictionary<string, bool> InventoryCollapsedOnEnter;
    #endregion

    #region Init
    /// <summary>
    /// Initializes the menu.
    /// </summary>
    /// <param name="parent">The parent handler for any menu events in the menu.</param>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // Set up the inventory groups and their entries on the list.
        InitializeCollectionElements();
    }

    public override void Activate()
    {
        base.Activate();

        // Scroll to the last selected entry
        int lastSelected = GetLastCollectionSelectedIndex();
        ButtonScrollingList.DragInstantly = true;
        Menu.SelectedElement = ButtonScrollingList.GetEntry(lastSelected);
        RefreshCollectionList(lastSelected);
        ButtonScrollingList.DragInstantly = false;
    }

    /// <summary>
    /// Saves the collapse state only if it differs from the state loaded or saved last time, so
    /// that unchanged visits do not rewrite the local save.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();

        // Init has not built the list yet, so there is no state to compare.
        if (HeadingEntries == null)
        {
            return;
        }

        // Check to see if anything is different. This way we only rebuild our local player save files IF stuff was collapsed
        Dictionary<string, bool> currentCollapsedState = new Dictionary<string, bool>(HeadingEntries.Count);
        bool somethingCollapsedSinceOnEnter = false;
        for (int i = 0; i < HeadingEntries.Count; i++)
        {
            CollapsableListHeadingEntry header = HeadingEntries[i];
            string headingTag = header.HeadingTag;
            // The stored value is ButtonsVisible, and init passes the same dictionary value back
            // as the initiallyCollapsed flag. Both sides must keep reading and writing this same
            // flag.
            bool headingIsCollapsed = header.ButtonsVisible;
            // Add throws on a repeated heading tag, so every group's HeadingTag must be unique.
            currentCollapsedState.Add(headingTag, headingIsCollapsed);

            // A heading that has no saved entry counts as a change, so new groups trigger a save.
            if (!InventoryCollapsedOnEnter.ContainsKey(headingTag) ||
                InventoryCollapsedOnEnter[headingTag] != headingIsCollapsed)
            {
                somethingCollapsedSinceOnEnter = true;
            }
        }

        if (somethingCollapsedSinceOnEnter)
        {
            // If serialization or saving fails, the error is swallowed and the in-memory state
            // below is still updated.
            try
            {
                string collapsedFilterString = GWJson.SerializeObject(currentCollapsedState);
                GWLocalSave.SavedInventoryFilterJSON = collapsedFilterString;
            }
            catch (Exception e)
            {
                if (e != null)
                {
                }
            }
        }

        // Becomes the baseline for the next comparison, whether or not the save succeeded.
        InventoryCollapsedOnEnter = currentCollapsedState; //keep track of current state new or old
    }
    #endregion
    #region Refresh

    /// <summary>
    /// The gems count is the only value refreshed live. All the other quantities are fixed when the
    /// list is built.
    /// </summary>
    protected override void RefreshData()
    {
        base.RefreshData();

        // One of the values that affects this menu is frequently changing: gems.
        // Update it here.
        if (GemsEntry != null)
        {
            GemsEntry.QuantityLabel.text = HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.Gems);
        }
    }
    #endregion
    #region Collection List Display/Navigation
    /// <summary>
    /// Builds all of the inventory groups and instantiates their heading and item entries in the list.
    /// </summary>
    private void InitializeCollectionElements()
    {
        var userData = GWGameState.Inst.UserData;

        // Because some things won't ever have a quantity of 0, we do that here.
        // This shouldn't happen too regularly, but should just be a better way of handling it vs having this be dictionary based or coded into the client.
        List<InventoryGroup> inventoryGroups = new List<InventoryGroup>();
        InventoryGroup resourceGroup = new InventoryGroup("[RESOURCES]");
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.Gold, userData.Gold, "[GOLD]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.Gems, userData.Gems, "[GEMS]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.Souls, userData.Souls, "[SOULS]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.Glory, userData.WeeklyTokens.Amount, "[GLORY]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.TreasureMaps, userData.TreasureMaps, "[TREASURE_MAPS]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.GuildSeals, userData.Seals, "[GUILD_SEALS]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.VaultKeys, userData.VaultKeys, "[VAULT_KEYS]", false));
        resourceGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.ChaosShards, userData.ChaosShards, "[CHAOS_SHARDS]", true));
        inventoryGroups.Add(resourceGroup);

        // Include Orbs.
        InventoryGroup orbGroup = new InventoryGroup("[ORBS]");
        // One entry per orb type below NUMTYPES, apart from the two excluded types. Orbs missing
        // from the dictionary show 0.
        for (int i = 0; i < (int) OrbType.NUMTYPES; i++)
        {
            if (i == (int) OrbType.ShadowGold || i == (int)OrbType.FireSoul)
            {
                continue; // These orb types are not shown.
            }
            // all orbs
            orbGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                        RewardType.Orb, userData.Orbs.ContainsKey(i) ? userData.Orbs[i] : 0, HelperExtensions.GetLocalizedName((OrbType)i), false, i));
        }
        inventoryGroups.Add(orbGroup);

        // Runes.
        InventoryGroup runeGroup = new InventoryGroup("[SOULFORGE_TAB_TRAITSTONES]");
        // Rune indices 0 to 39 are zero-padded to two digits for the localization key, so index 7
        // becomes "[RUNE07_NAME]".
        for (int i = 0; i < 40; i++)
        {
            string i_formatted = string.Format("{0:D2}", i);
            int amt = userData.GetNumRunes(i);
            string translateName = "[RUNE" + i_formatted + "_NAME]";
            runeGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                        RewardType.Rune, amt, translateName, true, i));
        }
        inventoryGroups.Add(runeGroup);

        // Keys.
        InventoryGroup keyGroup = new InventoryGroup("[KEYS]");
        for (int i = 0; i < userData.KeyTypes.Length; i++)
        {
            int amt = userData.KeyTypes[i];
            string translateName = "[KEYTYPE_" + i + "]";
            // A key type is listed only when its localization entry exists, so any index without
            // text is hidden.
            if (LocalizationMgr.Inst.EntryExists(translateName))
            {
                keyGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                            RewardType.Keys, amt, translateName, true, i));
            }
        }
        inventoryGroups.Add(keyGroup);

        // Jewels & diamonds.
        InventoryGroup jewelsGroup = new InventoryGroup("[SOULFORGE_TAB_JEWELS]");
        jewelsGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.JewelShard, userData.JewelShards, "[SHARD_NAME]", true));
        for (int i = 0; i < userData.Jewels.Length; i++)
        {
            int amt = userData.Jewels[i];
            string translateName = "[JEWEL" + string.Format("{0:D2}", i) + "_NAME]";
            jewelsGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                        RewardType.Jewel, amt, translateName, true, i));
        }
        jewelsGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                    RewardType.JewelDiamond, userData.Diamonds, "[DIAMONDS_GAINED]", true));
        inventoryGroups.Add(jewelsGroup);

        // Pet food.
        InventoryGroup petFoodGroup = new InventoryGroup("[SOULFORGE_UNLOCK_PET_FOOD]");
        for (int i = 0; i < 7; i++)
        {
            // Missing or short arrays show 0 for the remaining slots, so there are always 7 rows.
            int amt = userData.PetFood != null && userData.PetFood.Length > i ? userData.PetFood[i] : 0;
            string translateName = "[PETFOOD" + i.ToString("00") + "_NAME]";
            petFoodGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                        RewardType.PetFood, amt, translateName, true, i));
        }
        inventoryGroups.Add(petFoodGroup);

        // Ingots.
        InventoryGroup ingotsGroup = new InventoryGroup("[REWARD_HELP_HEADING_INGOTS]");
        // The bound is inclusive, giving 6 ingot rows numbered 00 to 05.
        for (int i = 0; i <= 5; i++)
        {
            int amt = userData.Ingots != null && userData.Ingots.Length > i ? userData.Ingots[i] : 0;
            string translateName = "[INGOT" + i.ToString("00") + "_NAME]";
            ingotsGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                        RewardType.Ingots, amt, translateName, true, i));
        }
        inventoryGroups.Add(ingotsGroup);
        
        // Forge scrolls
        InventoryGroup forgeScrolls = new InventoryGroup("[FORGESCROLLS]");
        // The loop bound reads ForgeScrolls.Length directly, so the null check inside the loop
        // never protects this loop.
        for (int i = 0; i < userData.ForgeScrolls.Length; i++)
        {
            int amt = userData.ForgeScrolls != null && userData.ForgeScrolls.Length > i ? userData.ForgeScrolls[i] : 0;
            string translateName = "[FORGESCROLL" + i.ToString("00") + "_NAME]";
            forgeScrolls.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                                RewardType.ForgeScroll, amt, translateName, true, i));
        }
        inventoryGroups.Add(forgeScrolls);

        // Gifts
        InventoryGroup giftGroup = new InventoryGroup("[GIFTS]");
        Dictionary<int, int> giftsDict = GWGameState.Inst.UserData.Gifts;
        int giftType = (int)GiftType.NormalUnpacked;
        // Only the unpacked normal gift type is shown. A missing dictionary or key shows 0.
        int line = giftsDict != null && giftsDict.ContainsKey(giftType) ? giftsDict[giftType] : 0;
        giftGroup.AssociatedCollections.Add(new CollectionMenuEntry.CollectionEntryData(
                                RewardType.Gift, line, "[GIFT00_NAME]", true, giftType));
        inventoryGroups.Add(giftGroup);

        // Go through each of the data sets we have, and instantiate them in the scroll list.
        GameObject listParent = ListParent.gameObject;
        UIDragScrollView scrollDragView = ButtonScrollingList.GetComponent<UIDragScrollView>();
        if (HeadingEntries == null)
        {
            HeadingEntries = new List<CollapsableListHeadingEntry>(inventoryGroups.Count);
        }

        // Clears the list in case this runs again, so headings are not tracked twice.
        HeadingEntries.Clear();

        // Load data about weither something was collapsed when we last left this screen
        try
        {
            string collapsedFilterString = GWLocalSave.SavedInventoryFilterJSON;
            // Deserialization errors are swallowed. Missing or bad saved data falls through to an
            // empty dictionary below, which leaves every group collapsed by default.
            InventoryCollapsedOnEnter = GWJson.DeserializeObject<Dictionary<string, bool>>(collapsedFilterString);
        }
        catch (Exception e)
        {
            if (e != null)
            {
            }
        }

        if (InventoryCollapsedOnEnter == null)
        {
            InventoryCollapsedOnEnter = new Dictionary<string, bool>(0);
        }

        int numGroups = inventoryGroups.Count;
        for (int i = 0; i < numGroups; ++i)
        {
            var currentGroup = inventoryGroups[i];
            
            // Verify this is a valid group for the user. We'll assume for now that they can't just not have anything in a group,
            // but that's also something we could do here.
            var subGroups = currentGroup.AssociatedCollections;
            int numEntries = subGroups.Count;
            // Groups with no entries get no heading at all. Their collapse state is therefore
            // never saved.
            if (numEntries <= 0)
            {
                continue;
            }

            string headingName = null;
            var headerEntry = listParent.InstantiateChild(HeadingEntryPrefab, headingName);
            // The heading is added to the scroll list before its children, so each group's
            // children directly follow its heading in entry order.
            ButtonScrollingList.AddNewEntry(headerEntry, true, true, true);
            headerEntry.Init(Parent);
            headerEntry.ParentSizer = ListParent;
            headerEntry.ParentDragScrollView = scrollDragView;

            // Instantiate all the child objects and give them to the heading before we do any updating.
            var collectionEntries = new GameObject[numEntries];
            for (int j = 0; j < numEntries; ++j)
            {
                var entryData = subGroups[j];

                string nameTag = null;
                var entry = listParent.InstantiateChild(EntryPrefab, nameTag);
                ButtonScrollingList.AddNewEntry(entry, true, true, true);
                entry.Init(Parent);
                entry.ParentSizer = ListParent;
                entry.ParentDragScrollView = scrollDragView;
                entry.InitData(entryData);

                // Track the gems entry.
                if (GemsEntry == null && entryData.CollectionType == RewardType.Gems)
                {
                    GemsEntry = entry;
                }

                // Store the entry in the array.
                collectionEntries[j] = entry.gameObject;
            }

            // We need to see if we want this collapsed by default
            bool initiallyCollapsed = true;
            if (InventoryCollapsedOnEnter.ContainsKey(currentGroup.HeadingTag))
            {
                initiallyCollapsed = InventoryCollapsedOnEnter[currentGroup.HeadingTag];
            }

            // Pass off the set of child objects.
            headerEntry.InitData(currentGroup.HeadingTag, collectionEntries, ButtonScrollingList, initiallyCollapsed);
            HeadingEntries.Add(headerEntry);
        }
    }

    /// <summary>
    /// Centers the list on the desired entry.
    /// </summary>
    /// <param name="selectedEntryIndex">The index of the selected entry in the list.</param>
    public void RefreshCollectionList(int selectedEntryIndex)
    {
        ButtonScrollingList.SetShownEntryIndex(selectedEntryIndex);
        ButtonScrollingList.ItemSizer.RefreshPositions();
        ButtonScrollingList.UpdateBounds();
        ButtonScrollingList.KeepShownEntryOnscreen();
    }

    /// <summary>
    /// Returns the index of the currently selected entry in the list.
    /// </summary>
    /// <returns>The index of the currently selected entry in the list.</returns>
    private int GetLastCollectionSelectedIndex()
    {
        int index = 0;
        var entries = ButtonScrollingList;
        int count = entries.EntryCount;
        for (int i = 0; i < count; ++i)
        {
            GWMenuChild entry = entries.GetEntry(i);
            if (entry != null && entry.Selected)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// A heading tag with its entry data. The tag is also the key for the saved collapse state.
    /// </summary>
    protected struct InventoryGroup
    {
        public string HeadingTag;
        public List<CollectionMenuEntry.CollectionEntryData> AssociatedCollections;

        public InventoryGroup(string headingTag) : this()
        {
            this.HeadingTag = headingTag;
            AssociatedCollections = new List<CollectionMenuEntry.CollectionEntryData>();
        }
    }
    #endregion
}
