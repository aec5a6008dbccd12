/*
 * Shows one troop, pet, weapon or hero class full screen over a kingdom backdrop, with its labels,
 * traits, stats and spell panel, and lets the player hide the interface to take and share a
 * screenshot. InitialiseMenuData sizes the backdrop and passes the item id to SetMainImage.
 * SetMainImage loads the item's textures, fills the info sections through the Set*Data methods and
 * calls SetKingdomBackgroundFromFileBase to swap the backdrop, shield and particle effect. The
 * Prepare, Screenshot and Settings screens change through coroutines started on GWGameState.Inst,
 * and IsTransitioning blocks input while fades and slides run. With cheats on, a debug picker
 * builds name-to-id lists once and sends each choice back into SetMainImage, while the settings
 * panel offers owned kingdoms, a detail level and display toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlatformIndependent;
using UnityEngine;

/// <summary>
/// A GWMenu that adds its own input routing on top of the base menu. It also counts its running
/// transitions as an input block.
/// </summary>
public class PhotoModeMenu : GWMenu
{
    #region Enums
    /// <summary>
    /// The order must match the modeNames array in DisplayDebugMode, because the picker's index is
    /// cast straight to Mode. Count is not a mode; it is the exclusive upper bound for the random
    /// pick.
    /// </summary>
    public enum Mode
    {
        Troops,
        Weapons,
        Pets,
        Class,
        Count
    }

    /// <summary>
    /// Count is not a screen. SwapScreenMode and AnimateSettingsMenu read it as "toggle from the
    /// current screen".
    /// </summary>
    public enum ScreenType
    {
        Prepare,
        Screenshot,
        Settings,
        Count,
    }

    /// <summary>
    /// Stored in CurrentInfoDetail by SetInfoDetail. Only None changes what is drawn here, by
    /// fading DetailArea to zero alpha; Some and All differ only in how many sections stay active.
    /// </summary>
    public enum InfoDetail
    {
        All,
        Some,
        None,
        Count
    }
    #endregion Enums

    /// <summary>
    /// Shown only when GoWApplication.CHEATS is set, which InitialiseMenuData decides on each open.
    /// </summary>
    public GWButton CheatButton;
    /// <summary>
    /// Instantiated under AvatarHolder the first time a weapon or class is shown. The instance is
    /// then kept in Avatar and reused for later weapons and classes.
    /// </summary>
    public Avatar AvatarPrefab;
    public GameObject AvatarHolder;
    public UITexture Background;
    /// <summary>
    /// Holds the interface that fades out when the Screenshot screen opens and fades back in on
    /// Prepare. Awake makes it fully visible.
    /// </summary>
    public UIWidget ScreenshotHideArea;
    /// <summary>
    /// The opposite of ScreenshotHideArea: it starts inactive at zero alpha and is faded in only
    /// for the Screenshot screen.
    /// </summary>
    public UIWidget ScreenshotShowArea;
    /// <summary>
    /// Help hint that OnScreenshotDisplayedAsync blinks on and off while the Screenshot screen is
    /// up. It is reset to hidden when that screen ends.
    /// </summary>
    public UIWidget ScreenshotHelpGroup;
    /// <summary>
    /// TroopImage, PetImage and AvatarHolder are the three display roots. SetMainImageAsync turns
    /// all of them off and then turns on only the one that matches the item.
    /// </summary>
    public UITexture TroopImage;
    public UITexture PetImage;

    /// <summary>
    /// Each dictionary maps a localized name to an item id, and the name is also the text shown in
    /// the matching picker list. Each one stays null until the debug picker first opens, and
    /// DisplayDebugMode uses that null as its "not built yet" flag.
    /// </summary>
    protected Dictionary<string, int> AvailableTroops;
    protected Dictionary<string, int> AvailableWeapons;
    protected Dictionary<string, int> AvailablePets;
    protected Dictionary<string, int> AvailableClasses;
    /// <summary>
    /// Maps display name to kingdom file base. Unreleased backgrounds found in the asset listing
    /// use the file base as both key and value.
    /// </summary>
    protected Dictionary<string, string> AvailableBackgrounds;

    /// <summary>
    /// Direct children of SizerGroupHolder that were active when CacheAvailableObjects last ran.
    /// The detail setting hides entries from the end of this list, and its count decides how many
    /// detail options exist.
    /// </summary>
    protected List<GameObject> DisplayedGameObjects = new List<GameObject>();

    public UIWidget DebugArea;
    /// <summary>
    /// Mode selector of the debug picker. Its value-changed handler calls OnModeChanged, which
    /// shows the one item list for that mode.
    /// </summary>
    public GWButtonListOptions AvailableModesOption;
    public GWButtonListOptions AvailableTroopsOption;
    public GWButtonListOptions AvailableWeaponsOption;
    public GWButtonListOptions AvailablePetsOption;
    public GWButtonListOptions AvailableClassesOption;
    /// <summary>
    /// Background list of the debug picker. It stays visible in every mode, unlike the four item
    /// lists.
    /// </summary>
    public GWButtonListOptions AvailableBackgroundsOption;
    /// <summary>
    /// Part of the debug picker's gamepad column built in UpdateDebugControllerLinks.
    /// </summary>
    public GWToggle MatchBackground;
    /// <summary>
    /// Refreshed after OnModeChanged swaps which item list is active, so the picker layout follows
    /// the visible list.
    /// </summary>
    public GWSizer AvailableOptionsSizer;
    /// <summary>
    /// Parent of the info sections. Its child order sets which sections the detail level hides
    /// first, and ShrinkItemsIfRequired scales it to fit InfoArea.
    /// </summary>
    public GWSizer SizerGroupHolder;

    public UIWidget InfoArea;
    public UIWidget DetailArea;
    public UILabel Name;
    public UILabel Level;
    public UITexture KingdomShield;
    public UILabel KingdomName;
    public UILabel Type;
    public UILabel Rarity;
    public UILabel FlavorText;
    public UIWidget FlavorTextHolder;
    public GameObject SpellHolder;
    public UILabel SpellName;
    public UILabel SpellDescription;
    public UITexture SpellImage;
    public UITexture SpellImageForeground;
    /// <summary>
    /// Trait slots for troops and classes. SetTraitData reads element 0 to toggle their parent, so
    /// the array must hold at least one entry.
    /// </summary>
    public TraitHolderDisplay[] MiniTraitDescriptions;
    public StatHolderDisplay StatsDisplay;
    public GameObject HeroTalentHolder;
    /// <summary>
    /// Slot i shows trait i of the talent tree that the hero picked for that slot, as filled in by
    /// SetHeroTalentData.
    /// </summary>
    public HeroTalentHolderDisplay[] HeroTalentDescriptions;
    public UIWidget WeaponAffixHolder;
    /// <summary>
    /// Slot i shows affix i of the current weapon. Slots past the weapon's affix count are hidden.
    /// </summary>
    public AffixHolderDisplay[] AffixHolders;
    /// <summary>
    /// Layout sizers of the info area. They are refreshed at the end of a frame after any section
    /// is shown or hidden, so they measure the new layout.
    /// </summary>
    public GWSizer[] InfoSizers;
    
    /// <summary>
    /// Child of Background created from the kingdom's effect prefab. Each backdrop change destroys
    /// it and may replace it.
    /// </summary>
    protected KingdomParticleEffect CurrentKingdomParticleEffect;
    /// <summary>
    /// Set only while a sizing run is waiting for SizerGroupHolder to become active, so later
    /// callers join that run instead of starting another one.
    /// </summary>
    protected Coroutine IsSizingCoroutine;

    /// <summary>
    /// Label tag of the last detail option, which shows every section. InitSettingsMenu also uses
    /// it as the dropdown's first label.
    /// </summary>
    private const string ALL_LOCALIZATION_TAG = "[MAX]";


    public Avatar Avatar { get; protected set; }
    /// <summary>
    /// Last id passed to SetMainImageAsync, even when it matched no item. ToggleDebugMode uses it
    /// to preselect entries when the picker lists are built.
    /// </summary>
    public int CurrentItemId { get; set; }
    /// <summary>
    /// Kingdom of the shown item, or 3000 when it gives none. OnDefaultButtonPressed restores the
    /// backdrop from this id.
    /// </summary>
    public int DefaultKingdomId { get; set; }
    /// <summary>
    /// File base of the backdrop last requested. It is used to preselect the background list and
    /// the owned-kingdom dropdown.
    /// </summary>
    public string CurrentKingdomFileBase { get; set; }

    private bool _MatchKingdom = true;
    /// <summary>
    /// The debug picker passes this as setBackgroundImage. While it is false, picking a new item
    /// keeps the current backdrop.
    /// </summary>
    public bool MatchKingdom
    {
        get
        {
            return _MatchKingdom;
        }
        set
        {
            _MatchKingdom = value;
        }
    }
    /// <summary>
    /// Set by OnModeChanged. GetScreenshotInfo picks its share text tags from it.
    /// </summary>
    public Mode CurrentMode { get; protected set; }
    public bool DebugModeDisplayed { get; private set; }
    /// <summary>
    /// Set to Prepare in Awake. OnControllerEvent routes every input on this value.
    /// </summary>
    public ScreenType CurrentScreenType { get; protected set; }
    /// <summary>
    /// True while SwapScreenModeAsync fades or AnimateSettingsMenuAsync slides the settings panel,
    /// which makes InputBlocked true too.
    /// </summary>
    public bool IsTransitioning { get; protected set; }

    public override bool InputBlocked
    {
        get
        {
            return base.InputBlocked || IsTransitioning;
        }
    }
    #region Menu Unity Methods
    /// <summary>
    /// Sets the Prepare layout directly with no fade, then builds the settings panel, so both are
    /// in place before InitialiseMenuData runs.
    /// </summary>
    private void Awake()
    {
        CurrentScreenType = ScreenType.Prepare;
        ScreenshotShowArea.alpha = 0f;
        ScreenshotShowArea.cachedGameObject.SetActive(false);
        ScreenshotHideArea.alpha = 1f;
        ScreenshotHideArea.cachedGameObject.SetActive(true);

        InitSettingsMenu();
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    /// <summary>
    /// Runs when the menu opens with its data. It fits the backdrop, loads the item and then opens
    /// or hides the debug picker, skipping the input-block check because the menu has only just
    /// opened.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Menu data of any other type also gives null here.
        InitData initData = menuData as InitData;
        // With no InitData the id is -1, and that also counts as below 1000 below.
        int displayItemId = initData != null ? initData.DisplayItemId : -1;

        if (Panel != null)
        {
            Vector2 windowSize = Panel.GetWindowSize();

            // Example: a 1920 by 1080 window gives about 1.78, so the backdrop fits by width; 2048
            // by 1536 gives about 1.33, so it fits by height.
            float ratio = windowSize.x / windowSize.y;

            // Screens at about 16:9 or wider fit the backdrop by width. Narrower screens fit it by
            // height, so the backdrop always covers the screen.
            if (ratio >= 1.77f)
            {
                Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            }
            else
            {
                Background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            }
        }

        // Unity runs a new coroutine up to its first yield before StartCoroutine returns. So by
        // the next line CurrentMode already matches the item, and the mode list starts on it.
        SetMainImage(displayItemId);
        // Ids below 1000 open the debug picker. DisplayDebugMode turns it on only when cheats are
        // enabled.
        DisplayDebugMode(displayItemId < 1000, displayItemId, true);
        CheatButton.gameObject.SetActive(GoWApplication.CHEATS);
    }

    /// <summary>
    /// Switches the info area and the debug picker. On the first showing it builds the five picker
    /// lists, and when selectedId is below 1000 it picks a random mode.
    /// </summary>
    protected void DisplayDebugMode(bool enable, int selectedId = -1, bool ignoreInputBlocked = false)
    {
        // ignoreInputBlocked is set only by InitialiseMenuData, which must be able to set the
        // picker state even while input is blocked.
        if (InputBlocked && !ignoreInputBlocked)
        {
            return;
        }

        // The debug area can never be shown without cheats, whatever enable is.
        DebugModeDisplayed = enable && GoWApplication.CHEATS;

        InfoArea.cachedGameObject.SetActive(!DebugModeDisplayed);
        DebugArea.cachedGameObject.SetActive(DebugModeDisplayed);

        // Deferred to the end of the frame, so the sizers measure after the info and debug areas
        // have swapped.
        HelperFunctions.DoActionAtEndOfFrame(() =>
            {
                for (int i = 0; i < InfoSizers.Length; ++i)
                {
                    InfoSizers[i].ForceRefresh();
                }
            });

        // With cheats on, gamepad focus is cleared both when the picker opens and when it closes.
        // UpdateDebugControllerLinks sets it again on the mode list when the picker opens.
        if (GoWApplication.CHEATS)
        {
            SelectedElement = null;
        }

        if (!DebugModeDisplayed)
        {
            return;
        }

        #region Setup Options
        // Each picker list is built once and then reused. The null or empty checks stop
        // value-changed handlers from being added twice on later toggles.
        if (AvailableModesOption.CurrentTitles == null || AvailableModesOption.CurrentTitles.Count <= 0)
        {
            // The positions must match the Mode values, because the handler below casts the list
            // index to Mode.
            string[] modeNames = new string[]
            {
                "[TROOPS]",
                "[WEAPON]",
                "[PETS]",
                "[CLASS]",
            };

            AvailableModesOption.Init(Parent);
            // Starts on the current mode. SetMainImage has already set it from the shown item, or
            // left it at Troops when the id matched nothing.
            AvailableModesOption.Init(new List<string>(modeNames), ((int)CurrentMode));
            EventDelegate.Add(AvailableModesOption.OnValueChanged, () =>
                {
                    OnModeChanged((Mode)AvailableModesOption.CurrentIndex);
                });
        }

        if (AvailableWeapons == null)
        {
            string selectedText = null;

            // Null entries are skipped, so the dictionary and name list may hold fewer items than
            // the weapons array.
            Weapon[] weapons = GWGameState.Inst.WorldData.Weapons;
            List<string> listIfNames = new List<string>(weapons.Length);
            AvailableWeapons = new Dictionary<string, int>(weapons.Length);
            for (int i = 0; i < weapons.Length; ++i)
            {
                Weapon weapon = weapons[i];
                if (weapon == null)
                {
                    continue;
                }

                // Unreleased weapons appear only when ShowUnreleasedTroopsAndKingdoms is set.
                if (!GWGameState.ShowUnreleasedTroopsAndKingdoms && !weapon.IsReleased)
                {
                    continue;
                }

                string weaponName = weapon.LocalizedName;

                // Names are dictionary keys, so two items with the same localized name would throw
                // on Add.
                AvailableWeapons.Add(weaponName, weapon.Id);
                listIfNames.Add(weaponName);
                if (weapon.Id == selectedId)
                {
                    selectedText = weaponName;
                }
            }
            // List<string>.Sort uses the default culture-aware comparer, so the list order follows
            // the current culture.
            listIfNames.Sort();

            // If nothing matches selectedId, or the names were sorted away from their ids, the
            // selection falls back to the first entry.
            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedText))
            {
                selectedIndex = listIfNames.IndexOf(selectedText);
            }

            // Each option list gets Init(Parent) and then Init with its titles and starting index,
            // the same as the mode list above.
            AvailableWeaponsOption.Init(Parent);
            AvailableWeaponsOption.Init(listIfNames, selectedIndex);


            EventDelegate.Add(AvailableWeaponsOption.OnValueChanged, () =>
                {
                    string unused = null;
                    int targetId = -1;
                    // Only the name from this call is used. The id it writes into targetId is
                    // replaced by the dictionary lookup that follows.
                    AvailableWeaponsOption.GetCurrentSelection(ref unused, ref targetId);
                    // The id is looked up again from the shown name, because the option list
                    // stores only names. A name that is not found sets targetId to 0.
                    AvailableWeapons.TryGetValue(unused, out targetId);

                    SetMainImage(targetId, MatchKingdom);
                });
        }


        // Same construction as the weapon list. Troops marked Invisible are left out too unless
        // unreleased content is shown.
        if (AvailableTroops == null)
        {
            string selectedText = null;

            GWTroopData[] troopDatums = GWTroopDataMgr.Inst.TroopData;
            List<string> listOfTroopNames = new List<string>(troopDatums.Length);
            AvailableTroops = new Dictionary<string, int>(troopDatums.Length);
            for (int i = 0; i < troopDatums.Length; ++i)
            {
                GWTroopData troopData = troopDatums[i];
                if (troopData == null)
                {
                    continue;
                }

                if (!GWGameState.ShowUnreleasedTroopsAndKingdoms 
                    && (!troopData.IsReleased || troopData.Invisible))
                {
                    continue;
                }

                string troopName = troopData.LocalizedName;

                // Two troops with the same localized name would make Add throw, as with weapons.
                AvailableTroops.Add(troopName, troopData.Id);
                listOfTroopNames.Add(troopName);
                if (troopData.Id == selectedId)
                {
                    selectedText = troopName;
                }
            }
            listOfTroopNames.Sort();

            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedText))
            {
                selectedIndex = listOfTroopNames.IndexOf(selectedText);
            }

            AvailableTroopsOption.Init(Parent);
            AvailableTroopsOption.Init(listOfTroopNames, selectedIndex);


            EventDelegate.Add(AvailableTroopsOption.OnValueChanged, () =>
                {
                    string unused = null;
                    int targetId = -1;
                    // The id is looked up again from the shown name, the same as in the weapon
                    // handler, and an unknown name gives 0.
                    AvailableTroopsOption.GetCurrentSelection(ref unused, ref targetId);
                    AvailableTroops.TryGetValue(unused, out targetId);

                    SetMainImage(targetId, MatchKingdom);
                });
        }

        // Same construction as the weapon list, built from PetDataMgr.
        if (AvailablePets == null)
        {
            string selectedText = null;

            PetData[] petDatums = PetDataMgr.Inst.Pets;
            List<string> listOfPetNames = new List<string>(petDatums.Length);
            AvailablePets = new Dictionary<string, int>(petDatums.Length);
            for (int i = 0; i < petDatums.Length; ++i)
            {
                PetData petData = petDatums[i];
                if (petData == null)
                {
                    continue;
                }

                if (!GWGameState.ShowUnreleasedTroopsAndKingdoms && !petData.IsReleased)
                {
                    continue;
                }

                string petName = petData.LocalizedName;

                AvailablePets.Add(petName, petData.Id);
                listOfPetNames.Add(petName);
                if (petData.Id == selectedId)
                {
                    selectedText = petName;
                }
            }
            listOfPetNames.Sort();

            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedText))
            {
                selectedIndex = listOfPetNames.IndexOf(selectedText);
            }

            AvailablePetsOption.Init(Parent);
            AvailablePetsOption.Init(listOfPetNames, selectedIndex);


            EventDelegate.Add(AvailablePetsOption.OnValueChanged, () =>
                {
                    string unused = null;
                    int targetId = -1;
                    AvailablePetsOption.GetCurrentSelection(ref unused, ref targetId);
                    AvailablePets.TryGetValue(unused, out targetId);

                    SetMainImage(targetId, MatchKingdom);
                });
        }

        // Same construction as the weapon list, but release is checked through the economy model
        // by class code instead of a flag on the data.
        if (AvailableClasses == null)
        {
            string selectedText = null;

            HeroClassData[] heroClasses = GWGameState.Inst.WorldData.HeroClasses;
            List<string> listOfClassNames = new List<string>(heroClasses.Length);
            AvailableClasses = new Dictionary<string, int>(heroClasses.Length);

            GWEconomyModel modelRef = GWGameState.Inst.EconomyModel;
            for (int i = 0; i < heroClasses.Length; ++i)
            {
                HeroClassData classData = heroClasses[i];
                if (classData == null)
                {
                    continue;
                }

                if (!GWGameState.ShowUnreleasedTroopsAndKingdoms && !modelRef.IsClassReleased(classData.Code))
                {
                    continue;
                }

                string className = classData.LocalizedName;

                AvailableClasses.Add(className, classData.Id);
                listOfClassNames.Add(className);
                if (classData.Id == selectedId)
                {
                    selectedText = className;
                }
            }
            listOfClassNames.Sort();

            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedText))
            {
                selectedIndex = listOfClassNames.IndexOf(selectedText);
            }

            AvailableClassesOption.Init(Parent);
            AvailableClassesOption.Init(listOfClassNames, selectedIndex);


            EventDelegate.Add(AvailableClassesOption.OnValueChanged, () =>
                {
                    string unused = null;
                    int targetId = -1;
                    AvailableClassesOption.GetCurrentSelection(ref unused, ref targetId);
                    AvailableClasses.TryGetValue(unused, out targetId);

                    SetMainImage(targetId, MatchKingdom);
                });
        }


        // Unlike the item lists, the preselection here compares file bases with
        // CurrentKingdomFileBase instead of comparing ids with selectedId.
        if (AvailableBackgrounds == null)
        {
            string selectedText = null;

            KingdomData[] kingdomDatums = KingdomDataMgr.Inst.KingdomData;
            List<string> listOfNames = new List<string>(kingdomDatums.Length);
            AvailableBackgrounds = new Dictionary<string, string>(kingdomDatums.Length);
            for (int i = 0; i < kingdomDatums.Length; ++i)
            {
                KingdomData kingdomData = kingdomDatums[i];
                if (kingdomData == null)
                {
                    continue;
                }

                // A released kingdom is listed only when HasLinks is true as well.
                if (!GWGameState.ShowUnreleasedTroopsAndKingdoms && (!kingdomData.IsReleased
 || !kingdomData.HasLinks()))
                {
                    continue;
                }

                string keyName = kingdomData.LocalizedName;

                AvailableBackgrounds.Add(keyName, kingdomData.FileBase);
                listOfNames.Add(keyName);
                if (kingdomData.FileBase == CurrentKingdomFileBase)
                {
                    selectedText = keyName;
                }
            }

            #region Add in unreleased to background options
            if (GWGameState.ShowUnreleasedTroopsAndKingdoms)
            {
                // Every Texture2D under the background path in each bundle listing is a candidate.
                // Only entries that no kingdom already lists are added.
                AssetsListing listing = GWAssetManager.Inst.AssetsListing;

                List<Listing> bundleListings = listing.BundleListings;

                string startsWithPath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "Background/";

                for (int i = 0; i < bundleListings.Count; ++i)
                {
                    Listing bundleListing = bundleListings[i];

                    List<ListingEntry> entries = bundleListing.Entries;
                    for (int j = 0; j < entries.Count; ++j)
                    {
                        ListingEntry listingEntry = entries[j];

                        if (listingEntry.FileType != "UnityEngine.Texture2D")
                        {
                            continue;
                        }

                        if (!listingEntry.FilePath.StartsWith(startsWithPath))
                        {
                            continue;
                        }
                        
                        // Replace removes every occurrence of the prefix and of ".png". Example:
                        // the prefix followed by "castle.png" gives the key "castle".
                        string keyName = listingEntry.FilePath.Replace(startsWithPath, string.Empty).Replace(".png", string.Empty);

                        // Unreleased backgrounds found in the asset listing are keyed by their
                        // file base. They are skipped when a kingdom already uses that file base.
                        if (!AvailableBackgrounds.ContainsValue(keyName))
                        {
                            AvailableBackgrounds.Add(keyName, keyName);
                            listOfNames.Add(keyName);
                            if (keyName == CurrentKingdomFileBase)
                            {
                                selectedText = keyName;
                            }
                        }
                    }
                }
            }
            #endregion Add in unreleased to background options

            listOfNames.Sort();

            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedText))
            {
                selectedIndex = listOfNames.IndexOf(selectedText);
            }

            AvailableBackgroundsOption.Init(Parent);
            AvailableBackgroundsOption.Init(listOfNames, selectedIndex);


            // Maps the chosen name back to a file base and passes the name as well, so the labels
            // show it. mapIndex keeps its default of -1, so both shield textures are requested.
            EventDelegate.Add(AvailableBackgroundsOption.OnValueChanged, () =>
                {
                    string keyName = null;
                    string fileBase = null;

                    int unused = -1;
                    AvailableBackgroundsOption.GetCurrentSelection(ref keyName, ref unused);

                    // A name missing from the dictionary leaves fileBase null.
                    AvailableBackgrounds.TryGetValue(keyName, out fileBase);
                    SetKingdomBackgroundFromFileBase(fileBase, keyName);
                });
        }
        #endregion Setup Options

        // Opening the picker without a chosen item selects a random mode, so the debug view starts
        // with something on screen.
        if (selectedId < 1000)
        {
            // create random set on opening
            int randomMode = UnityEngine.Random.Range(0, (int)Mode.Count);
            // Mode.Count is excluded from Range, because the int overload's upper bound is
            // exclusive.
            AvailableModesOption.SetOptionDisplay(randomMode);
        }

        // Links the gamepad navigation only when cheats are on; the method returns at once
        // otherwise.
        UpdateDebugControllerLinks();
    }

    /// <summary>
    /// Deferred to the end of the frame, so item lists just shown or hidden by OnModeChanged have
    /// settled before navigation is linked.
    /// </summary>
    private void UpdateDebugControllerLinks()
    {
        if (!GoWApplication.CHEATS)
        {
            return;
        }

        HelperFunctions.DoActionAtEndOfFrame(() =>
            {
                // Gamepad focus starts on the mode list each time the links are rebuilt.
                SelectedElement = AvailableModesOption;
                List<GWMenuElement> buttonList = new List<GWMenuElement>()
                {
                    AvailableModesOption,
                    AvailableTroopsOption,
                    AvailableWeaponsOption,
                    AvailablePetsOption,
                    AvailableClassesOption,
                    AvailableBackgroundsOption,
                    MatchBackground,
                };
                // All picker controls go into one column, so the gamepad moves through them from
                // top to bottom.
                List<GWMenuElement>[] buttons = HelperFunctions.ConvertButtonListToButtonGrid(buttonList, buttonList.Count);
                HelperFunctions.LinkGamepadNavigationForButtonGrid(buttons, false, false, true);
            });
    }

    /// <summary>
    /// Returning true marks the event as handled, so the base menu does not see it.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While a fade or slide runs, every event is swallowed.
        if (InputBlocked)
        {
            return true;
        }

        // On the screenshot screen every input is taken, and only Back does anything. This keeps
        // stray presses from reaching the base menu.
        if (CurrentScreenType == ScreenType.Screenshot)
        {
            if (controllerEvent.IsBackButton)
            {
                SwapScreenMode(ScreenType.Prepare);
            }
            return true;
        }
        
        // On Settings, Back and North both close the panel, and pressing the left stick opens
        // help. Any other button falls through to the base menu.
        if (CurrentScreenType == ScreenType.Settings)
        {
            if (controllerEvent.IsBackButton)
            {
                OnCloseSettingsMenu();
                return true;
            }

            else if (controllerEvent.Button == GameController.Buttons.North)
            {
                OnCloseSettingsMenu();
                return true;
            }
            else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
            {
                ShowHelp();
                return true;
            }
        }
        else
        {
            // On Prepare, North opens settings and Confirm starts the screenshot. West toggles the
            // debug picker, but only with cheats on.
            if (controllerEvent.Button == GameController.Buttons.North)
            {
                OnOpenSettingsMenu();
                return true;
            }


            if (controllerEvent.IsConfirmButton)
            {
                OnScreenShotButtonPressed();
                return true;
            }

            if (controllerEvent.Button == GameController.Buttons.West && GoWApplication.CHEATS)
            {
                ToggleDebugMode();
                return true;
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }
    #endregion Menu Unity Methods

    /// <summary>
    /// Passes CurrentItemId, so picker lists built on this call preselect the shown item. An id of
    /// 1000 or more also skips the random mode.
    /// </summary>
    public void ToggleDebugMode()
    {
        DisplayDebugMode(!DebugModeDisplayed, CurrentItemId);
    }

    /// <summary>
    /// Sets the mode and shows only that mode's item list; the background list is not touched. With
    /// forceRefresh it also shows the selected item of the newly visible list.
    /// </summary>
    public void OnModeChanged(Mode newMode, bool forceRefresh = true)
    {
        CurrentMode = newMode;
        AvailableTroopsOption.gameObject.SetActive(newMode == Mode.Troops);
        AvailableWeaponsOption.gameObject.SetActive(newMode == Mode.Weapons);
        AvailablePetsOption.gameObject.SetActive(newMode == Mode.Pets);
        AvailableClassesOption.gameObject.SetActive(newMode == Mode.Class);

        // Callers from SetMainImageAsync pass false. Refreshing the option there would call
        // SetMainImage again through the value-changed handler.
        if (forceRefresh)
        {
            switch (newMode)
            {
                case Mode.Troops:
                    // Shows the list's current index again, so the item already chosen in that
                    // list is loaded for the new mode.
                    AvailableTroopsOption.SetOptionDisplay(AvailableTroopsOption.CurrentIndex);
                    break;
                case Mode.Weapons:
                    AvailableWeaponsOption.SetOptionDisplay(AvailableWeaponsOption.CurrentIndex);
                    break;
                case Mode.Pets:
                    AvailablePetsOption.SetOptionDisplay(AvailablePetsOption.CurrentIndex);
                    break;
                case Mode.Class:
                
                    AvailableClassesOption.SetOptionDisplay(AvailableClassesOption.CurrentIndex);
                    break;
            }

            AvailableOptionsSizer.ForceRefresh();
        }

        // The set of visible lists may have changed, so the gamepad links are rebuilt.
        UpdateDebugControllerLinks();
    }

    /// <summary>
    /// The screenshot is taken in the completion callback, so it runs only after the interface has
    /// faded out.
    /// </summary>
    public void OnScreenShotButtonPressed()
    {
        SwapScreenMode(ScreenType.Screenshot, () =>
            {
                TakeScreenshot();
            });
    }

    /// <summary>
    /// Returns null when there is no UtilityManager. In that case no screenshot is taken and
    /// onCompleteCallback is not called.
    /// </summary>
    public Coroutine TakeScreenshot(Action<bool> onCompleteCallback = null)
    {
        UtilityManager utilManager = UtilityManager.Inst;
        ShareObject shareObject = GetScreenshotInfo();

        return utilManager != null ? utilManager.TakeAndShareScreenshot(onCompleteCallback, shareObject.Title, shareObject.Body, shareObject.Subject) : null;
    }

    protected ShareObject GetScreenshotInfo()
    {
        // footerText holds already localized share text. It is passed to GetText again below with
        // the same six arguments as the other tags.
        string footerText = LocalizationMgr.GetText("[SHARE]");
        string subjectTag;
        string bodyTag;

        string troopName = string.Empty;
        string troopType = string.Empty;
        string kingdomName = string.Empty;
        string levelText = string.Empty;
        string rarity = string.Empty;
        string flavorText = string.Empty;

        try
        {
            troopName = Name.text;
            troopType = Type.text;
            kingdomName = KingdomName.text;
            levelText = Level.text;
            rarity = Rarity.text;
            flavorText = FlavorText.text;
        }
        catch (Exception ex)
        {
            if (ex != null)
            {
            }
        }

        // set up the share objects
        switch (CurrentMode)
        {
            case Mode.Weapons:
                subjectTag = "[SHARE_SUBJECT_WEAPONS]";
                bodyTag = "[SHARE_MESSAGE_WEAPONS]";
                break;
            case Mode.Pets:
                subjectTag = "[SHARE_SUBJECT_PETS]";
                bodyTag = "[SHARE_MESSAGE_PETS]";
                break;
            case Mode.Class:
                subjectTag = "[SHARE_SUBJECT_CLASS]";
                bodyTag = "[SHARE_MESSAGE_CLASS]";
                break;
            case Mode.Troops:
            default:
                subjectTag = "[SHARE_SUBJECT_TROOPS]";
                bodyTag = "[SHARE_MESSAGE_TROOPS]";
                break;
        }

        // The share text is built from the labels currently on screen. If any label is missing, it
        // falls back to the empty strings set above.
        return new ShareObject(LocalizationMgr.GetText(subjectTag, troopName, troopType, kingdomName, levelText, rarity, flavorText), LocalizationMgr.GetText(footerText, troopName, troopType, kingdomName, levelText, rarity, flavorText), LocalizationMgr.GetText(bodyTag, troopName, troopType, kingdomName, levelText, rarity, flavorText), string.Empty);
    }

    /// <summary>
    /// Resolves a kingdom id and forwards to SetKingdomBackgroundFromFileBase. With an unknown id
    /// the file base and name stay empty and mapIndex stays -1, so both shield textures are
    /// requested.
    /// </summary>
    public Coroutine SetKingdomBackgroundFromId(int kingdomId)
    {
        string fileBase = string.Empty;
        string kingdomName = string.Empty;
        int mapIndex = -1;
        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
        if (kingdomData != null)
        {
            fileBase = kingdomData.FileBase;
            kingdomName = kingdomData.LocalizedName;
            mapIndex = kingdomData.MapIndex;
        }

        return SetKingdomBackgroundFromFileBase(fileBase, kingdomName, mapIndex);
    }

    /// <summary>
    /// Starts the coroutine on GWGameState.Inst and not on this menu, so the loads keep running
    /// whether or not this object is active.
    /// </summary>
    public Coroutine SetKingdomBackgroundFromFileBase(string fileBase, string kingdomName, int mapIndex = -1, bool changeKingdomShield = true)
    {
        return GWGameState.Inst.StartCoroutine(SetKingdomBackgroundAsync(fileBase, kingdomName, mapIndex, changeKingdomShield));
    }

    protected IEnumerator SetKingdomBackgroundAsync(string fileBase, string kingdomName, int mapIndex, bool changeKingdomShield)
    {
        List<Coroutine> runningCoroutines = new List<Coroutine>();

        // Set before any load starts, so the pickers and the kingdom dropdown see the new choice
        // at once.
        CurrentKingdomFileBase = fileBase;

        string fileName = HelperFunctions.GetBackgroundTextureFilePath(fileBase);

        // Get the display name for the background
        if (string.IsNullOrEmpty(kingdomName) && AvailableBackgrounds != null)
        {
            kingdomName = fileBase;
            foreach (KeyValuePair<string, string> kvp in AvailableBackgrounds)
            {
                if (kvp.Value == fileBase)
                {
                    kingdomName = kvp.Key;
                    break;
                }
            }
        }

        // Keeps the debug background list on the entry that matches the new backdrop.
        AvailableBackgroundsOption.SetOptionDisplay(kingdomName);

        // The texture is applied only when the load left both a texture and an atlas entry for
        // this file base. Otherwise the old backdrop image stays.
        runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(fileName, null, null, false, false, new Rect(), () =>
            {
                GWTextureManager.Entry textureEntry;
                GWTextureAtlas.Entry textureAtlasEntry;
                GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out textureEntry, out textureAtlasEntry);
                if (textureEntry != null && textureAtlasEntry != null)
                {
                    Background.SetTextureName(fileName, fileBase, false, true, new Rect(), null, true);
                }
            }));

        // With changeKingdomShield false, the kingdom name label and shield keep their current
        // values. The particle effect and the dropdown still change below.
        if (changeKingdomShield)
        {
            KingdomName.TextId(kingdomName);

            List<string> shieldFileNames = new List<string>(2);
            // A negative map index means the kingdom is unknown, so shield textures are loaded for
            // index 0 and index 1.
            if (mapIndex < 0)
            {
                // if we don't have a map index don't trust the kingdom shield is available so grab both
                for (int i = 0; i < 2; ++i)
                {
                    shieldFileNames.Add(HelperFunctions.GetShieldTextureFilePath(false, i));
                }
            }
            else
            {
                // we have a map index so only load that one
                shieldFileNames.Add(HelperFunctions.GetShieldTextureFilePath(false, mapIndex));
            }

            for (int i = 0; i < shieldFileNames.Count; ++i)
            {
                string shieldFileName = shieldFileNames[i];
                runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(shieldFileName, null, null, false, false, new Rect(), () =>
                    {
                        GWTextureManager.Entry textureEntry;
                        GWTextureAtlas.Entry textureAtlasEntry;
                        GWTextureManager.Inst.GetTextureAndAtlasEntries(shieldFileName, fileBase, out textureEntry, out textureAtlasEntry);
                        if (textureEntry != null && textureAtlasEntry != null)
                        {
                            // After the texture is set it is fitted, centred, inside the shield
                            // widget.
                            KingdomShield.SetTextureName(shieldFileName, fileBase, false, true, new Rect(), () => KingdomShield.FitInWidget(shieldFileName, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true), true);
                        }
                    }));
            }
        }

        // Only one kingdom particle effect exists at a time. The old one is destroyed before the
        // new one is created.
        if (CurrentKingdomParticleEffect != null)
        {
            Destroy(CurrentKingdomParticleEffect.gameObject);
            CurrentKingdomParticleEffect = null;
        }

        // Kingdoms without a registered effect leave no effect on the backdrop.
        KingdomParticleEffect foundEffect = KingdomParticleEffectMgr.Inst.GetKingdomParticleEffect(fileBase);
        if (foundEffect != null)
        {
            CurrentKingdomParticleEffect = Background.cachedGameObject.InstantiateChild(foundEffect);
            CurrentKingdomParticleEffect.Init(Background);
            // A new effect follows the current particles toggle.
            CurrentKingdomParticleEffect.gameObject.SetActive(ShowParticles);
        }

        // The settings dropdown shows the new kingdom even when the shield is not changed.
        KingdomDropDownButton.Label.TextId(kingdomName);
        // The icon is the kingdom's entry in the shared shield sheet, named by its file base.
        runningCoroutines.Add(KingdomButtonIcon.SetTextureName(string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY), fileBase, false, false, new Rect(), null, false));

        // The method waits for every texture load, so callers can yield on this coroutine until
        // the backdrop is ready.
        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            yield return runningCoroutines[i];
        }
    }

    /// <summary>
    /// Starts the coroutine on GWGameState.Inst, so callers can yield on the returned Coroutine
    /// until every texture has loaded and sizing has run.
    /// </summary>
    public Coroutine SetMainImage(int targetId, bool setBackgroundImage = true)
    {
        return GWGameState.Inst.StartCoroutine(SetMainImageAsync(targetId, setBackgroundImage));
    }

    /// <summary>
    /// Tries the id against each item kind, fills the info area and starts the backdrop change. It
    /// then waits for the collected loads and finally sizes the info group.
    /// </summary>
    public IEnumerator SetMainImageAsync(int targetId, bool setBackgroundImage)
    {
        // Each new item resets the detail level to All. DetailOptions is rebuilt on next use,
        // because the number of cached objects may change.
        CurrentInfoDetail = InfoDetail.All;

        bool imageFound = false;

        // All three display roots are hidden first. An id that matches nothing leaves all of them
        // hidden.
        TroopImage.cachedGameObject.SetActive(false);
        AvatarHolder.SetActive(false);
        PetImage.cachedGameObject.SetActive(false);

        // Every optional section is hidden first. Each Set*Data call then turns on only the
        // sections that apply to its item.
        HideUncommonInfoItems();

        CurrentItemId = targetId;
        // 3000 is the fallback kingdom id when the shown item gives no kingdom.
        DefaultKingdomId = 3000;

        List<Coroutine> runningCoroutines = new List<Coroutine>();

        #region Troop
        // The id is tried as a troop, then a pet, then a weapon, then a class. imageFound stops
        // later lookups only after a troop or pet match.
        GWTroopData troopData = !imageFound ? GWTroopDataMgr.Inst.GetTroopData(targetId) : null;
        if (troopData != null)
        {
            TroopImage.cachedGameObject.SetActive(true);

            string fileBase = troopData.FileBase;
            string fileName = HelperFunctions.GetTroopTextureFilePath(fileBase);

            // The second step, which applies and fits the texture, is queued only once the load
            // has produced both entries.
            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(fileName, null, null, false, false, new Rect(), () =>
                {
                    GWTextureManager.Entry textureEntry;
                    GWTextureAtlas.Entry textureAtlasEntry;
                    GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out textureEntry, out textureAtlasEntry);
                    if (textureEntry != null && textureAtlasEntry != null)
                    {
                        // This coroutine is added from inside the load callback. It is only
                        // awaited if the callback runs before the wait loop below reaches that
                        // position in the list.
                        runningCoroutines.Add(TroopImage.SetTextureName(fileName, fileBase, false, true, new Rect(), () =>
                            {
                                HelperFunctions.DoActionAtEndOfFrame(() =>
                                    {
                                        // The fit waits for the end of the frame, so the widget
                                        // has its final size when the texture is fitted into it.
                                        TroopImage.FitInWidget(fileName, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
                                    });
                            }, true));
                    }
                }));

            // Uses the troop's first kingdom. A troop with no kingdom at index 0 keeps 3000.
            KingdomData kingdomData = troopData.GetKingdom(0);
            DefaultKingdomId = kingdomData != null ? kingdomData.Id : DefaultKingdomId;

            SetTroopData(troopData);
            // forceRefresh is false, so the picker is not asked to show its own selection again
            // while this item loads.
            OnModeChanged(Mode.Troops, false);
            imageFound = true;
        }
        #endregion Troop

        #region Pet
        PetData petData = !imageFound ? PetDataMgr.Inst.GetPetData(targetId) : null;
        if (petData != null)
        {
            PetImage.cachedGameObject.SetActive(true);

            string fileBase = petData.FileBase;
            string fileName = HelperFunctions.GetPetTextureFilePath(fileBase);

            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(fileName, null, null, false, false, new Rect(), () =>
                {
                    GWTextureManager.Entry textureEntry;
                    GWTextureAtlas.Entry textureAtlasEntry;
                    GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out textureEntry, out textureAtlasEntry);
                    if (textureEntry != null && textureAtlasEntry != null)
                    {
                        runningCoroutines.Add(PetImage.SetTextureName(fileName, fileBase, false, true, new Rect(), () =>
                            {
                                PetImage.FitInWidget(fileName, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
                            }, true));
                    }
                }));

            // Pets take their kingdom id straight from the data, with no null fallback to 3000.
            DefaultKingdomId = petData.KingdomId;

            SetPetDataInfo(petData);
            OnModeChanged(Mode.Pets, false);
            imageFound = true;
        }
        #endregion Pet

        #region Weapon
        Weapon weaponData = !imageFound ? GWGameState.Inst.WorldData.GetWeapon(targetId) : null;
        if (weaponData != null)
        {
            // Weapons and classes are drawn through the shared Avatar and not through a texture of
            // their own.
            AvatarHolder.SetActive(true);
            if (Avatar == null)
            {
                // Created once and then reused. Init gets the current user data.
                Avatar = AvatarHolder.InstantiateChild(AvatarPrefab);
                Avatar.Init(GWGameState.Inst.UserData, AvatarHolder.transform, 0, 0, 1);
            }
            
            DefaultKingdomId = weaponData.KingdomId;

            SetWeaponData(weaponData);
            OnModeChanged(Mode.Weapons, false);
        }
        #endregion Weapon

        #region Class
        // Same Avatar handling as for weapons, with the class's kingdom and info.
        HeroClassData classData = !imageFound ? GWGameState.Inst.WorldData.GetHeroClass(targetId) : null;
        if (classData != null)
        {
            AvatarHolder.SetActive(true);
            if (Avatar == null)
            {
                Avatar = AvatarHolder.InstantiateChild(AvatarPrefab);
                Avatar.Init(GWGameState.Inst.UserData, AvatarHolder.transform, 0, 0, 1);
            }

            DefaultKingdomId = classData.KingdomId;

            SetHeroClassData(classData);
            OnModeChanged(Mode.Class, false);
        }

        #endregion Class
        
        // The backdrop follows the item's kingdom only when setBackgroundImage is true, and that
        // load joins the wait below.
        if (setBackgroundImage)
        {
            runningCoroutines.Add(SetKingdomBackgroundFromId(DefaultKingdomId));
        }

        // The first sizer refresh happens at the end of this frame. A second one runs in
        // SizeWhenActive once every load has finished.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            for (int i = 0; i < InfoSizers.Length; ++i)
            {
                InfoSizers[i].ForceRefresh();
            }
        });

        // The displayed objects are cached after the Set*Data calls have turned info sections on
        // or off. The detail options count only what is active now.
        CacheAvailableObjects();

        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            yield return runningCoroutines[i];
        }

        // Runs after all awaited loads, so the final sizes include the loaded textures.
        SizeWhenActive();
    }

    /// <summary>
    /// Reads only the direct children of SizerGroupHolder and checks activeSelf, so it works even
    /// while the holder itself is inactive.
    /// </summary>
    protected void CacheAvailableObjects()
    {
        DisplayedGameObjects.Clear();

        Transform holderRef = SizerGroupHolder.transform;
        int childCount = holderRef.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            GameObject gObj = holderRef.GetChild(i).gameObject;
            if (!gObj.activeSelf)
            {
                continue;
            }

            DisplayedGameObjects.Add(gObj);
        }
    }

    /// <summary>
    /// Returns a coroutine that refreshes the sizers and shrinks the group once SizerGroupHolder is
    /// active in the hierarchy.
    /// </summary>
    protected Coroutine SizeWhenActive()
    {
        // Only one sizing coroutine runs at a time, and later callers share it. IsSizingCoroutine
        // is cleared when it finishes.
        if (IsSizingCoroutine == null)
        {
            bool willWait = !SizerGroupHolder.gameObject.activeInHierarchy;
            // When the holder is already active, the wait loop never yields, so the whole run
            // finishes inside StartCoroutine and clears IsSizingCoroutine before the check below.
            Coroutine sizing = GWGameState.Inst.StartCoroutine(SizeWhenActiveAsync());
            if (!willWait)
            {
                return sizing;
            }
            IsSizingCoroutine = sizing;
        }

        return IsSizingCoroutine;
    }

    protected IEnumerator SizeWhenActiveAsync()
    {
        GameObject holder = SizerGroupHolder.gameObject;

        // Sizing is put off until the holder is active in the hierarchy, because NGUI sizes read
        // while it is inactive would be wrong. The loop ends early if the object is destroyed.
        while (holder != null && !holder.activeInHierarchy)
        {
            yield return null;
        }

        if (holder != null)
        {
            for (int i = 0; i < InfoSizers.Length; ++i)
            {
                if (InfoSizers[i] != null)
                {
                    InfoSizers[i].ForceRefresh();
                }
            }

            // Scaling runs after the sizers have refreshed, so it reads the new group height.
            ShrinkItemsIfRequired();
        }

        // Cleared at the end of every run, which lets the next call start a new one.
        IsSizingCoroutine = null;
    }

    /// <summary>
    /// Resets every optional section before a new item is shown. The empty trait array hides each
    /// trait slot and then the trait parent.
    /// </summary>
    public void HideUncommonInfoItems()
    {
        SpellHolder.SetActive(false);
        SpellImageForeground.cachedGameObject.SetActive(false);
        FlavorTextHolder.cachedGameObject.SetActive(false);
        WeaponAffixHolder.cachedGameObject.SetActive(false);
        HeroTalentHolder.SetActive(false);
        StatsDisplay.SetActive(false);
        SetTraitData(MiniTraitDescriptions, new string[0], 0);
    }

    /// <summary>
    /// Fills the info area for a troop. A null troop returns at once and leaves the labels as they
    /// were.
    /// </summary>
    public void SetTroopData(GWTroopData troopData)
    {
        if (troopData == null)
        {
            return;
        }

        GWTroopDataProgress progress = GWGameState.Inst.UserData.GetTroopProgress(troopData.Id);

        // Set as plain text, while the other Set methods pass tags through TextId.
        Name.text = troopData.LocalizedName;

        if (progress == null)
        {
            // Troops the player does not own get a level 1 progress with no traits owned, so stats
            // and text can still be shown.
            progress = new GWTroopDataProgress();
            progress.Level = 1;
            // TroopData is fetched again from the manager by id, not taken from the troopData
            // argument.
            progress.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopData.Id);
            progress.TroopId = troopData.Id;
            progress.TraitsOwned = 0;
            progress.CurrentRarity = troopData.GetRarityIndex();
        }


        FlavorTextHolder.cachedGameObject.SetActive(!string.IsNullOrEmpty(troopData.Description));
        FlavorText.TextId(troopData.Description);

        // Level, type, rarity and spell all come from the progress, real or default.
        SetTroopDataProgressDataInfo(progress);
        // TraitsOwned decides how many slots, counted from the first, are drawn as owned.
        SetTraitData(MiniTraitDescriptions, troopData.Traits, progress.TraitsOwned);
        StatsDisplay.InitTotal(progress);
    }

    /// <summary>
    /// Fills the info area for a weapon, from the user's hero progress with this weapon and from
    /// the weapon's own data.
    /// </summary>
    public void SetWeaponData(Weapon weapon)
    {
        SpellImageForeground.cachedGameObject.SetActive(false);

        if (weapon == null)
        {
            return;
        }

        GWUserData userData = GWGameState.Inst.UserData;

        // The weapon id is looked up as a troop id together with the user's current class. If the
        // result is not a GWHeroDataProgress, progress is null and SetTroopDataProgressDataInfo
        // returns at once, so the spell panel is not filled; the lines below still set rarity,
        // type and level.
        GWTroopDataProgress troopProgress = userData.GetTroopProgress(weapon.Id, true, userData.Class);
        GWHeroDataProgress progress = troopProgress as GWHeroDataProgress;

        Name.TextId(weapon.LocalizedName);

        Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);

        SetTroopDataProgressDataInfo(progress, weaponSpell);

        // Rarity is set from the weapon itself and replaces any value that the progress call above
        // wrote.
        int rarityIndex = weapon.GetRarityIndex();
        Rarity.TextId("[RARITY_" + rarityIndex + "]");
        Rarity.color = HelperFunctions.RarityToColor(rarityIndex);

        // The weapon type is upper-cased into a tag. Example: "bow" gives "[WEAPONTYPE_BOW]".
        Type.TextId(string.Format("[WEAPONTYPE_{0}]", weapon.Type.ToUpperInvariant()));

        int weaponLevel = userData.GetWeaponLevel(weapon.Id);
        // The weapon level comes from the user data. It is 1-based or 0-based as GetWeaponLevel
        // returns it, and is shown as is.
        Level.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(weaponLevel));

        bool hasAffix = false;
        int[] affixes = weapon.Affixes;
        int affixAmount = userData.GetWeaponAffixLevel(weapon);
        // The slot count comes from AffixHolders. A weapon with more affixes than slots shows only
        // the first ones.
        for (int i = 0; i < AffixHolders.Length; ++i)
        {
            if (affixes == null || i >= affixes.Length)
            {
                AffixHolders[i].SetActive(false);
                continue;
            }

            int affixId = affixes[i];
            // An affix counts as owned when its slot index is at most the affix level. With a
            // level of 0 the first slot already counts as owned.
            if (AffixHolders[i].Init(affixId, i, i <= affixAmount))
            {
                hasAffix = true;
            }
        }
        // The whole affix section shows only when at least one slot resolved to a spell.
        WeaponAffixHolder.cachedGameObject.SetActive(hasAffix);

        StatsDisplay.InitTotal(weapon);
    }

    /// <summary>
    /// Fills the info area for a hero class: level, type, champion level, traits, stats and chosen
    /// talents.
    /// </summary>
    public void SetHeroClassData(HeroClassData classData)
    {
        if (classData == null)
        {
            return;
        }

        GWUserData userData = GWGameState.Inst.UserData;

        HeroClassProgress progress = userData.GetClassProgress(classData.Code);

        Name.TextId(classData.LocalizedName);

        // Without class progress, the level, champion level and talents all stay at zero or empty.
        int heroLevel = 0;
        int mainTraitLevel = 0;
        int[] championTraits = new int[0];
        int traitsOwned = 0;
        if (progress != null)
        {
            heroLevel = progress.Level;
            mainTraitLevel = progress.ChampionLevel;
            championTraits = progress.ChampionTraits;
        }

        // Hero trait ownership comes from the troop progress with id 1, looked up by this class's
        // code.
        GWTroopDataProgress heroProgress = userData.GetTroopProgress(1, classCode: classData.Code);
        if (heroProgress != null)
        {
            traitsOwned = heroProgress.TraitsOwned;
        }

        Level.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(heroLevel));

        // Compares the hero level with the feature unlock level. With no class progress the level
        // is 0.
        bool canPickKingdom = heroLevel >= GWGameState.Inst.Features.HeroClassKingdomUnlockLevel;
        // The type label is read from the third Augment entry. "N/A" is used when there are fewer
        // than three entries.
        string categoryString = classData != null && classData.Augment != null && classData.Augment.Length >= 3 
            ? classData.Augment[2].SafeToString()
            : "N/A";
        // The troop type of the class is added to the label only once the hero reaches the kingdom
        // unlock level.
        string champTroopTypeText = canPickKingdom
            ? LocalizationMgr.GetText(string.Format("[TROOPTYPE_{0}]", categoryString.ToUpperInvariant())) 
            : string.Empty;

        // Example: with the kingdom unlocked this shows the localized hero text, then " / ", then
        // the localized troop type. Otherwise it shows the hero text only.
        Type.TextId(LocalizationMgr.GetText("[HERO]") + (!string.IsNullOrEmpty(champTroopTypeText) ? " / " + champTroopTypeText : string.Empty));

        // The rarity label is reused here for the champion level and is drawn in white instead of
        // a rarity colour.
        Rarity.color = Color.white;
        Rarity.TextId("[CHAMPION_LEVEL_N]", mainTraitLevel);

        SetTraitData(MiniTraitDescriptions, classData != null ? classData.Traits : null, traitsOwned);
        // Stats are summed up to the hero level, so a class with no progress shows its level 0
        // totals.
        StatsDisplay.InitTotal(classData, heroLevel);

        HeroTalentHolder.SetActive(true);

        // A class with no talent trees gets an empty list, which hides every talent slot below.
        string[] talentTrees = classData.TalentTrees != null ? classData.TalentTrees : new string[0];
        List<TalentTree> talentDatums = new List<TalentTree>(talentTrees.Length);
        for (int i = 0; i < talentTrees.Length; ++i)
        {
            // Trees are kept in their declared order, and a tree code that is not found adds null
            // at its place.
            TalentTree talentData = GWGameState.Inst.WorldData.GetTalentTree(talentTrees[i]);

            talentDatums.Add(talentData);
        }

        bool atLeastOnePanelActive = false;

        for (int i = 0; i < HeroTalentDescriptions.Length; ++i)
        {
            HeroTalentHolderDisplay heroTalentHolder = HeroTalentDescriptions[i];

            if (championTraits == null || championTraits.Length <= i || championTraits[i] <= 0)
            {
                heroTalentHolder.SetSelfActive(false);
                continue;
            }

            // championTraits values are 1-based indices into the class's talent trees, and 0 or
            // below means no choice was made. Example: a value of 2 picks talentDatums[1]. Slot i
            // then shows trait i of that tree.
            int heroIndex = championTraits[i] - 1;

            // Bounds checks leave the slot hidden when the stored choice points past the trees
            // that were loaded, or when GetTalentTree returned null.
            TalentTree talentTreeRef = heroIndex >= 0 && heroIndex < talentDatums.Count ? talentDatums[heroIndex] : null;
            if (talentTreeRef == null || talentTreeRef.Traits == null || i >= talentTreeRef.Traits.Length)
            {
                heroTalentHolder.SetSelfActive(false);
                continue;
            }

            string traitName = talentTreeRef.Traits[i];

            // The icon sprite is named after the tree code in lower case. Example: a code of "ABC"
            // gives "talent_abc".
            string heroIconSpriteName = "talent_" + talentTreeRef.Code.ToLowerInvariant();

            atLeastOnePanelActive = true;
            heroTalentHolder.SetSelfActive(true);

            heroTalentHolder.SetHeroTalentData(traitName, heroIconSpriteName);
        }

        // The parent group takes its state from the first holder only. The array must hold at
        // least one entry, or this throws.
        HeroTalentDescriptions[0].SetParentActive(atLeastOnePanelActive);
    }


    /// <summary>
    /// Fills the info area for a pet. Its spell panel shows the pet's bonus and mana colour
    /// background instead of a spell card.
    /// </summary>
    public void SetPetDataInfo(PetData petData)
    {
        if (petData == null)
        {
            return;
        }

        PetDataProgress progress = GWGameState.Inst.UserData.GetPetProgress(petData.Id);
        if (progress == null)
        {
            // Pets the player does not own get a default progress, so level and rarity can still
            // be shown.
            progress = new PetDataProgress(petData.Id);
        }

        Level.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(progress.Level));
        // The name comes from the progress, while the type label shows the pet's localized data
        // name.
        Name.TextId(progress.GetPetName());
        Type.TextId(petData.LocalizedName);
        Rarity.TextId("[RARITY_" + progress.Rarity + "]");
        Rarity.color = HelperFunctions.RarityToColor(progress.Rarity);

        SpellHolder.SetActive(true);
        SpellImageForeground.cachedGameObject.SetActive(true);
        // The background follows the pet's mana colours, and the foreground icon follows its type
        // and effect.
        AssetBundleLink assetLink = PetData.GetBackgroundColorName(petData.ManaColors);
        SpellImage.SetTextureName(assetLink.FileName, assetLink.FileBase, false, true, new Rect(), null, false);
        AssetBundleLink foregroundLink = PetData.GetTypeIconName(petData.PetType, petData.Effect);
        SpellImageForeground.SetTextureName(foregroundLink.FileName, foregroundLink.FileBase, false, true, new Rect(), () => SpellImageForeground.FitInWidget(foregroundLink.FileName, foregroundLink.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true), false);

        SpellName.TextId(progress.GetBonusString());

        string bonusDescription = string.Empty;
        // Exclusive pets always use the exclusive text, whatever their type.
        if (petData.Exclusive)
        {
            bonusDescription = "[PET_BONUS_DESCRIPTION_EXCLUSIVE]";
        }
        else
        {
            switch (petData.PetType)
            {
                case PetData.Type.Event:
                    bonusDescription = "[PET_BONUS_DESCRIPTION_EVENT]";
                    break;
                default:
                    // Non-event pets switch text at max level. Example: a max-level pet gets
                    // "[PET_BONUS_DESCRIPTION_COMPLETE]", any other gets
                    // "[PET_BONUS_DESCRIPTION_IN_PROGRESS]".
                    bonusDescription = string.Format("[PET_BONUS_DESCRIPTION_{0}]", progress.IsMaxLevel() ? "COMPLETE" : "IN_PROGRESS");
                    break;
            }
        }

        SpellDescription.TextId(bonusDescription);
    }

    /// <summary>
    /// Writes level, type, rarity and the spell panel from a progress. A null progress returns at
    /// once and writes none of these.
    /// </summary>
    public void SetTroopDataProgressDataInfo(GWTroopDataProgress progress, Spell thisSpell = null)
    {
        if (progress == null)
        {
            return;
        }
        Level.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(progress.Level));
        Type.TextId(progress.TroopTypesLocalizedString);
        // Example: a CurrentRarity of 3 gives the tag "[RARITY_3]" and the colour from
        // RarityToColor(3).
        Rarity.TextId("[RARITY_" + progress.CurrentRarity + "]");
        Rarity.color = HelperFunctions.RarityToColor(progress.CurrentRarity);

        SpellHolder.SetActive(true);

        // Weapons pass their own spell. Other items use the spell from their progress.
        if (thisSpell == null)
        {
            thisSpell = progress.Spell();
        }

        SpellName.TextId(thisSpell.LocalizedName);
        SpellDescription.TextId(progress.GetSpellDescriptionText());
        // The spell id string is used both to build the card sheet path and as the entry name in
        // that sheet.
        SpellImage.SetTextureName(HelperFunctions.GetSpellCardTextureFilePath(thisSpell.Id.ToString()), thisSpell.Id.ToString(), false, false, new Rect(), null, true);
    }

    /// <summary>
    /// Shows traits in the first slots and hides the rest. Each slot is shaded by whether its index
    /// is below numOwned.
    /// </summary>
    public void SetTraitData(TraitHolderDisplay[] traitHolders, string[] traits, int numOwned)
    {
        bool atLeastOnePanelActive = false;

        for (int i = 0; i < traitHolders.Length; ++i)
        {
            // The struct is copied into a local here. This still works because every field is a
            // reference to a scene object.
            TraitHolderDisplay traitHolder = traitHolders[i];

            if (traits == null || traits.Length <= i)
            {
                traitHolder.SetSelfActive(false);
                continue;
            }

            atLeastOnePanelActive = true;
            traitHolder.SetSelfActive(true);
            // Example: with numOwned 2, slots 0 and 1 are drawn as owned and slot 2 is greyed.
            traitHolder.SetTraitData(i, traits[i], i < numOwned);
        }

        // The parent is toggled through element 0, so traitHolders must not be empty. It hides
        // when there are no traits to show, for example the empty array HideUncommonInfoItems
        // passes.
        traitHolders[0].SetParentActive(atLeastOnePanelActive);
    }

    #region Screen Mode
    /// <summary>
    /// Button entry point: it ignores the press while input is blocked, then toggles between
    /// Prepare and Screenshot.
    /// </summary>
    public void OnToggleScreenMode()
    {
        if (InputBlocked)
        {
            return;
        }

        SwapScreenMode();
    }

    /// <summary>
    /// Starts the fade on GWGameState.Inst and returns it, so callers such as
    /// AnimateSettingsMenuAsync can yield until it ends.
    /// </summary>
    public Coroutine SwapScreenMode(ScreenType newScreenType = ScreenType.Count, Action onCompleteCallback = null)
    {
        // Count means toggle: Prepare swaps to Screenshot, and any other screen swaps to Prepare.
        if (newScreenType == ScreenType.Count)
        {
            newScreenType = CurrentScreenType == ScreenType.Prepare ? ScreenType.Screenshot : ScreenType.Prepare;
        }

        return GWGameState.Inst.StartCoroutine(SwapScreenModeAsync(newScreenType, onCompleteCallback));
    }

    /// <summary>
    /// Fades between the screenshot layout and the normal layout over duration seconds. It then
    /// starts the help loop when entering Screenshot and finally calls onCompleteCallback.
    /// </summary>
    protected IEnumerator SwapScreenModeAsync(ScreenType newScreenType, Action onCompleteCallback, float duration = 0.25f)
    {
        // CurrentScreenType is set before the fade. Input checks and the help loop in
        // OnScreenshotDisplayedAsync see the new screen at once, and IsTransitioning blocks input
        // until the fade ends.
        IsTransitioning = true;
        CurrentScreenType = newScreenType;

        UIWidget[] hideWidgets;
        UIWidget[] showWidgets;
        if (newScreenType == ScreenType.Screenshot)
        {
            // Entering Screenshot fades out the settings panel as well as the normal interface,
            // and the lite chat is hidden.
            hideWidgets = new UIWidget[] { ScreenshotHideArea, SettingsHolder };
            showWidgets = new UIWidget[] { ScreenshotShowArea };
            if (GWMenuSuperSystem.Inst.ChatMenu)
            {
                GWMenuSuperSystem.Inst.ChatMenu.TemporarilyHideLiteChat(0.05f);
            }
        }
        else
        {
            hideWidgets = new UIWidget[] { ScreenshotShowArea };
            showWidgets = new UIWidget[] { ScreenshotHideArea, SettingsHolder };
            if (GWMenuSuperSystem.Inst.ChatMenu)
            {
                GWMenuSuperSystem.Inst.ChatMenu.ShowFromTemporaryHide(0.05f);
            }
        }

        Coroutine waitCoroutine = null;
        for (int i = 0; i < hideWidgets.Length; ++i)
        {
            // Each widget is activated first so its fade can run. Faded-out widgets stay active at
            // zero alpha afterwards.
            hideWidgets[i].cachedGameObject.SetActive(true);
            waitCoroutine = HelperFunctions.FadeWidget(hideWidgets[i], hideWidgets[i].alpha, 0f, duration);
        }

        for (int i = 0; i < showWidgets.Length; ++i)
        {
            showWidgets[i].cachedGameObject.SetActive(true);
            waitCoroutine = HelperFunctions.FadeWidget(showWidgets[i], showWidgets[i].alpha, 1f, duration);
        }

        // Only the last fade started is awaited. All fades share the same duration, so they finish
        // together.
        yield return waitCoroutine;

        // The help loop starts only after the fade, and it keeps running in its own coroutine.
        if (newScreenType == ScreenType.Screenshot)
        {
            OnScreenshotDisplayed();
        }

        IsTransitioning = false;

        // The callback runs after IsTransitioning is cleared. TakeScreenshot from
        // OnScreenShotButtonPressed therefore runs with input open and the help loop already
        // started.
        if (onCompleteCallback != null)
        {
            onCompleteCallback();
        }
    }

    /// <summary>
    /// Starts the help loop and auto-return timer on GWGameState.Inst.
    /// </summary>
    public Coroutine OnScreenshotDisplayed()
    {
        return GWGameState.Inst.StartCoroutine(OnScreenshotDisplayedAsync());
    }

    /// <summary>
    /// Stays on the Screenshot screen for at most duration seconds, blinking the help group on and
    /// off, and cleans up when the screen changes.
    /// </summary>
    protected IEnumerator OnScreenshotDisplayedAsync(float duration = 60f, float fadeTime = 0.25f, float initialDelay = 1f, float helpShownTime = 2f, float helpHiddenTime = 5f)
    {
        Coroutine isFadingCoroutine = null;
        // The first help fade fires once initialDelay has passed. With the defaults,
        // nextToggleTime starts at 59 of 60 seconds.
        float nextToggleTime = duration - initialDelay;
        bool helpVisible = false;

        ScreenshotHelpGroup.cachedGameObject.SetActive(true);
        ScreenshotHelpGroup.alpha = 0f;

        // The loop ends as soon as anything moves the screen off Screenshot, such as Back in
        // OnControllerEvent.
        while (CurrentScreenType == ScreenType.Screenshot)
        {
            if (!IsTransitioning)
            {
                // The countdown pauses while a transition runs. When it reaches zero the screen
                // switches back to Prepare on its own.
                duration -= Time.deltaTime;
                if (duration < 0f)
                {
                    // The current screen is Screenshot, so this toggle goes back to Prepare.
                    OnToggleScreenMode();
                    break;
                }

                if (nextToggleTime > duration)
                {
                    float targetAlpha = helpVisible ? 0f : 1f;
                    // Each toggle waits for the fade plus the hold time for the new state: 0.25 +
                    // 2 s while the help is shown, and 0.25 + 5 s while it is hidden.
                    float waitTime = fadeTime + (helpVisible ? helpHiddenTime : helpShownTime);
                    // Worked through with the defaults: the help fades in at 59 s left, fades out
                    // at 59 - 2.25 = 56.75 s, and fades in again at 56.75 - 5.25 = 51.5 s.
                    nextToggleTime = duration - waitTime;
                    // The completion callback clears isFadingCoroutine, so the cleanup below only
                    // stops a fade that is still running.
                    isFadingCoroutine = HelperFunctions.FadeWidget(ScreenshotHelpGroup, ScreenshotHelpGroup.alpha, targetAlpha, fadeTime, -1f, null, () => isFadingCoroutine = null, GWGameState.Inst);
                    helpVisible = !helpVisible;
                }
            }

            yield return null;
        }

        // The current fade is stopped on exit, so it cannot bring the help group back after the
        // alpha is reset below.
        if (isFadingCoroutine != null)
        {
            GWGameState.Inst.StopCoroutine(isFadingCoroutine);
            isFadingCoroutine = null;
        }

        ScreenshotHelpGroup.alpha = 0f;
        ScreenshotHelpGroup.cachedGameObject.SetActive(false);
    }
    #endregion Screen Mode

    /// <summary>
    /// Serialized slot of scene references for one trait. Its methods only change the referenced
    /// objects, so copies of it behave the same.
    /// </summary>
    [Serializable]
    public struct TraitHolderDisplay
    {
        public UIWidget ParentHolderObject;
        public GameObject HolderObject;
        public UILabel TraitName;
        public UILabel TraitDescription;
        public UITexture TraitImageBackground;
        public UITexture TraitImageForeground;

        /// <summary>
        /// Sets the name, description and two images for one trait code. Example: a code of "abc"
        /// gives "[TRAIT_ABC]" and "[TRAIT_ABC_DESC]".
        /// </summary>
        public void SetTraitData(int traitIndex, string traitName, bool hasTrait)
        {
            string imageFileBase = GWGameState.Inst.WorldData.GetTraitImageFromCode(traitName);

            string traitNameUpper = traitName.ToUpperInvariant();
            TraitName.TextId(string.Format("[TRAIT_{0}]", traitNameUpper));
            TraitDescription.TextId(string.Format("[TRAIT_{0}_DESC]", traitNameUpper));

            // Owned traits use rarity colours from index 3 upward, one step per trait slot.
            // Unowned traits are grey.
            Color backgroundColor = hasTrait ? HelperFunctions.RarityToColor(3 + traitIndex) : new Color(0.3f, 0.3f, 0.3f);
            TraitImageBackground.color = backgroundColor;
            
            string imageBackgroundFileBase = "spell_mastery_circle_big";
            string imageBackgroundFileName = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
            // Copied into a local because a lambda inside a struct cannot use this. The fit
            // callback reads the local instead.
            UITexture imageBackground = TraitImageBackground;
            imageBackground.SetTextureName(imageBackgroundFileName, imageBackgroundFileBase, false, true, new Rect(), () => imageBackground.FitInWidget(imageBackgroundFileName, imageBackgroundFileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true), false);
            
            TraitImageForeground.SetTextureName(string.Format("Graphics/{0}/Traits.png", GWAssetManager.ASSETS_QUALITY), imageFileBase, false, true, new Rect(), null, false);
        }

        public void SetSelfActive(bool enable)
        {
            HolderObject.SetActive(enable);
        }

        /// <summary>
        /// Hides or shows the group around the slot. Without a parent widget it falls back to the
        /// slot's own object.
        /// </summary>
        public void SetParentActive(bool enable)
        {
            if (ParentHolderObject != null)
            {
                ParentHolderObject.cachedGameObject.SetActive(enable);
            }
            else if (HolderObject != null)
            {
                HolderObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Serialized slot of scene references for one hero talent, used the same way as
    /// TraitHolderDisplay.
    /// </summary>
    [Serializable]
    public struct HeroTalentHolderDisplay
    {
        public UIWidget ParentHolderObject;
        public GameObject HolderObject;
        public UILabel TraitName;
        public UILabel TraitDescription;
        public UISprite HeroTalentIcon;

        public void SetHeroTalentData(string traitName, string iconSpriteName)
        {
            TraitName.TextId(HelperFunctions.GetLocalizedTraitNameTag(traitName));
            TraitDescription.TextId(HelperFunctions.GetLocalizedTraitDescTag(traitName));

            // The icon is a sprite name from the talent atlas and not a loaded texture.
            HeroTalentIcon.spriteName = iconSpriteName;
        }
        
        public void SetSelfActive(bool enable)
        {
            HolderObject.SetActive(enable);
        }
        
        public void SetParentActive(bool enable)
        {
            if (ParentHolderObject != null)
            {
                ParentHolderObject.cachedGameObject.SetActive(enable);
            }
            else if (HolderObject != null)
            {
                HolderObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Writes four stat totals and a title into one panel, remembering the label colour it first
    /// finds.
    /// </summary>
    [Serializable]
    public struct StatHolderDisplay
    {
        public UIWidget HolderObject;
        public UILabel Title;
        public UISprite BonusIcon;
        public UILabel AttackLabel;
        public UILabel ArmorLabel;
        public UILabel HealthLabel;
        public UILabel MagicLabel;

        /// <summary>
        /// Stored in the struct itself. Calls made through the StatsDisplay field keep it, while a
        /// copy of the struct would not.
        /// </summary>
        private Color? DefaultColor;

        /// <summary>
        /// Shows the progress totals, including bonuses, under the bonus title.
        /// </summary>
        public void InitTotal(GWTroopDataProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            SetData("[BONUS_STATS]", "icon_bonuses_troopcolor", progress.Attack(), progress.Armor(), progress.Health(), progress.SpellPower());
        }

        public void InitTotal(Weapon weapon)
        {
            if (weapon == null)
            {
                return;
            }

            // Each stat is summed over the weapon's per-level increases up to the user's level of
            // this weapon.
            int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
            int attack = weapon.AttackIncrease.CountUpValues(weaponLevel);
            int armor = weapon.ArmorIncrease.CountUpValues(weaponLevel);
            int health = weapon.HealthIncrease.CountUpValues(weaponLevel);
            int spellPower = weapon.SpellPowerIncrease.CountUpValues(weaponLevel);
            SetData("[BONUS_STATS]", "icon_bonuses_troopcolor", attack, armor, health, spellPower);
        }

        /// <summary>
        /// Shows class stats summed up to level, with a magic value from the weapon magic bonus.
        /// </summary>
        public void InitTotal(HeroClassData classData, int level)
        {
            if (classData == null)
            {
                return;
            }

            int attack = classData.AttackIncrease.CountUpValues(level);
            int armor = classData.ArmorIncrease.CountUpValues(level);
            int health = classData.HealthIncrease.CountUpValues(level);

            int magicBonus = classData.GetWeaponMagicBonus(level, true);
            SetData("[BONUS_STATS]", "icon_bonuses_troopcolor", attack, armor, health, magicBonus);

            GemColor magicColor = classData.BonusWeaponColor;
            // Set after SetData, because SetData resets every label to the default colour.
            MagicLabel.color = HelperFunctions.GemColorToColor(magicColor, true);
        }

        /// <summary>
        /// Shows only the bonus part of each stat. Example: an attack total of 30 with a base of 25
        /// shows 5.
        /// </summary>
        public void InitOnlyBonusAmount(GWTroopDataProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            int attackBase, armorBase, healthBase, spellBase;
            GetNoBonusAmounts(progress, out attackBase, out armorBase, out healthBase, out spellBase);

            int calcAttack = progress.Attack() - attackBase;
            int calcArmor = progress.Armor() - armorBase;
            int calcHealth = progress.Health() - healthBase;
            int calcSpell = progress.SpellPower() - spellBase;

            SetData("[BONUS_STATS]", "icon_bonuses_troopkingdom", calcAttack, calcArmor, calcHealth, calcSpell);
        }

        /// <summary>
        /// Shows only the base values, without bonuses, under the base title.
        /// </summary>
        public void InitBaseAmount(GWTroopDataProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            int attackBase, armorBase, healthBase, spellBase;
            GetNoBonusAmounts(progress, out attackBase, out armorBase, out healthBase, out spellBase);

            SetData("[BASE_STATS]", "icon_bonuses_troopcolor", attackBase, armorBase, healthBase, spellBase);
        }

        public void GetNoBonusAmounts(GWTroopDataProgress progress, out int attack, out int armor, out int health, out int magic)
        {
            // Hero progress has base stats taken from the user's own stats, not from the progress
            // object.
            if (progress is GWHeroDataProgress)
            {
                GWUserData userData = GWGameState.Inst.UserData;
                attack = userData.Attack;
                armor = userData.Armor;
                health = userData.MaxHealth;
                magic = userData.SpellPower;
            }
            else
            {
                attack = progress.GetAttackNoBonus();
                armor = progress.GetArmorNoBonus();
                health = progress.GetHealthNoBonus();
                magic = progress.GetSpellPowerNoBonus();
            }
        }

        /// <summary>
        /// Activates the panel, writes the title and the four localized numbers, resets every label
        /// colour and sets the icon when a sprite name is given.
        /// </summary>
        public void SetData(string title, string spriteName, int attack, int armor, int health, int magic)
        {
            SetActive(true);
            // The label colour is captured on first use as the default, because InitTotal for a
            // class later tints the magic label and each SetData call must reset it.
            if (DefaultColor == null)
            {
                DefaultColor = AttackLabel.color;
            }

            Title.TextId(title);
            AttackLabel.text = HelperFunctions.LocalizeInt(attack);
            ArmorLabel.text = HelperFunctions.LocalizeInt(armor);
            HealthLabel.text = HelperFunctions.LocalizeInt(health);
            MagicLabel.text = HelperFunctions.LocalizeInt(magic); 

            AttackLabel.color = DefaultColor.GetValueOrDefault(Color.white);
            ArmorLabel.color = DefaultColor.GetValueOrDefault(Color.white);
            HealthLabel.color = DefaultColor.GetValueOrDefault(Color.white);
            MagicLabel.color = DefaultColor.GetValueOrDefault(Color.white);

            // An empty or null sprite name leaves the current icon in place.
            if (!string.IsNullOrEmpty(spriteName))
            {
                BonusIcon.spriteName = spriteName;
            }
        }

        public void SetActive(bool active)
        {
            HolderObject.cachedGameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Serialized slot of scene references for one weapon affix.
    /// </summary>
    [Serializable]
    public struct AffixHolderDisplay
    {
        public GameObject HolderObject;
        public UISprite Icon;
        public UILabel Title;
        public UILabel Description;

        /// <summary>
        /// Fills the slot from the affix's spell and returns whether that spell exists. Example:
        /// owned affix at index 0 is tinted with rarity colour 1.
        /// </summary>
        public bool Init(int affixId, int index, bool ownsAffix)
        {
            Spell spell = GWGameState.Inst.WorldData.GetSpell(affixId);
            if (spell == null)
            {
                SetActive(false);
                return false;
            }

            // Owned affixes use rarity colours from index + 1 upward. Unowned affixes are grey.
            Color iconColor = ownsAffix ? HelperFunctions.RarityToColor(index + 1) : new Color(0.3f, 0.3f, 0.3f);
            Icon.color = iconColor;
            Title.TextId(spell.LocalizedName);
            Description.TextId(spell.Description);
            return true;
        }

        public void SetActive(bool enable)
        {
            HolderObject.SetActive(enable);
        }
    }
    
    #region Info Displays
    /// <summary>
    /// Set to All by InitSettingsMenu and by each new item, and changed by SetInfoDetail.
    /// </summary>
    public InfoDetail CurrentInfoDetail { get; protected set; }
    /// <summary>
    /// Index into DetailOptions of the chosen detail level. The dropdown opens on this entry.
    /// </summary>
    public int CurrentDetailIndex { get; protected set; }
    #endregion Info Displays

    #region Settings Menu
    /// <summary>
    /// The settings panel, shown with the normal interface and hidden during screenshots.
    /// </summary>
    public UIWidget SettingsHolder;
    public UIWidget SettingsBackground;
    /// <summary>
    /// Active only while the settings panel is open.
    /// </summary>
    public GWButton SettingsBlocker;
    public ControllerIcon SettingsMenuControllerIcon;

    public GWButton KingdomDropDownButton;
    public UITexture KingdomButtonIcon;

    public GWButton DetailsDropDownButton;

    public GWToggle ShowKingdomShieldToggle;
    public GWToggle ShowParticlesToggle;

    public DropDownOptionsMenu DropDownMenuPrefab;

    /// <summary>
    /// Width of the settings background measured once at start. The closed panel sits this far to
    /// the left.
    /// </summary>
    protected int InitialBackgroundWidth;
    /// <summary>
    /// Options in the same order as PlayerKingdoms, so an index found in one list selects the same
    /// kingdom in the other.
    /// </summary>
    protected List<DropDownOptionsMenu.Option> KingdomMenuOptions = new List<DropDownOptionsMenu.Option>();

    protected List<DropDownOptionsMenu.Option> DetailOptions = new List<DropDownOptionsMenu.Option>();

    /// <summary>
    /// Display toggles that start on. New particle effects take their active state from
    /// ShowParticles.
    /// </summary>
    protected bool ShowParticles = true;
    protected bool ShowKingdomShield = true;
    protected List<KingdomData> PlayerKingdoms = new List<KingdomData>(0);

    /// <summary>
    /// Builds the settings panel once from Awake: it measures and parks the background off screen,
    /// hides the blocker and hooks up the two toggles.
    /// </summary>
    public void InitSettingsMenu()
    {
        CurrentInfoDetail = InfoDetail.All;

        // The holder is made active so that UpdateAnchors can resolve the background's anchors.
        SettingsHolder.cachedGameObject.SetActive(true);
        SettingsBackground.UpdateAnchors();

        // The width is read only at the end of the frame, once the anchors have resolved. The
        // anchors are then cleared so the panel can be moved by position, and it starts off
        // screen.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            InitialBackgroundWidth = SettingsBackground.width;
            SettingsBackground.leftAnchor.target = null;
            SettingsBackground.rightAnchor.target = null;

            Vector3 pos = SettingsBackground.cachedTransform.localPosition;
            // Example: a measured width of 400 puts the closed panel at x = -400.
            pos.x = InitialBackgroundWidth * -1;
            SettingsBackground.cachedTransform.localPosition = pos;
        });

        SettingsBlocker.gameObject.SetActive(false);

        ShowParticlesToggle.SetInitialToggledState(ShowParticles);
        // The handlers are added here only. Calling this method twice would add them twice.
        ShowParticlesToggle.OnToggle += EnableParticles;
        ShowKingdomShieldToggle.SetInitialToggledState(ShowKingdomShield);
        ShowKingdomShieldToggle.OnToggle += EnableKingdomShield;

        DetailsDropDownButton.Label.TextId(ALL_LOCALIZATION_TAG);
    }

    public void OnOpenSettingsMenu()
    {
        AnimateSettingsMenu(ScreenType.Settings);
    }

    public void OnCloseSettingsMenu()
    {
        AnimateSettingsMenu(ScreenType.Prepare);
    }

    /// <summary>
    /// Starts the slide on GWGameState.Inst and returns it. Count toggles between Settings and
    /// Prepare.
    /// </summary>
    public Coroutine AnimateSettingsMenu(ScreenType newScreenType = ScreenType.Count)
    {
        if (newScreenType == ScreenType.Count)
        {
            // Count means toggle between Settings and Prepare.
            newScreenType = CurrentScreenType == ScreenType.Settings ? ScreenType.Prepare : ScreenType.Settings;
        }

        return GWGameState.Inst.StartCoroutine(AnimateSettingsMenuAsync(newScreenType));
    }

    /// <summary>
    /// Opens or closes the settings panel. It runs the screen fade first and then slides the
    /// background in or out.
    /// </summary>
    protected IEnumerator AnimateSettingsMenuAsync(ScreenType targetScreenType, float duration = 0.25f)
    {
        if (targetScreenType == ScreenType.Settings)
        {
            // Opening moves focus to the kingdom dropdown, shows the blocker and hides the
            // controller icon. Closing reverses these after the slide.
            SelectedElement = KingdomDropDownButton;
            SettingsBlocker.gameObject.SetActive(true);
            SettingsMenuControllerIcon.IgnoreChanges = true;
            SettingsMenuControllerIcon.gameObject.SetActive(false);
        }

        // A closed panel sits one full width to the left, off screen. An open panel sits at x = 0.
        int targetXValue = targetScreenType == ScreenType.Settings ? 0 : InitialBackgroundWidth * -1;
        // SwapScreenMode sets IsTransitioning back to false when it finishes, so it is set to true
        // again here to cover the slide that follows.
        yield return SwapScreenMode(targetScreenType); 

        IsTransitioning = true;

        Vector3 targetLocation = SettingsBackground.cachedTransform.localPosition;
        targetLocation.x = targetXValue;
        // Slides over duration seconds to x = 0 when opening, or to one width left when closing.
        yield return HelperFunctions.MoveToTransform(SettingsBackground.cachedTransform, targetLocation, duration);

        IsTransitioning = false;

        if (targetScreenType != ScreenType.Settings)
        {
            SelectedElement = null;
            SettingsBlocker.gameObject.SetActive(false);
            SettingsMenuControllerIcon.gameObject.SetActive(true);
            SettingsMenuControllerIcon.UpdateControllerIconDisplay(false);
        }
    }

    /// <summary>
    /// Restores the default view: the item's own kingdom backdrop, every info section and both
    /// toggles on.
    /// </summary>
    public void OnDefaultButtonPressed()
    {
        SetKingdomBackgroundFromId(DefaultKingdomId);
        // int.MaxValue keeps every cached section active and selects the last detail option.
        SetInfoDetail(PhotoModeMenu.InfoDetail.All, int.MaxValue);

        if (!ShowKingdomShieldToggle.Toggled)
        {
            ShowKingdomShieldToggle.Toggled = true;
        }

        if (!ShowParticlesToggle.Toggled)
        {
            ShowParticlesToggle.Toggled = true;
        }
    }

    /// <summary>
    /// Stores the choice for effects made later and turns the current effect on or off.
    /// </summary>
    protected void EnableParticles(bool enable)
    {
        ShowParticles = enable;

        if (CurrentKingdomParticleEffect != null)
        {
            CurrentKingdomParticleEffect.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Only the kingdom name label is switched here; the KingdomShield texture is not changed.
    /// </summary>
    protected void EnableKingdomShield(bool enable)
    {
        ShowKingdomShield = enable;

        if (KingdomName != null)
        {
            KingdomName.cachedGameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Rebuilds the detail dropdown from DisplayedGameObjects and selects the last option, which
    /// shows everything.
    /// </summary>
    public void InitDetailOptions(string allLocalizationTag = ALL_LOCALIZATION_TAG, string noneLocalizationTag = "[NONE]")
    {
        DetailOptions.Clear();
        // The loop runs from 0 to Count inclusive, so there is one option per displayed object
        // plus one: index 0 is None, the last index is All, and the indices between are partial
        // counts. Example: 3 displayed objects give 4 options (None, 1, 2, All).
        for (int i = 0; i <= DisplayedGameObjects.Count; ++i)
        {
            // Copied because the for loop variable is shared by all iterations. Each option's
            // lambda needs its own index.
            int thisIndex = i;
            string displayText = HelperFunctions.LocalizeInt(thisIndex);
            InfoDetail thisDetail = InfoDetail.Some;

            if (thisIndex == DisplayedGameObjects.Count)
            {
                thisDetail = InfoDetail.All;
                displayText = LocalizationMgr.GetText(allLocalizationTag);
            }
            else if (thisIndex <= 0)
            {
                thisDetail = InfoDetail.None;
                displayText = LocalizationMgr.GetText(noneLocalizationTag);
            }

            DetailOptions.Add(new DropDownOptionsMenu.Option(displayText, () =>
                {
                    SetInfoDetail(thisDetail, thisIndex);
                }));
        }

        // The last option shows every section, so it becomes the current one.
        CurrentDetailIndex = DetailOptions.Count - 1;
        DetailsDropDownButton.Label.TextId(allLocalizationTag);
    }

    protected bool DoesDetailOptionsNeedUpdating()
    {
        // This must stay in step with InitDetailOptions, which always builds Count + 1 options.
        // Any other count means the set of displayed objects changed and the options need
        // rebuilding.
        return DetailOptions == null || DisplayedGameObjects == null || DetailOptions.Count != DisplayedGameObjects.Count + 1;
    }

    /// <summary>
    /// Sets the detail level and shows only the first displayItems cached sections. Example: with 3
    /// sections and displayItems 2, the first two stay and the third is hidden.
    /// </summary>
    public void SetInfoDetail(InfoDetail checkDetail, int displayItems)
    {
        if (DoesDetailOptionsNeedUpdating())
        {
            InitDetailOptions(ALL_LOCALIZATION_TAG, "[NONE]");
        }

        CurrentInfoDetail = checkDetail;
        // displayItems may go past the option list, so it is clamped before being used as an index
        // into DetailOptions.
        CurrentDetailIndex = Mathf.Clamp(displayItems, 0, DetailOptions.Count - 1);

        DetailsDropDownButton.Label.TextId(DetailOptions[CurrentDetailIndex].OptionName);

        // None hides the detail area by alpha and keeps its objects active.
        DetailArea.alpha = checkDetail == InfoDetail.None ? 0f : 1f;

        for (int i = 0; i < DisplayedGameObjects.Count; ++i)
        {
            GameObject gObjRef = DisplayedGameObjects[i];
            if (gObjRef == null)
            {
                continue;
            }

            // An object stays visible only if its index is below displayItems.
            // OnDefaultButtonPressed passes int.MaxValue so that every object shows, while
            // CurrentDetailIndex above is clamped to the last option.
            gObjRef.SetActive(i < displayItems);
        }

        HelperFunctions.DoActionAtEndOfFrame(() =>
            {
                for (int i = 0; i < InfoSizers.Length; ++i)
                {
                    InfoSizers[i].ForceRefresh();
                }

                // The group is scaled again at the end of the frame, once the sizers have measured
                // the new set of sections.
                ShrinkItemsIfRequired();
            });
    }

    /// <summary>
    /// Opens the detail dropdown below its button, on the current detail index, rebuilding the
    /// options first when the section count has changed.
    /// </summary>
    public void OpenDetailOptions()
    {
        if (DoesDetailOptionsNeedUpdating())
        {
            InitDetailOptions(ALL_LOCALIZATION_TAG, "[NONE]");
        }

        int selectedDetail = CurrentDetailIndex;
        Vector3 dropPosition = HelperFunctions.GetDropMenuPosition(DetailsDropDownButton, MenuSystem);
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(DetailOptions, dropPosition, DetailsDropDownButton.Background.width, selectedDetail));
    }

    /// <summary>
    /// Builds the kingdom dropdown from the player's owned, released and linked kingdoms, sorted by
    /// localized name.
    /// </summary>
    public void InitKingdomOptions()
    {
        Dictionary<string, GWProgress> kingdomData = GWGameState.Inst.UserData.KingdomProgress;
        string iconSpriteName = string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY);

        // A new list replaces the old one, but KingdomMenuOptions is only filled while it is
        // empty. OpenKingdomOptions calls this only in that case, which keeps the two lists in
        // step by index.
        PlayerKingdoms = new List<KingdomData>(kingdomData.Count);
        foreach (KeyValuePair<string, GWProgress> kvp in kingdomData)
        {
            // Only kingdoms with Owned status are offered.
            if (kvp.Value == null || kvp.Value.KingdomStatus != KingdomStatus.Owned)
            {
                continue;
            }

            KingdomData thisKingdomData = kvp.Value.Kingdom;
            if (thisKingdomData == null || !thisKingdomData.IsReleased || !thisKingdomData.HasLinks())
            {
                continue;
            }

            PlayerKingdoms.Add(thisKingdomData);
        }
        // Kingdoms are sorted by localized name, so the menu order depends on the current
        // language.
        PlayerKingdoms.Sort((a, b) => a.LocalizedName.CompareTo(b.LocalizedName));

        // The variables are declared inside the loop, so each option's lambda keeps its own
        // kingdom.
        for (int i = 0; i < PlayerKingdoms.Count; ++i)
        {
            KingdomData thisKingdomData = PlayerKingdoms[i];
            string fileBase = thisKingdomData.FileBase;
            string localizedName = thisKingdomData.LocalizedName;
            int mapIndex = thisKingdomData.MapIndex;

            // Picking a kingdom from settings changes the backdrop but keeps the shield and name
            // of the item shown.
            KingdomMenuOptions.Add(new DropDownOptionsMenu.Option(localizedName, () => SetKingdomBackgroundFromFileBase(fileBase, localizedName, mapIndex, false), iconSpriteName, fileBase));
        }
    }

    /// <summary>
    /// Opens the owned-kingdom dropdown below its button, with the entry of the current backdrop
    /// selected when it is there.
    /// </summary>
    public void OpenKingdomOptions()
    {
        if (KingdomMenuOptions.Count == 0)
        {
            InitKingdomOptions();
        }

        int selectedIndex = -1;
        // The index stays -1 when the current backdrop is not one of the player's owned kingdoms.
        for (int i = 0; i < PlayerKingdoms.Count; ++i)
        {
            if (PlayerKingdoms[i].FileBase == CurrentKingdomFileBase)
            {
                selectedIndex = i;
                break;
            }
        }

        Vector3 dropPosition = HelperFunctions.GetDropMenuPosition(KingdomDropDownButton, MenuSystem);
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(KingdomMenuOptions, dropPosition, KingdomDropDownButton.Background.width, selectedIndex));
    }

    /// <summary>
    /// Opens the in-game web view on the external link registered as "photo_mode".
    /// </summary>
    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("photo_mode"));
    }
    #endregion Settings Menu

    /// <summary>
    /// Menu data carrying the item id to show. Ids below 1000, including the default -1, open the
    /// debug picker when cheats are on.
    /// </summary>
    public class InitData : GWMenuData
    {
        public int DisplayItemId = -1;

        public InitData(int displayItemId)
        {
            DisplayItemId = displayItemId;
        }
    }

    /// <summary>
    /// Scales SizerGroupHolder evenly so the group and 50 units of margin fit the height of
    /// InfoArea, never above 1.
    /// </summary>
    public void ShrinkItemsIfRequired()
    {
        float gameplayLocationHeight = InfoArea.height;
        float groupSize = SizerGroupHolder.Height + 50;

        // Scales the info group down to fit inside InfoArea, with 50 units of extra room, and
        // never scales it up. Example: a height of 800 with a group of 950 + 50 gives a scale of
        // 0.8.
        float finalScale = Mathf.Min(gameplayLocationHeight / groupSize, 1);
        SizerGroupHolder.transform.localScale = new Vector3(finalScale, finalScale, finalScale);
    }
}
