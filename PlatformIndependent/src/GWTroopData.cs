using System;
using Newtonsoft.Json;
using UnityEngine;

public class GWTroopData {

    public const string TROOP_RARITY_COMMON = "Common";
    public const string TROOP_RARITY_UNCOMMON = "Uncommon";
    public const string TROOP_RARITY_RARE = "Rare";
    public const string TROOP_RARITY_ULTRARARE = "UltraRare";
    public const string TROOP_RARITY_EPIC = "Epic";
    public const string TROOP_RARITY_MYTHIC = "Mythic";
    public const string TROOP_RARITY_HERO = "Hero";
    public const string TROOP_RARITY_DOOMED = "Doomed";

    public const int TROOP_ID_LUTHER = 6081;
    public const int TROOP_ID_CEDRIC_SPARKLESACK = 6498;
    public const int TROOP_ID_TYRI = 6084;
    public const int TROOP_ID_BABY_DRAGON = 6231;
    public const int BASE_TROOP_ID = 6000;

    public int[] ArmorIncrease;
    [System.ComponentModel.DefaultValue(0)]
    public int Armor_Base;
    public int[] Ascension_Armor;
    public int[] Ascension_Attack;
    public int[] Ascension_Health;
    public int[] AttackIncrease;
    [System.ComponentModel.DefaultValue(0)]
    public int Attack_Base;
    public string Description;
    [Newtonsoft.Json.JsonIgnore]
    public KingdomData[] KingdomData;
    public string FileBase;
    public int[] HealthIncrease;
    [System.ComponentModel.DefaultValue(0)]
    public int Health_Base;
    public int Id;
    [System.ComponentModel.DefaultValue(false)]
    public bool Invisible; // Used for dummy troops that cannot be viewed/selected by the player 
    public ManaColors ManaColors;
    public string Name;
    [System.ComponentModel.DefaultValue(0)]
    public int PortraitOffsetX;
    [System.ComponentModel.DefaultValue(0)]
    public int PortraitOffsetY;
    public GemColor PrimaryColor;
    [Newtonsoft.Json.JsonIgnore]
    public string ReleaseDate;
    public string ReferenceName; // used for opengraph name
    public string SoundCastSpell;
    public string SoundDeath;
    public string SoundSelection;
    public int SpellId;
    public int[] SpellPowerIncrease;
    [System.ComponentModel.DefaultValue(0)]
    public int SpellPower_Base;
    [System.ComponentModel.DefaultValue("None")]
    public string SpawnEffect = "None";
    [System.ComponentModel.DefaultValue("None")]
    public string TreasureGnomeSpawnEffect = "None";
    public string[] Traits;
    public string TroopRarity;
    public string TroopType;
    [System.ComponentModel.DefaultValue("None")]
    public string TroopType2 = "None";
    private string[] troopTypeArray;

    /// <summary>
    /// This is the rarity index for the troop.  
    /// It's only asked for a few times in the game, so we will only calculate it once and cache it
    /// </summary>
    [JsonIgnore]
    public int RarityIndex = -1;

    // cached values
    [JsonIgnore]
    public Spell Spell;
    [JsonIgnore]
    public string LocalizedName { get; private set; }

    // Server assigns this value
    [Newtonsoft.Json.JsonIgnore]
    public bool IsReleased = true;

    [Newtonsoft.Json.JsonIgnore]
    public string AnalyticsProductType {
        get {
            // Ids 6614 through 6619 inclusive report as "TREASURE" to analytics; every other id
            // reports as "TROOP".
            return (Id >= 6614 && Id <= 6619 ? "TREASURE" : "TROOP");
        }
    }

    /// <summary>
    /// Get troop attack value after upgrade
    /// </summary>
    /// <returns></returns>
    public int GetAttackValue() {
        // Returns whatever progress Attack() yields; GetProgress returns null when the player has
        // no entry for this troop, so this throws then.
        return GetProgress().Attack();
    }

    /// <summary>
    /// Get troop defense value using level data.
    /// </summary>
    /// <returns></returns>
    public int GetArmorValue() {
        return GetProgress().Armor();
    }

    public int GetHealthValue() {
        return GetProgress().Health();
    }

    /// <summary>
    /// Get user progress on this troop
    /// </summary>
    /// <returns></returns>
    public GWTroopDataProgress GetProgress() {
        GWTroopDataProgress troopProgress = null;
        // Progress is keyed by the id as a decimal string, e.g. 6081 becomes "6081". A missing key
        // leaves troopProgress null.
        GWGameState.Inst.UserData.Troops.TryGetValue(Id.ToString(), out troopProgress);

        return troopProgress;
    }

    /// <summary>
    /// returns user's level on this troop
    /// </summary>
    /// <returns></returns>
    public int GetLevel() {
        GWTroopDataProgress troopProgress = GetProgress();
        // A troop the player does not own reports level 0 rather than failing.
        return (troopProgress != null ? troopProgress.Level : 0);
    }

    public int GetQuantity() {
        GWTroopDataProgress troopProgress = GetProgress();
        return (troopProgress != null ? troopProgress.Amount : 0);
    }

    /// <summary>
    /// return souls needed to train to the next level
    /// </summary>
    /// <returns></returns>
    public int GetTrainCost() {
        // Asks for the cost of exactly one level step, e.g. level 3 to 4, priced by this troop's
        // rarity.
        return Hero.GetSoulsToLevelUp( TroopRarity, GetLevel(), GetLevel() + 1 );
    }

    public int GetDisenchantCost() {
        // Indexes the economy table by rarity index, so the table needs an entry for every rarity
        // in use.
        return GWGameState.Inst.EconomyModel.Disenchant_Souls[GetRarityIndex()];
    }

    /// <summary>
    /// return rarity index as integer, 0 for common, 1 for uncommon, etc.
    /// </summary>
    /// <returns></returns>
    public int GetRarityIndex() {
        // -1 marks "not yet computed"; any negative result from Hero.GetRarityIndex would be
        // looked up again on every call.
        if (RarityIndex < 0) {
            RarityIndex = Hero.GetRarityIndex(TroopRarity);
        }
        return RarityIndex;
    }

    /// <summary>
    /// Returns name of troop
    /// </summary>
    /// <returns></returns>
    public string GetTroopName() {
        return this.Name;
    }


    public string GetTroopLocalizedName() {
        // An empty localized name also triggers a lookup, so a name that localizes to empty is
        // looked up each time.
        if (string.IsNullOrEmpty(LocalizedName)) {
            this.UpdateLocalizedName();
        }
        return LocalizedName;
    }

    /// <summary>
    /// Return the desired kingdom data from the list.  It returns the highest level one if our desired
    /// kingdom data isn't there.  This prevents problems with removing kingdoms, making us have to do less configs
    /// </summary>
    /// <param name="desiredIndex"></param>
    /// <returns></returns>
    public KingdomData GetKingdom( int desiredIndex = 0 ) {
        KingdomData[] kingdomDatas = GetKingdoms();
        if (kingdomDatas == null) {
            return null;
        }

        if (kingdomDatas.Length <= 0) {
            return null;
        }
        // Any out-of-range index clamps to the nearest end, e.g. index 5 on a 2-kingdom array
        // returns index 1, and negatives return index 0.
        return (kingdomDatas[Mathf.Clamp(desiredIndex, 0, kingdomDatas.Length - 1)]);
    }

    /// <summary>
    /// Get the kingdoms array.  If it doesn't exist from the server, grab it from the static config file
    /// </summary>
    /// <returns></returns>
    public KingdomData[] GetKingdoms() {
        if (KingdomData == null) {
            // Only a null array triggers the lookup; an empty array from the server is kept and
            // not replaced.
            KingdomData = GWGameState.Inst.KingdomDataMgr.GetTroopKingdoms(Id);
        }

        return KingdomData;
    }

    /// <summary>
    /// Return the last kingdom for the troop.  This is the main kingdom for the troop
    /// </summary>
    /// <returns></returns>
    public KingdomData GetKrystaraKingdom() {
        // int.MaxValue clamps to the last element, so this always picks the final kingdom in the
        // array.
        return GetKingdom(int.MaxValue);
    }

    public bool DoesBelongToKingdom(int kingdomId) {
        KingdomData[] kingdomDatas = GetKingdoms();
        if (kingdomDatas == null) {
            return (false);
        }

        for (int i = 0; i < kingdomDatas.Length; i++) {
            if (kingdomDatas[i].Id == kingdomId) {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// Compares troop data by localized name
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static int CompareTroopDataByLocalizedName(GWTroopData a, GWTroopData b) {
        string aName = a.GetTroopLocalizedName();
        string bName = b.GetTroopLocalizedName();

        // Names starting with '[' sort after all other names. Both names must be non-empty, or
        // indexing [0] throws.
        if (aName[0] == '[' && bName[0] != '[') {
            return (1);
        } else if (aName[0] != '[' && bName[0] == '[') {
            return (-1);
        } else {
            // Plain CompareTo is culture-sensitive, so the order can vary with the device's
            // current culture.
            return (aName.CompareTo(bName));
        }
    }

    /// <summary>
    /// Compares troop data by the troop's kingdom name.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static int CompareTroopDataByKingdomName(GWTroopData a, GWTroopData b) {

        // Check to make sure the kingdoms aren't null
        if (null == a.GetKingdoms()) {
            // A troop with no kingdom array sorts after every troop that has one; if both lack
            // one, a is still placed after b.
            return (1);
        }

        if (null == b.GetKingdoms()) {
            return (-1);
        }

        // Arrays that are present but empty make GetKingdom return null, and reading Name then
        // throws.
        string aName = a.GetKingdom(0).Name;
        string bName = b.GetKingdom(0).Name;

        if (aName != bName) {
            return (aName.CompareTo(bName));
        } else {
            string aUNameName = a.GetTroopName();
            string bUNameName = b.GetTroopName();

            // "Quest" names count as the aBoss group and "Boss" names as the aLegend group. Within
            // one kingdom, plain troops come first, then Quest names, then Boss names.
            bool aBoss = aUNameName.Contains("Quest");
            bool bBoss = bUNameName.Contains("Quest");

            bool aLegend = aUNameName.Contains("Boss");
            bool bLegend = bUNameName.Contains("Boss");

            if (aBoss == false && bBoss == false && aLegend == false && bLegend == false) {
                return (aUNameName.CompareTo(bUNameName));
            }

            // Any special troop sorts after a plain one.
            if (aBoss || aLegend) {
                if (bBoss == false && bLegend == false) {
                    return (1);
                }
            }

            if (bBoss || bLegend) {
                if (aBoss == false && aLegend == false) {
                    return (-1);
                }
            }

            // Leave the string comparisons at the bottom
            // Do a string comparison on the boss names
            if (aBoss && bLegend) {
                // A name containing both words falls through here to ordinary name comparison with
                // another special troop.
                return (-1);
            } else if (aLegend && bBoss) {
                return (1);
            } else {
                return (aUNameName.CompareTo(bUNameName));
            }
        }
    }

    /// <summary>
    /// Return the index of the trait from the array of traits, taking into account there might not be 3 tarits
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public string GetTrait(int index) {
        // Missing traits give the literal "none" instead of null, so callers can compare without
        // null checks.
        if (Traits == null) {
            return ("none");
        }

        // A negative index is not caught here and throws.
        if (index < Traits.Length) {
            return (Traits[index]);
        } else {
            return ("none");
        }
    }

    /// <summary>
    /// Does this troop have the trait specified by this string?
    /// </summary>
    /// <param name="traitName"></param>
    /// <returns></returns>
    public bool HasTrait(string traitName) {
        if (Traits == null) {
            return (false);
        }

        for (int i = 0; i < Traits.Length; i++) {
            if (Traits[i] == traitName) {
                return (true);
            }
        }

        return (false);
    }

    /// <summary>
    /// A type function specifically for comparing troopTypes in ForEach() to make it case insensitive
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool IsTroopTypeForceLower(string type) {
        // Only the argument is lowered here; IsTroopType lowers the stored types, which makes the
        // match case-insensitive on both sides.
        return (IsTroopType(type.ToLower()));
    }

    /// <summary>
    /// An simple helper function to determine if this troop is of the specified type.  This function checkes both potential troop configurations with the specified type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool IsTroopType(string type) {
        string[] stuff = GetTroopTypeArray();
        for (int i = 0; i < stuff.Length; i++) {
            // type must already be lower case; callers passing mixed case will never match, so use
            // IsTroopTypeForceLower for those.
            if (stuff[i].ToLower() == type) {
                return (true);
            }
        }
        return (false);
    }

    /// <summary>
    /// Returns a list of troop types in a retrieval-friendly format.
    /// Lazily culls the "type1" and "type2" values to limit garbage.
    /// </summary>
    /// <returns></returns>
    public string[] GetTroopTypeArray() {
        // Built once and cached; later changes to TroopType or TroopType2 are not reflected.
        if (troopTypeArray == null) {
            // Initialize arrays
            if (!string.IsNullOrEmpty(TroopType2) && TroopType2 != "None") {
                troopTypeArray = new string[2];
                troopTypeArray[1] = TroopType2;
            } else {
                troopTypeArray = new string[1];
            }
            troopTypeArray[0] = TroopType;
        }

        return troopTypeArray;
    }

    public TroopStatBonuses GetRarityBonus(int nCurrentRarity) {

        TroopStatBonuses bonuses = new TroopStatBonuses( );

        // Limits the upper bound to the shortest ascension array, so an index past the end is
        // never read.
        nCurrentRarity = Mathf.Min(nCurrentRarity, this.Ascension_Armor.Length, this.Ascension_Attack.Length, this.Ascension_Health.Length);

        // Sums only the steps above the troop's base rarity, e.g. base index 1 and nCurrentRarity
        // 4 add entries 1, 2 and 3. If nCurrentRarity is at or below the base index, all bonuses
        // stay zero.
        for (int i = GetRarityIndex(); i < nCurrentRarity; i++) {
            bonuses.Attack += this.Ascension_Attack[i];
            bonuses.Armor += this.Ascension_Armor[i];
            bonuses.Health += this.Ascension_Health[i];
        }

        return bonuses;
    }

    public void UpdateLocalizedName() {
        LocalizedName = LocalizationMgr.GetTextNonParams(Name, null);
    }

    /// <summary>
    /// Returns this troop's spell description. Parses string to insert the spell power value.
    /// </summary>
    /// <param name="spellPower">Use this to override the base spell power in case RarityBonuses are used.</param>
    /// <returns></returns>
    public string GetSpellDescription(int spellPower = -1) {
        Spell spell = GWGameState.Inst.WorldData.GetSpell(SpellId);
        // -1 is the marker for "use SpellPower_Base", so an explicit -1 cannot be requested.
        if (spellPower == -1) {
            spellPower = SpellPower_Base;
        }
        return spell.GetSpellDescription(spellPower);
    }
}
