/*
 * Builds a debug tab of cheat controls. Checkboxes flip static game-state flags, and pickers
 * submit unlock requests for weapons, troops and pets. The tab also offers a treasure gnome chance
 * field, an achievement reset and a photo mode launcher. Init creates every entry; Activate
 * refreshes the list and selects the first element for controllers; Update writes the active
 * loader status each frame. The troop and pet pickers index into static, sorted, cached lists, and
 * moving their selection loads a portrait through a coroutine. Unlock requests go to
 * GWSubmitCheatLoader as text commands built from the chosen ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugTabMenuTroopsTab : DebugTabMenuTab
{
    /// <summary>
    /// Sent in place of a weapon ID when the first weapon entry, All Weapons, is chosen.
    /// </summary>
    private const int ALL_WEAPON_UNLOCK_ID = 999;

    /// <summary>
    /// Built once and shared by all tab instances; the picker entries follow the order of these
    /// lists, so a selection index reads them directly.
    /// </summary>
    private static List<GWTroopData> TroopsList = null;
    private static List<PetData> PetsList = null;
    /// <summary>
    /// The last index handed to a portrait loader, used to skip reloading the same image; both the
    /// troop loader and the pet loader write it.
    /// </summary>
    int PrevUnlockTroopIndex = -1;

    public UITexture TroopPortrait;
    public UILabel StatusText;

    public DebugTabMenuTroopsTab()
    {
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        InitializeCheatEntries();
    }

    public override void Activate()
    {
        base.Activate();
        RefreshCheatsList(0);
        SelectFirstElementForController();
    }

    public void Update()
    {
        DrawStatus();
    }

    void DrawStatus()
    {
        if (StatusText)
        {
            StatusText.text = GetActiveLoadersStrings();
        }
    }

    void InitializeCheatEntries()
    {
        CreateCheatEntryCheckbox("Show unreleased troops & kingdoms", GWGameState.ShowUnreleasedTroopsAndKingdoms, ShowUnreleasedTroopsAndKingdoms);
        CreateCheatEntryCheckbox("Ignore Kingdom Locked Status", GWGameState.IgnoreKingdomLockedCondition, ToggleIgnoreKingdomLockedConditions);
        CreateCheatEntryCheckbox("Unlock all game modes", GWGameState.UnlockAllGameModes, ToggleUnlockAllGameModes);
        CreateCheatEntryCheckbox("Show Troop Bonuses Button", GWGameState.ShowTroopBonusesButton, ShowTroopBonusesButton);
        CreateCheatEntryCheckbox("Override Player with AI", GWGameState.PlayerAIOverride, TogglePlayerAIOverrideMode);
        CreateCheatEntryCheckbox("No AI Turns", GWGameState.NoAIMoveMode, ToggleNoAITurnMode);
        CreateCheatEntryCheckbox("Ignore Guild Unlock Data Status", GWGameState.IgnoreGuildUnlockDataStatus, ToggleIgnoreGuildUnlockDataStatus);

        // Weapon entries read "Id - localized name" in array order after the All Weapons entry, so
        // a list index minus one gives the array index.
        if (GWGameState.Inst.WorldData != null && GWGameState.Inst.WorldData.Weapons != null)
        {
            Weapon[] Weapons = GWGameState.Inst.WorldData.Weapons;
            List<string> WeaponEntries = new List<string>();

            // Add an "all weapons" option at the start of the list
            WeaponEntries.Add(string.Format("{0} - {1}", ALL_WEAPON_UNLOCK_ID, "All Weapons"));

            int nWeaponCount = Weapons.Length;
            for (int i = 0; i < nWeaponCount; ++i)
            {
                string name = LocalizationMgr.Inst.GetEntry(Weapons[i].Name);
                int Id = Weapons[i].Id;
                WeaponEntries.Add(string.Format("{0} - {1}", Id, name));
            }

            CreateCheatEntryList("Unlock Weapon", WeaponEntries, 0, UnlockWeaponCheat);
        }

        if(GWGameState.Inst.WorldData != null && GWGameState.Inst.WorldData.Troops != null)
        {
            // The cached list is built only the first time; later tabs reuse it, along with the
            // added entry.
            if(TroopsList == null)
            {
                TroopsList = new List<GWTroopData>(GWGameState.Inst.WorldData.Troops);

                //add a special option to unlock all troops
                TroopsList.Add(new GWTroopData() { Id = 5999, Name = "All Troops" });

                // Sorting by Id places the All Troops entry among the real troops by its Id, not
                // at the end.
                TroopsList.Sort(delegate (GWTroopData a, GWTroopData b)
                {
                    return a.Id.CompareTo(b.Id);
                });
            }

            List<string> TroopEntries = new List<string>(TroopsList.Count);
            foreach(GWTroopData troopData in TroopsList)
            {
                TroopEntries.Add(string.Format("{0} - {1}", troopData.Id, troopData.GetTroopLocalizedName()));
            }

            // The group's callback receives its entries in the order they are added here: the
            // troop list first, then the quantity.
            CheatEntryGroup TroopsGroup = new CheatEntryGroup(UnlockTroopCheat);

            TroopsGroup.AddEntry(CreateCheatEntryList("Unlock Troop", TroopEntries, 0, null, LoadTroopImage));
            TroopsGroup.AddEntry(CreateCheatEntryNumber("Troop Quantity", 1));
        }

        if (GWGameState.Inst.WorldData != null && GWGameState.Inst.WorldData.Pets != null)
        {
            if (PetsList == null)
            {
                PetsList = new List<PetData>(GWGameState.Inst.WorldData.Pets);

                //add a special option to unlock all Pets
                var uniqueAllData = new PetData() { Id = 12999, Name = "All Pets" };
                // Pet entries are labelled from LocalizedName, so the added entry needs that name
                // filled in here.
                uniqueAllData.UpdateLocalizedName();

                PetsList.Add(uniqueAllData);

                PetsList.Sort(delegate (PetData a, PetData b)
                {
                    return a.Id.CompareTo(b.Id);
                });
            }

            List<string> PetEntries = new List<string>(PetsList.Count);
            foreach (PetData petData in PetsList)
            {
                PetEntries.Add(string.Format("{0} - {1}", petData.Id, petData.LocalizedName));
            }

            CheatEntryGroup PetsGroup = new CheatEntryGroup(UnlockPetCheat);

            PetsGroup.AddEntry(CreateCheatEntryList("Unlock Pet", PetEntries, 0, null, LoadPetImage));
            PetsGroup.AddEntry(CreateCheatEntryNumber("Pet Quantity", 1));
        }

        // Starts at the larger of the economy and user chances, shown as a whole percent; for
        // example, 0.05 shows as 5.
        CreateCheatEntryNumber("Treasure Gnome Chance %", Mathf.RoundToInt(Mathf.Max(GWGameState.Inst.EconomyModel.TreasureGnomeSpawnChance, GWGameState.Inst.UserData.TreasureGnomeSpawnChance) * 100f), SetTreasureGnomeProbability, "(0-100)");
        CreateCheatEntryButton("Reset All Stats and Achievements", ResetAchievementsCheat, "Currently Steam only");

        List<string> photoRoomTypes = new List<string>();

        // The first four Mode values, cast from 0 to 3, are followed by a Debug Mode entry, which
        // is also the default selection.
        for (int i = 0; i < 4; ++i)
        {
            PhotoModeMenu.Mode mode = (PhotoModeMenu.Mode)i;
            photoRoomTypes.Add(mode.ToString() + " Mode");
        }
        photoRoomTypes.Add("Debug Mode");

        CreateCheatEntryList("Open Photo Mode", photoRoomTypes, photoRoomTypes.Count - 1, OpenPhotoMode);
    }

    void LoadTroopImage(int selectedIndex)
    {
        if (PrevUnlockTroopIndex != selectedIndex)
        {
            // The coroutine runs on the game-state object, so the load doesn't depend on this tab
            // staying active.
            GWGameState.Inst.StartCoroutine(SetTroopPortraitImage(selectedIndex));
        }
    }

    IEnumerator SetTroopPortraitImage(int selectedIndex)
    {
        // The index is recorded before loading starts, so selecting the same index again is
        // skipped even while this load is still running.
        PrevUnlockTroopIndex = selectedIndex;
        GWTroopData troopData = TroopsList[selectedIndex];
        bool skip = true;
        if (troopData.FileBase != null)
        {
            string troopImageName = HelperFunctions.GetTroopTextureFilePath(troopData.FileBase);
            if (troopImageName != null)
            {
                TroopPortrait.gameObject.SetActive(true);
                skip = false;
                yield return TroopPortrait.SetTextureName(troopImageName, false, false);
            }
        }

        // With no file base or no resolved path, the portrait is hidden instead of keeping an old
        // image.
        if (skip)
        {
            TroopPortrait.gameObject.SetActive(false);
        }
    }

    void LoadPetImage(int selectedIndex)
    {
        if (PrevUnlockTroopIndex != selectedIndex)
        {
            GWGameState.Inst.StartCoroutine(SetPetPortraitImage(selectedIndex));
        }
    }

    /// <summary>
    /// Works like the troop loader, but reads PetsList and the pet texture path and shows the
    /// result in the same portrait.
    /// </summary>
    IEnumerator SetPetPortraitImage(int selectedIndex)
    {
        PrevUnlockTroopIndex = selectedIndex;
        PetData petData = PetsList[selectedIndex];
        bool skip = true;
        if (petData.FileBase != null)
        {
            string petImageName = HelperFunctions.GetPetTextureFilePath(petData.FileBase);
            if (petImageName != null)
            {
                TroopPortrait.gameObject.SetActive(true);
                skip = false;
                yield return TroopPortrait.SetTextureName(petImageName, false, false);
            }
        }

        if (skip)
        {
            TroopPortrait.gameObject.SetActive(false);
        }
    }

    void ShowUnreleasedTroopsAndKingdoms(bool isSet)
    {
        GWGameState.ShowUnreleasedTroopsAndKingdoms = isSet;
        // If the world map menu exists, its kingdoms are refreshed so the new flag shows at once.
        WorldMap worldMap = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(WorldMap)) as WorldMap;
        if (worldMap != null)
        {
            worldMap.KingdomManager.RefreshData();
        }
    }

    void ShowTroopBonusesButton(bool isSet)
    {
        GWGameState.ShowTroopBonusesButton = isSet;
    }

    void ToggleIgnoreKingdomLockedConditions(bool isSet)
    {
        GWGameState.IgnoreKingdomLockedCondition = isSet;

        WorldMap worldMap = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(WorldMap)) as WorldMap;
        if (worldMap != null)
        {
            worldMap.KingdomManager.RefreshData();
        }
    }

    void ToggleUnlockAllGameModes(bool isSet)
    {
        GWGameState.UnlockAllGameModes = isSet;
    }

    void TogglePlayerAIOverrideMode(bool isSet)
    {
        GWGameState.PlayerAIOverride = isSet;
    }

    void ToggleNoAITurnMode(bool isSet)
    {
        GWGameState.NoAIMoveMode = isSet;
    }

    void ToggleIgnoreGuildUnlockDataStatus(bool isSet)
    {
        GWGameState.IgnoreGuildUnlockDataStatus = isSet;
    }

    void UnlockWeaponCheat(int selectionIndex)
    {
        Weapon[] Weapons = GWGameState.Inst.WorldData.Weapons;
        int weaponID = ALL_WEAPON_UNLOCK_ID;
        // Index 0 is All Weapons, so each real weapon sits one slot later in the list than in the
        // array.
        if(selectionIndex > 0)
        {
            weaponID = Weapons[selectionIndex - 1].Id;
        }
        int maxWeaponID = Weapons.Length;

        string Command = string.Format("addweapon_{0}", weaponID);

        const int weaponBaseID = 1000;
        // The second argument is 1000 plus the weapon count; with 50 weapons, it is 1050.
        GWSubmitCheatLoader.DoRequest(Command, weaponBaseID + maxWeaponID);
    }

    void UnlockTroopCheat(List<CheatEntry> cheatEntries)
    {
        CheatEntryList cheatEntryListTroop = cheatEntries[0] as CheatEntryList;
        CheatEntryNumber cheatEntryNumberTroop = cheatEntries[1] as CheatEntryNumber;

        // The selection index maps straight into TroopsList because the entries were built from
        // that list in order.
        GWTroopData troopData = TroopsList[cheatEntryListTroop.SelectionIndex];

        string Command = string.Format("addtroop_{0}", troopData.Id);

        int maxTroopID = GWGameState.Inst.WorldData.Troops.Length;

        const int troopBaseID = 6000;
        // Passes the chosen quantity and 6000 plus the troop count; with 120 troops, that is 6120.
        GWSubmitCheatLoader.DoRequest(Command, cheatEntryNumberTroop.Number, troopBaseID + maxTroopID);
    }

    void UnlockPetCheat(List<CheatEntry> cheatEntries)
    {
        CheatEntryList cheatEntryListPet = cheatEntries[0] as CheatEntryList;
        CheatEntryNumber cheatEntryNumberPet = cheatEntries[1] as CheatEntryNumber;

        PetData petData = PetsList[cheatEntryListPet.SelectionIndex];

        string Command = string.Format("addpet_{0}", petData.Id);

        int maxPetID = GWGameState.Inst.WorldData.Pets.Length;

        const int petBaseID = 13000;
        // Follows the same pattern as troops: the quantity, then 13000 plus the pet count.
        GWSubmitCheatLoader.DoRequest(Command, cheatEntryNumberPet.Number, petBaseID + maxPetID);
    }

    void SetTreasureGnomeProbability(int probabilityPercent)
    {
        // The percent becomes a fraction; for example, 25 gives 0.25 and the command
        // setgnomeprobability_0.25. The local user value is updated before the request is sent.
        float probability = probabilityPercent * 0.01f;
        GWGameState.Inst.UserData.TreasureGnomeSpawnChance = probability;

        string Command = string.Format("setgnomeprobability_{0}", probability);
        GWSubmitCheatLoader.DoRequest(Command);
    }

    void ResetAchievementsCheat()
    {
        var platformManager = PlatformIndependent.PlatformManager.Inst;
        // Returns without doing anything when no platform manager or achievement manager is
        // available.
        if (platformManager == null)
            return;
        if (platformManager.AchievementManager == null)
            return;
        platformManager.AchievementManager.ResetAllAchievements();
    }

    void OpenPhotoMode(int index)
    {
        int id = -1;

        // Each mode picks a random ID from its own data set; an index that matches no case leaves
        // id at -1.
        switch (((PhotoModeMenu.Mode)index))
        {
            case PhotoModeMenu.Mode.Troops:
                id = GWTroopDataMgr.Inst.TroopData[UnityEngine.Random.Range(0, GWTroopDataMgr.Inst.TroopData.Length)].Id;
                break;
            case PhotoModeMenu.Mode.Weapons:
                id = GWGameState.Inst.WorldData.Weapons[UnityEngine.Random.Range(0, GWGameState.Inst.WorldData.Weapons.Length)].Id;
                break;
            case PhotoModeMenu.Mode.Pets:
                id = PetDataMgr.Inst.Pets[UnityEngine.Random.Range(0, PetDataMgr.Inst.Pets.Length)].Id;
                break;
            case PhotoModeMenu.Mode.Class:
                id = GWGameState.Inst.WorldData.HeroClasses[UnityEngine.Random.Range(0, GWGameState.Inst.WorldData.HeroClasses.Length)].Id;
                break;
        }

        // The debug menu closes before photo mode opens.
        Menu.CloseMenu();
        GWMenuSuperSystem.Inst.LaunchPhotoModeMenu(id);
    }
}
