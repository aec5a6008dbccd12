/*
 * Holds the loaded troop table and derives totals, colours, surplus souls and per-type counts from
 * it. Assigning TroopData recalculates surplus souls at once if user data and the economy model
 * already exist. InitData then marks troops as unreleased from the economy model's release dates
 * and localizes every name, and the released-troop total and type counts read that release flag.
 * Lookups by id go through GetTroopData, which tries a direct slot before scanning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GWTroopDataMgr : MonoBehaviour {

    private GWTroopData[] _TroopData;

    public List<Color> RarityColors = new List<Color>();   // colors assigned to each rarity

    public Dictionary<string, int> TroopTypeCounts { get; private set; }

    /// <summary>
    /// A value of -1 means not yet counted; the getter recounts whenever the stored value is zero
    /// or less.
    /// </summary>
    private int _GetTotalReleasedTroops = -1;

    /// <summary>
    /// Register with GameState for convenience
    /// </summary>
    /// <returns></returns>
    public static GWTroopDataMgr Inst {
        get {
            return GWGameState.Inst.TroopDataMgr;
        }
    }

    public GWTroopData[] TroopData {
        get {
            return _TroopData;
        }
        set {
            _TroopData = value;

            // Surplus souls need both user progress and disenchant costs, so the recalculation is
            // skipped until both exist.
            if (GWGameState.Inst.UserData != null && GWGameState.Inst.EconomyModel != null) {
                CalculateExtraSouls();
            }
        }
    }

    /// <summary>
    /// Calculate total released heroes and troops.
    /// </summary>
    public int GetTotalReleasedTroops {
        get {
            // A positive total is returned as stored on later reads, while a total of zero is
            // counted again on each read.
            if (_GetTotalReleasedTroops <= 0) {
                GWTroopData[] troopDataArray = this.TroopData;

                int total = 0;
                if (troopDataArray != null) {
                    for (int i = 0; i < troopDataArray.Length; i++) {
                        // Null entries, troops flagged unreleased by InitData and invisible dummy
                        // troops are left out of the total.
                        if (troopDataArray[i] == null || (troopDataArray[i].IsReleased) == false || troopDataArray[i].Invisible) {
                            continue;
                        }

                        total++;
                    }
                }
                _GetTotalReleasedTroops = total;
            }
            return _GetTotalReleasedTroops;
        }
    }

    /// <summary>
    /// Return the troop data specified by this id.  If it doesn't exist, return null
    /// </summary>
    /// <param name="troopId"></param>
    /// <returns></returns>
    public GWTroopData GetTroopData(int troopId) {
        // Ids are expected to sit at their offset from BASE_TROOP_ID: id 6081 maps to slot 81, and
        // ids below 6000 return null without searching.
        int index = troopId - GWTroopData.BASE_TROOP_ID;
        if (index < 0) {
            return null;
        }

        if ((index < TroopData.Length) && (TroopData[index].Id == troopId)) {
            return TroopData[index];
        } else {
            // If the slot is out of range or holds another id, the whole array is scanned;
            // Array.Find returns null when nothing matches.
            return Array.Find(TroopData, (e) => { return (e.Id == troopId); });
        }
    }

    public Color GetTroopRarityColor(int troopId) {
        int index = 0;
        GWTroopData data = GetTroopData(troopId);
        if (data != null) {
            index = data.GetRarityIndex();
        }
        // An unknown id leaves the index at 0, so it gets the first rarity colour.
        return this.RarityColors[index];
    }

    public Color GetRarityColor(TroopRarity rarity) {
        return GetRarityColor((int)rarity);
    }

    public Color GetRarityColor(int rarityIndex) {
        if (this.RarityColors == null) {
            return (Color.white);
        }
        // Out-of-range indexes are clamped: -1 gives the first colour, and 99 gives the last.
        return this.RarityColors[Mathf.Clamp(rarityIndex, 0, this.RarityColors.Count - 1)];
    }

    public void InitData() {
        // Set all relevant GWTroopData objects to unreleased
        GWEconomyModel.TroopReleaseDate[] troopReleaseDates = GWGameState.Inst.EconomyModel.TroopReleaseDates;
        if (troopReleaseDates != null) {
            foreach (GWEconomyModel.TroopReleaseDate troopReleaseDate in troopReleaseDates) {
                // Only entries flagged unreleased change a troop; all others keep the default
                // IsReleased of true.
                if (!troopReleaseDate.IsReleased) {
                    GWTroopData troopToRelease = GetTroopData(troopReleaseDate.TroopId);
                    if (troopToRelease != null) {
                        troopToRelease.ReleaseDate = troopReleaseDate.Date;
                        troopToRelease.IsReleased = false;
                    }
                }
            }
        }

        // localize names here too
        foreach (GWTroopData troopData in TroopData) {
            troopData.UpdateLocalizedName();
        }
    }

    // Troop souls
    public int AllExtraSouls { get; private set; }

    public void CalculateExtraSouls() {
        AllExtraSouls = 0;
        if (TroopData != null) {
            for (int i = 0; i < TroopData.Length; i++) {
                GWTroopData troop = TroopData[i];
                GWTroopDataProgress troopProgress = troop.GetProgress();
                // Surplus is Amount minus Limit, priced at the rarity's disenchant cost: with
                // Amount 7, Limit 5 and cost 20, this adds 40. The troop with Id 1 is never
                // counted.
                if ((troop.Id != 1) && (troopProgress != null) && (troopProgress.Amount > troopProgress.Limit)) {
                    AllExtraSouls += troop.GetDisenchantCost() * (troopProgress.Amount - troopProgress.Limit);
                }
            }
        }
    }

    public void CalculateExtraSouls(Dictionary<string, GWTroopDataProgress> userTroopProgress)  {
        AllExtraSouls = 0;
        if (userTroopProgress != null) {
            GWTroopDataProgress troopProgress;
            int[] disenchantSouls = GWGameState.Inst.EconomyModel.Disenchant_Souls;
            foreach (KeyValuePair<string,GWTroopDataProgress> troopProgressPair in userTroopProgress) {
                troopProgress = troopProgressPair.Value;
                if ((troopProgress != null) && (troopProgress.Amount > troopProgress.Limit)) {
                    // This overload walks a given progress dictionary instead of the troop table,
                    // takes rarity from each entry's own TroopData and has no Id 1 exclusion.
                    AllExtraSouls += disenchantSouls[troopProgress.TroopData.GetRarityIndex()] * (troopProgress.Amount - troopProgress.Limit);
                }
            }
        }
    }

    public void CountTroopTypeUsage() {
        // The dictionary is cleared and reused, so callers holding TroopTypeCounts see the new
        // counts.
        if (TroopTypeCounts != null) {
            TroopTypeCounts.Clear();
        } else {
            TroopTypeCounts = new Dictionary<string, int>();
        }

        int troopCount;
        for (int i = 0; i < this.TroopData.Length; i++) {
            // A primary type containing "none" in any case skips the troop entirely, including its
            // second type.
            if (this.TroopData[i].TroopType.ContainsCaseInsenitive("none", StringComparison.CurrentCultureIgnoreCase)) {
                continue;
            }

            // Hidden or unreleased troops still add their type key with a count of 0, so every
            // type in use appears in the dictionary.
            troopCount = (this.TroopData[i].Invisible || !this.TroopData[i].IsReleased) ? 0 : 1;
            if (this.TroopTypeCounts.ContainsKey(this.TroopData[i].TroopType)) {
                this.TroopTypeCounts[this.TroopData[i].TroopType] += troopCount;
            } else {
                this.TroopTypeCounts.Add(this.TroopData[i].TroopType, troopCount);
            }
            
            if (this.TroopData[i].TroopType2.ContainsCaseInsenitive("none", StringComparison.CurrentCultureIgnoreCase)) {
                continue;
            }

            if (this.TroopTypeCounts.ContainsKey(this.TroopData[i].TroopType2)) {
                this.TroopTypeCounts[this.TroopData[i].TroopType2] += troopCount;
            } else {
                this.TroopTypeCounts.Add(this.TroopData[i].TroopType2, troopCount);
            }
        }
    }
}
