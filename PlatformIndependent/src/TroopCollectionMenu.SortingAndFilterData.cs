/*
 * Sorts, filters and scrolls the troop collection grid. The comparers each rank TroopCardPosition
 * entries by one value in descending order and break ties by A-to-Z name. Each TroopCardPosition
 * wraps either a troop or a pet together with its grid slot. SortFilteredCards picks a comparer
 * from ActiveFilter.FilterOrder, and TroopCollectionSortThreadedJob runs it and hands the sorted
 * list to a callback. FilterData holds the filter and sort choices, keeps cached labels in step
 * from its setters and is copied between instances with Update. The drag and wheel handlers move
 * TroopsGroup, track the top row to rebuild the visible cards, and end by snapping to a row
 * through ScrollToTroop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Newtonsoft.Json;
using Dalnorex.Utility;
using ThreadState = System.Threading.ThreadState;
using Random = UnityEngine.Random;

public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
    /// <summary>
    /// Gives the spell power used for ranking. It is the troop's own value, except that a hero with
    /// a weapon takes the weapon's SpellPowerIncrease counted up to the player's weapon level,
    /// which replaces the troop value rather than adding to it. A hero with no weapon keeps the
    /// troop value.
    /// </summary>
    protected int GetSpellPower(TroopCard troopCard)
    {
        int spellPower = troopCard.TroopData.SpellPower;
        if (troopCard.IsHero)
        {
            var weapon = troopCard.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                spellPower = weapon.SpellPowerIncrease.CountUpValues(weaponLevel); // Use a counted value for sorting
            }
        }
        return spellPower;
    }

    /// <summary>
    /// Follows the same rule as the TroopCard overload but reads a TroopShim; TroopMagicComparer
    /// uses this overload through TroopCardPosition.TroopData.
    /// </summary>
    protected int GetSpellPower(TroopShim troopShim)
    {
        int spellPower = troopShim.SpellPower;
        if (troopShim.IsHero)
        {
            var weapon = troopShim.GetWeapon();
            if (weapon != null)
            {
                int weaponLevel = GWGameState.Inst.UserData.GetWeaponLevel(weapon.Id);
                spellPower = weapon.SpellPowerIncrease.CountUpValues(weaponLevel); // Use a counted value for sorting
            }
        }
        return spellPower;
    }

    /// <summary>
    /// Negating string.Compare(b, a) gives A-to-Z order. For a "Archer" and b "Bandit",
    /// Compare("Bandit", "Archer") is positive, and negated it is negative, so Archer comes first.
    /// Every stat comparer below falls back to this on ties.
    /// </summary>
    private int TroopNameComparer(TroopCardPosition a, TroopCardPosition b)
    {
        return -string.Compare(GetCardName(b, true), GetCardName(a, true));
    }

    /// <summary>
    /// Without the negation the same call ranks Z to A, so "Bandit" precedes "Archer".
    /// </summary>
    private int TroopNameComparerReverse(TroopCardPosition a, TroopCardPosition b)
    {
        return string.Compare(GetCardName(b, true), GetCardName(a, true));
    }

    /// <summary>
    /// Highest level first. Heroes rank by weapon level and pets by their progress level (see
    /// GetLevel); equal levels fall back to A-to-Z name.
    /// </summary>
    private int TroopLevelComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int result = -a.GetLevel().CompareTo(b.GetLevel());
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Higher rarity index first, ties by name; passing false as the third argument is what
    /// separates this from TroopBaseRarityComparer, which passes true.
    /// </summary>
    private int TroopRarityComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int result = -GetRarityIndex(a, true, false).CompareTo(GetRarityIndex(b, true, false));
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// The arguments are swapped instead of the result negated, which gives the same descending
    /// order: a card with upgradable value 3 sorts ahead of one with 1.
    /// </summary>
    private int TroopUpgradableComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int upgradbaleA = GetUpgradableValue(a);
        int upgradbaleB = GetUpgradableValue(b);
        int result = upgradbaleB.CompareTo(upgradbaleA);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Largest count first; pets use their progress Amount, and a pet with no progress counts as 0.
    /// </summary>
    private int TroopAmountComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int result = -a.GetAmount().CompareTo(b.GetAmount());
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Descending by the rarity index fetched with true as the third argument, then by name.
    /// </summary>
    private int TroopBaseRarityComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int aRarity = GetRarityIndex(a, true, true);
        int bRarity = GetRarityIndex(b, true, true);
        int result = -aRarity.CompareTo(bRarity);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// The attack, armor, life and magic comparers read TroopData directly, unlike GetLevel and
    /// GetAmount, which fall back to pet data; SortFilteredCards skips them while pets are
    /// displayed.
    /// </summary>
    private int TroopAttackComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int aAttack = GetAttack(a.TroopData);
        int bAttack = GetAttack(b.TroopData);
        int result = -aAttack.CompareTo(bAttack);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Descending by armor, ties by name; this is the comparer behind the Defense order.
    /// </summary>
    private int TroopArmorComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int aArmor = GetArmor(a.TroopData);
        int bArmor = GetArmor(b.TroopData);
        int result = -aArmor.CompareTo(bArmor);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Descending by health, ties by name; it serves the Life order.
    /// </summary>
    private int TroopLifeComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int aHealth = GetHealth(a.TroopData);
        int bHealth = GetHealth(b.TroopData);
        int result = -aHealth.CompareTo(bHealth);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Uses the TroopShim overload of GetSpellPower, so a hero ranks by its weapon's counted spell
    /// power rather than its own.
    /// </summary>
    private int TroopMagicComparer(TroopCardPosition a, TroopCardPosition b)
    {
        int aSpellpower = GetSpellPower(a.TroopData);
        int bSpellpower = GetSpellPower(b.TroopData);
        int result = -aSpellpower.CompareTo(bSpellpower);
        if (result == 0)
        {
            result = TroopNameComparer(a, b);
        }
        return result;
    }

    /// <summary>
    /// Runs SortFilteredCards for one menu as a ThreadedJob hosted on its own GameObject, passes
    /// the sorted list to a callback and then removes itself; at most one such job may be running
    /// at a time.
    /// </summary>
    protected class TroopCollectionSortThreadedJob : ThreadedJob
    {
        /// <summary>
        /// Shared by all jobs: it is raised in SortTroopData before the job starts and lowered in
        /// OnFinished, so Busy stays true from launch until the callback has run.
        /// </summary>
        public static int RunningCount = 0;

        public static bool Busy
        {
            get { return RunningCount > 0; }
        }

        private System.Action<List<TroopCardPosition>> OnDataSortedAction;
        private List<TroopCardPosition> TroopData;
        private TroopCollectionMenu TroopCollection;

        /// <summary>
        /// Sorts TroopData in place; the callback later receives this same list object.
        /// </summary>
        protected override void ThreadFunction()
        {
            TroopCollection.SortFilteredCards(ref TroopData);
        }

        /// <summary>
        /// The callback runs before RunningCount drops, so a callback that starts another sort
        /// still sees the count above zero and is refused. The host GameObject is destroyed last.
        /// </summary>
        protected override void OnFinished()
        {
            if (OnDataSortedAction != null)
            {
                OnDataSortedAction(TroopData);
            }

            RunningCount--;
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns null and logs a warning when another job is running, so callers must check the
        /// result. Otherwise it creates a host GameObject, adds the job component, stores the
        /// inputs and starts the job.
        /// </summary>
        public static ThreadedJob SortTroopData(TroopCollectionMenu troopCollectionMenu, System.Action<List<TroopCardPosition>> dataSortedActionList, List<TroopCardPosition> troopData)
        {
            if (RunningCount > 0)
            {
                Debug.LogWarning("Attempting to run another TroopCollectionSortThreadedJob threaded job. This is currently not allowed - Investigate if this is needed or not.");
                return null;
            }

            // Counted before StartJob so the guard above holds from the moment the job is set up.
            RunningCount++;
            GameObject go = new GameObject(typeof(TroopCollectionSortThreadedJob).ToString());
            TroopCollectionSortThreadedJob threadedJob = (TroopCollectionSortThreadedJob)go.AddComponent(typeof(TroopCollectionSortThreadedJob));

            threadedJob.TroopData = troopData;
            threadedJob.OnDataSortedAction = dataSortedActionList;
            threadedJob.TroopCollection = troopCollectionMenu;
            threadedJob.StartJob();

            return threadedJob;
        }
    }

    /// <summary>
    /// One slot in the collection grid: a troop in TroopData or a pet in PetInfoData, plus the card
    /// objects and grid coordinates for that slot.
    /// </summary>
    public class TroopCardPosition
    {
        /// <summary>
        /// When this is null the entry is treated as a pet, and GetLevel and GetAmount read the
        /// progress record for PetInfoData.Id.
        /// </summary>
        public TroopShim TroopData = null;
        public PetData PetInfoData = null;

        public Vector3 CardPosition;
        public int troopId;
        public TroopCardLarge TroopCard;
        public PetCard PetCard;
        /// <summary>
        /// Column and row, derived from Index by Update.
        /// </summary>
        public int X;
        public int Y;
        public int Index;

        public TroopCardPosition()
        {
        }

        /// <summary>
        /// Maps a linear index into the grid row by row. With 5 troops per row, index 12 becomes X
        /// 2, Y 2, and index 4 is the last column of row 0.
        /// </summary>
        public void Update(TroopLayoutData troopLayoutData, int index)
        {
            Index = index;
            X = index % troopLayoutData.TroopsInRow;
            Y = index / troopLayoutData.TroopsInRow;
        }

        /// <summary>
        /// Heroes use the player's level for their weapon and other troops use their own Level.
        /// Pets use the level in their progress record, or 0 when the player has none.
        /// </summary>
        public int GetLevel()
        {
            int level = 0;
            if (null != TroopData)
            {
                level = TroopData.IsHero ? GWGameState.Inst.UserData.GetWeaponLevel(TroopData.GetWeapon().Id) : TroopData.Level;
            }
            else
            {
                PetDataProgress petInfo = GWGameState.Inst.UserData.GetPetProgress(PetInfoData.Id);
                if (null != petInfo)
                {
                    level = petInfo.Level;
                }
            }
            return level;
        }

        /// <summary>
        /// A troop's count comes from TroopData.Amount; a pet with no progress record reports 0.
        /// </summary>
        public int GetAmount()
        {
            int amount = 0;
            if (null != TroopData)
            {
                amount = TroopData.Amount;
            }
            else
            {
                PetDataProgress petInfo = GWGameState.Inst.UserData.GetPetProgress(PetInfoData.Id);
                if (null != petInfo)
                {
                    amount = petInfo.Amount;
                }
            }
            return amount;
        }

        // Need to check all possible members as objects are recycled
        public bool IsSelectedElement(GWMenuElement selectedElement)
        {
            // The null check stops an entry with no card objects from matching a null selection,
            // since TroopCard == null would otherwise be true.
            return (null != selectedElement && (TroopCard == selectedElement || PetCard == selectedElement));
        }

        public GWMenuElement GetCardSelectionElement()
        {
            // Prefers the troop card and falls back to the pet card; when both are null it returns
            // null.
            return (GWMenuElement)TroopCard ?? PetCard;
        }
    }

    [Serializable]
    public partial class FilterData
    {
        // Cache UI objects to avoid making calls to update the dalnorex string every time I want to change the value (Potential performance improvement as previously required a call to GetText every frame)
        [JsonIgnore] public UILabel Keyword;
        [JsonIgnore] public UILabel Order;
        [JsonIgnore] public GWButtonCycleState[] ManaColors;
        [JsonIgnore] public UILabel SpellEffect;
        [JsonIgnore] public UILabel Kingdom;
        [JsonIgnore] public UITexture KingdomIcon;
        [JsonIgnore] public UILabel TroopType;
        [JsonIgnore] public UILabel PetType;
        [JsonIgnore] public UISprite FilterSprite;

        [JsonIgnore] public GWButton SaveFilterButton;


        /// <summary>
        /// Backing fields for the public properties below. Json.NET writes the public properties
        /// rather than these private fields, and deserialising goes through the setters, which also
        /// refresh any attached labels.
        /// </summary>
        private bool _FilterShowWeapons;
        /// <summary>
        /// Starts as All, while a reset in Init sets DEFAULT_FilterVisible (Owned); an instance
        /// never passed through Init keeps All.
        /// </summary>
        private ShowType _FilterVisible = ShowType.All;
        private SortOrders _FilterOrder = SortOrders.CardNameAZ;
        private List<GemColor> _FilterManaColor = new List<GemColor>();
        private List<GemColor> _FilterExcludedManaColor = new List<GemColor>();
        /// <summary>
        /// Stays null until first read; the property getter creates it.
        /// </summary>
        private List<GemColor> _RequiredTroopManaColors;
        private bool _FilterUseAllManaColours;
        private string _FilterSpellEffect = "All";
        private string _FilterTrait = "All";
        /// <summary>
        /// -1 is the reset value from DEFAULT_FilterKingdom; the setter shows "[ALL_KINGDOMS]" for
        /// any id that matches no entry in Kingdoms.
        /// </summary>
        private int _FilterKingdom = -1;
        private int _FilterWeaponKingdom = -1;
        private string _FilterTroopType = "All";
        private string _FilterWeaponType = "All";
        private PetData.EffectType _FilterPetType = PetData.EffectType.All;

        private string _FilterKeyword = string.Empty;

        [JsonIgnore] public FilterType FilterMode;

        /// <summary>
        /// Values Init writes on reset. Banners use DEFAULT_FilterBannersUseAllManaColours instead
        /// of DEFAULT_FilterUseAllManaColours, and pets use DEFAULT_FilterPetsVisible.
        /// </summary>
        public const bool DEFAULT_FilterShowWeapons = false;
        public const ShowType DEFAULT_FilterVisible = ShowType.Owned;
        public const ShowType DEFAULT_FilterPetsVisible = ShowType.Owned;
        public const SortOrders DEFAULT_FilterOrder = SortOrders.CardNameAZ;
        public const bool DEFAULT_FilterUseAllManaColours = false;
        public const bool DEFAULT_FilterBannersUseAllManaColours = true;
        public const string DEFAULT_FilterSpellEffect = "all";
        public const string DEFAULT_FilterTrait = "All";
        public const int DEFAULT_FilterKingdom = -1;
        public const string DEFAULT_FilterTroopType = "All";
        public const PetData.EffectType DEFAULT_FilterPetType = PetData.EffectType.All;
        public const string DEFAULT_FilterKeyword = "";

        /// <summary>
        /// Setters store the value and then call UpdateFilterActiveSprite. The two kingdom setters
        /// skip that call when their labels are missing, and the RequiredTroopManaColors setter
        /// never makes it.
        /// </summary>
        public bool FilterShowWeapons
        {
            get { return _FilterShowWeapons; }
            set
            {
                _FilterShowWeapons = value;
                UpdateFilterActiveSprite();
            }
        }

        public ShowType FilterVisible
        {
            get { return _FilterVisible; }
            set
            {
                _FilterVisible = value;

                UpdateFilterActiveSprite();
            }
        }

        public SortOrders FilterOrder
        {
            get { return _FilterOrder; }
            set
            {
                // With the Order label attached, the lookup below needs SortOrdersLocIds to be
                // filled by Init first; otherwise the dictionary indexer throws
                // KeyNotFoundException.
                _FilterOrder = value;

                if (null != Order)
                {
                    Order.TextId(SortOrdersLocIds[_FilterOrder]);
                }

                UpdateFilterActiveSprite();
            }
        }

        /// <summary>
        /// Localisation ids for each sort order, filled once by Init and exposed as
        /// SortOrdersLocalizationDictionary.
        /// </summary>
        [JsonIgnore]
        protected Dictionary<SortOrders, string> SortOrdersLocIds = new Dictionary<SortOrders, string>();

        /// <summary>
        /// Released kingdoms sorted by localised name and loaded once by Init; both kingdom setters
        /// search this list by Id.
        /// </summary>
        [JsonIgnore]
        protected List<KingdomData> Kingdoms = new List<KingdomData>();

        /// <summary>
        /// Through the lazy getter, RequiredTroopManaColors is never null here, so this is true
        /// exactly when the list holds at least one colour. Init then keeps the mana selection on
        /// reset unless weapons are shown or all filters are reset.
        /// </summary>
        [JsonIgnore]
        public bool DoTroopsHaveManaColorRequirements
        {
            get
            {
                return RequiredTroopManaColors != null && RequiredTroopManaColors.Count > 0;
            }
        }

        /// <summary>
        /// Setting null is allowed; the next read replaces it with a new empty list of capacity 9.
        /// </summary>
        public List<GemColor> RequiredTroopManaColors
        {
            get
            {
                if (_RequiredTroopManaColors == null)
                {
                    _RequiredTroopManaColors = new List<GemColor>(9);
                }
                return _RequiredTroopManaColors;
            }
            set
            {
                _RequiredTroopManaColors = value;
            }
        }
        
        /// <summary>
        /// The getter returns the live list, so callers can edit it in place without going through
        /// the setter's sprite refresh; Init clears it this way.
        /// </summary>
        public List<GemColor> FilterManaColor
        {
            get { return _FilterManaColor; }
            set
            {
                _FilterManaColor = value;

                UpdateFilterActiveSprite();

            }
        }

        public List<GemColor> FilterExcludeManaColor
        {
            get { return _FilterExcludedManaColor; }
            set
            {
                _FilterExcludedManaColor = value;

                UpdateFilterActiveSprite();
            }
        }

        public bool FilterUseAllManaColours
        {
            get { return _FilterUseAllManaColours; }
            set
            {
                _FilterUseAllManaColours = value;
                UpdateFilterActiveSprite();
            }
        }

        /// <summary>
        /// "all" and "All" both map to the key "[SPELLEFFECT_ALL]" because of ToUpperInvariant. The
        /// value must not be null while the SpellEffect label is attached.
        /// </summary>
        public string FilterSpellEffect
        {
            get { return _FilterSpellEffect; }
            set
            {
                _FilterSpellEffect = value;

                if (SpellEffect != null)
                {
                    SpellEffect.text = LocalizationMgr.GetText(string.Format("[SPELLEFFECT_{0}]", _FilterSpellEffect.ToUpperInvariant()));
                }

                UpdateFilterActiveSprite();

            }
        }

        public string FilterTrait
        {
            get { return _FilterTrait; }
            set
            {
                _FilterTrait = value;

                UpdateFilterActiveSprite();

            }
        }

        [JsonIgnore]
        public bool DisableKingdoms { get; set; }

        /// <summary>
        /// The value is stored before the early return, so it is kept even when no labels are
        /// attached; only the label, shield icon and sprite refresh are skipped.
        /// </summary>
        public int FilterKingdom
        {
            get { return _FilterKingdom; }
            set
            {
                _FilterKingdom = value;

                if (Kingdom == null || KingdomIcon == null)
                {
                    return;
                }

                // The Kingdom label and icon are shared with FilterWeaponKingdom, so whichever of
                // the two is set last decides what they show; Update and a full reset in Init set
                // this one last.
                var selectedKingdom = Kingdoms.Find(e => e.Id == _FilterKingdom);
                if (selectedKingdom != null)
                {
                    Kingdom.TextId(selectedKingdom.Name);
                    KingdomIcon.gameObject.SetActive(true);

                    KingdomIcon.SetTextureName(string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY), selectedKingdom.FileBase);
                }
                else
                {
                    Kingdom.TextId("[ALL_KINGDOMS]");
                    KingdomIcon.gameObject.SetActive(false);
                }

                UpdateFilterActiveSprite();

            }
        }

        /// <summary>
        /// Works like FilterKingdom but for the weapon filter, and writes to the same two UI
        /// objects.
        /// </summary>
        public int FilterWeaponKingdom
        {
            get { return _FilterWeaponKingdom; }
            set
            {
                _FilterWeaponKingdom = value;

                if (Kingdom == null || KingdomIcon == null)
                {
                    return;
                }

                var selectedKingdom = Kingdoms.Find(e => e.Id == _FilterWeaponKingdom);
                if (selectedKingdom != null)
                {
                    Kingdom.TextId(selectedKingdom.Name);
                    KingdomIcon.gameObject.SetActive(true);

                    KingdomIcon.SetTextureName(string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY), selectedKingdom.FileBase);
                }
                else
                {
                    Kingdom.TextId("[ALL_KINGDOMS]");
                    KingdomIcon.gameObject.SetActive(false);
                }

                UpdateFilterActiveSprite();

            }
        }

        [JsonIgnore]
        public bool DisableTroopType { get; set; }

        /// <summary>
        /// The shared TroopType label shows troop types only in troop mode with weapons hidden.
        /// FilterWeaponType covers the weapon case, so for a given FilterShowWeapons only one of
        /// the two writes the label.
        /// </summary>
        public string FilterTroopType
        {
            get { return _FilterTroopType; }
            set
            {
                _FilterTroopType = value;

                if (TroopType != null && IsTroopFilter && !FilterShowWeapons)
                {
                    TroopType.TextId(string.Format("[TROOPTYPE_{0}]", _FilterTroopType.ToUpperInvariant()));
                }

                UpdateFilterActiveSprite();
            }
        }

        public string FilterWeaponType
        {
            get { return _FilterWeaponType; }
            set
            {
                _FilterWeaponType = value;

                if (TroopType != null && IsTroopFilter && FilterShowWeapons)
                {
                    // The key is built from the upper-cased value, so "All" gives
                    // "[WEAPONTYPE_ALL]".
                    TroopType.TextId(string.Format("[WEAPONTYPE_{0}]", _FilterWeaponType.ToUpperInvariant()));
                }

                UpdateFilterActiveSprite();
            }
        }
        
        [JsonIgnore]
        public bool DisablePetType { get; set; }

        /// <summary>
        /// The enum name is upper-cased for the key, so EffectType.All gives "[PETTYPE_ALL]"; the
        /// label is written only in pet mode.
        /// </summary>
        public PetData.EffectType FilterPetType
        {
            get { return _FilterPetType; }
            set
            {
                _FilterPetType = value;

                if (PetType != null && IsPetFilter)
                {
                    PetType.TextId(string.Format("[PETTYPE_{0}]", _FilterPetType.ToString().ToUpperInvariant()));
                }

                UpdateFilterActiveSprite();
            }
        }

        /// <summary>
        /// Whitespace around the keyword is trimmed before it is stored and shown, so "  orc "
        /// becomes "orc"; a null value throws at Trim.
        /// </summary>
        public string FilterKeyword
        {
            get { return _FilterKeyword; }
            set
            {
                _FilterKeyword = value.Trim();
                if (Keyword != null)
                {
                    Keyword.text = _FilterKeyword;
                }

                UpdateFilterActiveSprite();
            }
        }

        /// <summary>
        /// Read from the global game state on every access rather than cached.
        /// </summary>
        [JsonIgnore] protected GWUserData UserData => GWGameState.Inst.UserData;

        /// <summary>
        /// Returns the same list instance Init loaded, not a copy.
        /// </summary>
        [JsonIgnore] public List<KingdomData> KingdomList => Kingdoms;

        [JsonIgnore] public Dictionary<SortOrders, string> SortOrdersLocalizationDictionary => SortOrdersLocIds;

        /// <summary>
        /// The setters check these modes to decide whether troop or pet labels are written; Update
        /// copies FilterMode first so the setters see the new mode.
        /// </summary>
        [JsonIgnore] public bool IsTroopFilter => FilterMode == FilterType.Troops;
        [JsonIgnore] public bool IsPetFilter => FilterMode == FilterType.Pets;
        [JsonIgnore] public bool IsBannerFilter => FilterMode == FilterType.Banners;

        /// <summary>
        /// Fills the localisation and kingdom tables once. Then, when resetFilters is true, it
        /// returns each filter to its default; with resetFilters false it only prepares the tables.
        /// </summary>
        public void Init(bool resetFilters = true, bool filterShowWeapons = DEFAULT_FilterShowWeapons, bool resetAllFilters = false)
        {
            if (SortOrdersLocIds.Count == 0)
            {
                SortOrdersLocIds.Add(SortOrders.CardNameAZ, "[CARD_NAME_A_Z]");
                SortOrdersLocIds.Add(SortOrders.CardNameZA, "[CARD_NAME_Z_A]");
                SortOrdersLocIds.Add(SortOrders.Level, "[LEVEL]");
                SortOrdersLocIds.Add(SortOrders.Upgradable, "[UPGRADABLE]");
                SortOrdersLocIds.Add(SortOrders.Rarity, "[RARITY]");
                SortOrdersLocIds.Add(SortOrders.BaseRarity, "[SORT_ORDER_BASE_RARITY]");
                SortOrdersLocIds.Add(SortOrders.Attack, "[ATTACK]");
                SortOrdersLocIds.Add(SortOrders.Life, "[LIFE]");
                SortOrdersLocIds.Add(SortOrders.Defense, "[DEFENSE]");
                SortOrdersLocIds.Add(SortOrders.Magic, "[MAGIC]");
                SortOrdersLocIds.Add(SortOrders.Amount, "[AMOUNT]");
            }

            if (Kingdoms == null || Kingdoms.Count == 0)
            {
                // KingdomDataMgr supplies the list, which is then sorted in place by localised
                // name, so KingdomList reflects that order.
                Kingdoms = KingdomDataMgr.Inst.GetReleasedKingdoms();
                Kingdoms.Sort((a, b) => a.LocalizedName.CompareTo(b.LocalizedName));
            }           

            if (resetFilters)
            {
                // Set first because the kingdom, type and mana branches below test
                // FilterShowWeapons.
                FilterShowWeapons = filterShowWeapons;
                // Pets and troops currently share the same default, Owned.
                FilterVisible = IsPetFilter ? DEFAULT_FilterPetsVisible : DEFAULT_FilterVisible;
                FilterOrder = DEFAULT_FilterOrder;
                FilterSpellEffect = DEFAULT_FilterSpellEffect;
                FilterTrait = DEFAULT_FilterTrait;
                FilterKeyword = string.Empty;

                // A locked kingdom (DisableKingdoms) survives a reset unless weapons are shown.
                // Otherwise resetAllFilters clears both kingdom filters and a normal reset clears
                // only the one for the current mode; for example, with weapons shown FilterKingdom
                // is kept.
                if (!DisableKingdoms || FilterShowWeapons)
                {
                    if (resetAllFilters)
                    {
                        // The weapon kingdom is set first so the shared label ends on the troop
                        // kingdom.
                        FilterWeaponKingdom = DEFAULT_FilterKingdom;
                        FilterKingdom = DEFAULT_FilterKingdom;
                    }
                    else
                    {
                        if (FilterShowWeapons)
                        {
                            FilterWeaponKingdom = DEFAULT_FilterKingdom;
                        }
                        else
                        {
                            FilterKingdom = DEFAULT_FilterKingdom;
                        }
                    }
                }

                // Same pattern as the kingdom block, guarded by DisableTroopType instead.
                if (!DisableTroopType || FilterShowWeapons)
                {
                    if (resetAllFilters)
                    {
                        FilterWeaponType = "All";
                        FilterTroopType = "All";
                    }
                    else
                    {
                        if (FilterShowWeapons)
                        {
                            FilterWeaponType = "All";
                        }
                        else
                        {
                            FilterTroopType = "All";
                        }
                    }
                }

                // Required mana colours keep the player's colour selection through a plain troop
                // reset; showing weapons or resetAllFilters clears it anyway. Banners default to
                // matching all colours.
                if (!DoTroopsHaveManaColorRequirements || FilterShowWeapons || resetAllFilters)
                {
                    FilterManaColor.Clear();
                    FilterExcludeManaColor.Clear();
                    FilterUseAllManaColours = IsBannerFilter ? DEFAULT_FilterBannersUseAllManaColours : DEFAULT_FilterUseAllManaColours;
                }

                // A locked pet type is left untouched by every reset.
                if (!DisablePetType)
                {
                    FilterPetType = DEFAULT_FilterPetType;
                }
            }
        }

        /// <summary>
        /// Init with the kingdom lock lifted first when closeDisableKingdom is set, so a reset
        /// also clears a kingdom that SetFilterOverrides locked.
        /// </summary>
        public void Init(bool reset, bool onlyShowwWeapons, bool closeDisableKingdom, bool resetAllFilters = false)
        {
            // The lock stays lifted after Init returns; nothing here restores it.
            if (closeDisableKingdom)
            {
                DisableKingdoms = false;
            }

            Init(reset, onlyShowwWeapons, resetAllFilters);
        }

        /// <summary>
        /// An instance whose tables are still empty is first reset to defaults, so the label
        /// lookups in Update's setters succeed; it then takes all values from filterData.
        /// </summary>
        public void Init(FilterData filterData)
        {
            if (SortOrdersLocIds.Count == 0)
            {
                Init(true, DEFAULT_FilterShowWeapons, false);
            }

            Update(filterData);
        }

        /// <summary>
        /// Copies every filter value, lock and mode from filterData through the setters. It reports
        /// whether any filter value differed beforehand; FilterMode and the Disable flags are
        /// copied but not counted.
        /// </summary>
        public bool Update(FilterData filterData)
        {
            // Computed before the assignments below, which would otherwise erase the differences
            // it reports.
            bool changed =
                FilterShowWeapons != filterData.FilterShowWeapons ||
                FilterVisible != filterData.FilterVisible ||
                FilterOrder != filterData.FilterOrder ||
                FilterManaColor != filterData.FilterManaColor ||
                FilterExcludeManaColor != filterData.FilterExcludeManaColor ||
                FilterUseAllManaColours != filterData.FilterUseAllManaColours ||
                FilterSpellEffect != filterData.FilterSpellEffect ||
                FilterTrait != filterData.FilterTrait ||
                FilterKingdom != filterData.FilterKingdom ||
                FilterWeaponKingdom != filterData.FilterWeaponKingdom ||
                FilterTroopType != filterData.FilterTroopType ||
                FilterWeaponType != filterData.FilterWeaponType ||
                FilterKeyword != filterData.FilterKeyword ||
                FilterPetType != filterData.FilterPetType;

            FilterMode = filterData.FilterMode;
            // Set before the type properties so their label checks see the new weapon mode.
            FilterShowWeapons = filterData.FilterShowWeapons;
            FilterVisible = filterData.FilterVisible;
            FilterOrder = filterData.FilterOrder;

            // The mana lists are copied, so later edits to either filter do not reach the other.
            FilterManaColor = new List<GemColor>(filterData.FilterManaColor);
            FilterExcludeManaColor = new List<GemColor>(filterData.FilterExcludeManaColor);
            FilterUseAllManaColours = filterData.FilterUseAllManaColours;
            FilterSpellEffect = filterData.FilterSpellEffect;
            FilterTrait = filterData.FilterTrait;
            // The weapon kingdom is set before the troop kingdom so the shared Kingdom label ends
            // on the troop value.
            FilterWeaponKingdom = filterData.FilterWeaponKingdom;
            FilterKingdom = filterData.FilterKingdom;
            FilterWeaponType = filterData.FilterWeaponType;
            FilterTroopType = filterData.FilterTroopType;
            FilterKeyword = filterData.FilterKeyword;
            FilterPetType = filterData.FilterPetType;
            DisableKingdoms = filterData.DisableKingdoms;
            DisableTroopType = filterData.DisableTroopType;
            DisablePetType = filterData.DisablePetType;
            // Assigned by reference, so both filters share one required-colours list.
            RequiredTroopManaColors = filterData.RequiredTroopManaColors;
            // A final refresh that covers the Disable flags and required colours, which have no
            // refresh of their own.
            UpdateFilterActiveSprite();

            return changed;
        }
    }

    /// <summary>
    /// Sorts the list in place by ActiveFilter.FilterOrder; the ref parameter is never reassigned.
    /// While pets are displayed the stat orders (base rarity, attack, defense, life, magic) leave
    /// the list untouched, as does any order without a case.
    /// </summary>
    private void SortFilteredCards(ref List<TroopCardPosition> troopFilter)
    {
        switch (ActiveFilter.FilterOrder)
        {
            case SortOrders.CardNameAZ:
                troopFilter.Sort(TroopNameComparer);
                break;

            case SortOrders.CardNameZA:
                troopFilter.Sort(TroopNameComparerReverse);
                break;

            case SortOrders.Level:
                troopFilter.Sort(TroopLevelComparer);
                break;

            case SortOrders.Rarity:
                troopFilter.Sort(TroopRarityComparer);
                break;

            case SortOrders.Upgradable:
                troopFilter.Sort(TroopUpgradableComparer);
                break;

            case SortOrders.Amount:
                troopFilter.Sort(TroopAmountComparer);
                break;

            case SortOrders.BaseRarity:
                if (IsDisplayingPets)
                {
                    break;
                }
                troopFilter.Sort(TroopBaseRarityComparer);
                break;

            case SortOrders.Attack:
                if (IsDisplayingPets)
                {
                    break;
                }
                troopFilter.Sort(TroopAttackComparer);
                break;

            case SortOrders.Defense:
                if (IsDisplayingPets)
                {
                    break;
                }
                troopFilter.Sort(TroopArmorComparer);
                break;

            case SortOrders.Life:
                if (IsDisplayingPets)
                {
                    break;
                }
                troopFilter.Sort(TroopLifeComparer);
                break;

            case SortOrders.Magic:
                if (IsDisplayingPets)
                {
                    break;
                }
                troopFilter.Sort(TroopMagicComparer);
                break;
        }
    }

    /// <summary>
    /// Stops any iTween running on TroopsGroup so the drag takes over from a scroll animation.
    /// Touch ids -2 and -3, and any input while the tutorial shows, are ignored here as in the
    /// other handlers.
    /// </summary>
    public void OnDragStart()
    {
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 || IsShowingTutorial)
        {
            return;
        }

        iTween.Stop(TroopsGroup);
    }

    public void OnDrag(Vector2 scrollDelta)
    {
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 || IsShowingTutorial)
        {
            return;
        }

        // Only vertical movement is applied to the group.
        scrollDelta.x = 0;

        TroopsGroup.transform.localPosition += (Vector3)scrollDelta;

        float topY = TroopsGroup.transform.localPosition.y;
		int oldTopIndex = TopTroopCardYIndex;
		// The top row index moves by at most one row per drag event and never rises past NumRows -
		// 2. With ScrollAmount 200 and index 3, it becomes 4 once y reaches 800 and 2 once y falls
		// to 400; between those values it stays 3.
		if (TopTroopCardYIndex < NumRows - 2 && topY >= (TopTroopCardYIndex + 1) * TroopLayoutData.ScrollAmount)
		{
			//Down troops
			TopTroopCardYIndex = TopTroopCardYIndex + 1;
		}
		else if (TopTroopCardYIndex > 0 && topY <= (TopTroopCardYIndex - 1) * TroopLayoutData.ScrollAmount)
		{
			//Up Troops
			TopTroopCardYIndex = TopTroopCardYIndex - 1;
		}

		if (oldTopIndex != TopTroopCardYIndex)
		{
            // The visible cards are rebuilt only when the top row changes, not on every drag
            // event.
            CreateVisibleTroopCards(null);
		}
    }

    public void OnDragEnd()
    {
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 || IsShowingTutorial)
        {
            return;
        }

		// Snaps to the row whose offset is nearest the dragged position. With ScrollAmount 200 and
		// y 530, row 3 at 600 is 70 away and beats row 2 at 400, which is 130 away.
		int closestTroopYIndex = 0;
		float draggedTopY = TroopsGroup.transform.localPosition.y;
        float smallestProximity = float.MaxValue;
        for (int i = 0; i < NumRows; i++)
        {
            float proximity = Mathf.Abs(draggedTopY - (i * TroopLayoutData.ScrollAmount));
            if (proximity < smallestProximity)
            {
                smallestProximity = proximity;
                closestTroopYIndex = i;
            }
        }

		// The target is the first card of that row. When the row has no card the last card is used
		// instead, or null when that card fills the last column of its row.
		TroopCardPosition topTroopCard = FilteredTroopCards.Find (e => e.X == 0 && e.Y == closestTroopYIndex);
		if (topTroopCard == null) {
			topTroopCard = FilteredTroopCards [FilteredTroopCards.Count - 1];
			topTroopCard = topTroopCard.X == TroopLayoutData.TroopsInRow - 1 ? null : topTroopCard;
		}

        ScrollToTroop(topTroopCard, true, 0.25f);
    }

	private TroopCardPosition GetSelectedTroopCardPosition()
	{
		// Returns null when no entry holds the current SelectedElement.
		return FilteredTroopCards.Find(e => e.IsSelectedElement(SelectedElement));
	}

    public void OnScroll(float delta)
    {
        if (IsShowingTutorial)
        {
            return;
        }

        // Deltas smaller than 0.1 are ignored. A positive delta moves up one row and a negative
        // one moves down one row, clamped to the range 0 to NumRows.
        if (Mathf.Abs(delta) >= 0.1f)
		{
			int newTopY = Mathf.Clamp(TopTroopCardYIndex + (delta > 0 ? -1 : 1), 0, NumRows);
			if (newTopY == TopTroopCardYIndex)
			{
				return;
            }

            float newScrollAmount = newTopY * TroopLayoutData.ScrollAmount;

            // Limit scrolling to an amount so the time it takes to get to the top of the troop collection from
            // the bottom (or reverse) remains fixed whether there are few or many rows of troops on the UI
            if (Mathf.Abs(newScrollAmount - TroopsGroup.transform.localPosition.y) > TroopLayoutData.ScrollAmount * 1.75f)
            {
                return;
            }

			// Uses the same row-start lookup and fallback as OnDragEnd.
			TroopCardPosition topTroopCard = FilteredTroopCards.Find (e => e.X == 0 && e.Y == newTopY);
			if (topTroopCard == null) {
				topTroopCard = FilteredTroopCards [FilteredTroopCards.Count - 1];
				topTroopCard = topTroopCard.X == TroopLayoutData.TroopsInRow - 1 ? null : topTroopCard;
			}
					
			ScrollToTroop (topTroopCard, true, 0.25f);
		}
    }
}
